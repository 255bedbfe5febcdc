// The example: starts the stand-in game with the mod loaded as the game loads it, then drives each
// job of the mod through the patched game and prints what the mod shows and does.
using System;
using System.IO;
using System.Linq;
using Multiplayer.API;
using RimWorld;
using Verse;

namespace KeepStocked.Example
{
    /// <summary>
    /// Each section builds its own World through World.Create, so records, windows and the session
    /// flag do not carry over from one section to the next; the printed section numbers follow the
    /// call order in Main, not the order the methods are written in.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Loads Assemblies/KeepStocked.dll first; the methods below use the mod's types.
            World.StartGame();
            // Lists the handles the loader created, so the output confirms that StartGame loaded
            // the mod before any section runs.
            Console.WriteLine("Loaded: " + string.Join(", ", LoadedModManager.ModHandles.Select(m => m.GetType().FullName + " (" + m.Content.PackageId + ")")));
            Gizmos();
            Dialog();
            Apply();
            Inspect();
            HaulProtection();
            SaveAndLoad();
            Cleanup();
            Resolution();
            Multiplayer();
        }

        /// <summary>
        /// The storage stubs yield one command each (Copy settings, Delete zone), so any further
        /// label printed for a storage comes from the loaded mod.
        /// </summary>
        private static void Gizmos()
        {
            World w = World.Create();
            Console.WriteLine("\n1. Command gizmo");
            Console.WriteLine("  player shelf:  " + Commands(w.shelf.GetGizmos()));
            Console.WriteLine("  stockpile:     " + Commands(w.stockpile.GetGizmos()));
            Console.WriteLine("  other's shelf: " + Commands(w.otherShelf.GetGizmos()));
            Screen.Open(w.shelf.GetGizmos());
            // Single throws unless exactly one window is open, which relies on World.Create having
            // cleared the window stack.
            Console.WriteLine("  used on the shelf, it opens: " + Find.WindowStack.Windows.Single().GetType().Name + " '" + Screen.Get("Label").text + "'");
        }

        /// <summary>
        /// The 2 by 2 shelf at (0,0) holds Steel 50 at (0,0), Steel 30 at (1,0) and Wood 40 at
        /// (0,1). Every Click and Type redraws, so each Show prints the state after that step.
        /// </summary>
        private static void Dialog()
        {
            World w = World.Create();
            Console.WriteLine("\n2. Settings dialog on the shelf (Steel 50 + 30 and Wood 40 held)");
            Screen.Open(w.shelf.GetGizmos());
            Show("opened");
            // Expanding Resources makes its rows, and so the Steel label, drawn; the lookups on
            // the next lines need them.
            Screen.Click(Screen.Before("Resources", "Texture"));
            Show("Resources expanded");
            Screen.Click(Screen.After("Steel", "Checkbox"));
            Screen.Type(Screen.After("Steel", "TextField"), "120");
            Console.WriteLine("  Steel row tooltip: " + Screen.After("Steel", "Tip").text);
            Screen.Click(Screen.After("Foods", "Checkbox"));
            Show("Steel selected, 120 typed, Foods toggled");
            // Buttons are found by their translated text, so the lookups match the loaded
            // language.
            Screen.Click(Screen.Get("Button", "KeepStocked_Apply".Translate()));
            // The button is read again after the redraw that Click made, so the enabled state
            // shown is the one after applying.
            Console.WriteLine("  Apply -> record " + World.Record(w.shelf) + "; Apply now " + (Screen.Get("Button", "KeepStocked_Apply".Translate()).enabled ? "enabled" : "disabled"));
            Screen.Click(Screen.Get("Button", "ClearAll".Translate()));
            Show("Clear all");
            Screen.Click(Screen.Get("Button", "AllowAll".Translate()));
            Show("Allow all");
            Screen.Type(Screen.Get("TextField"), "wo");
            Show("search 'wo'");
            Screen.Type(Screen.Get("TextField"), string.Empty);
            KeepStockedActions.SetTargetCount(w.shelf, w.steel, 200);
            // A plain redraw with no click, showing whether the open dialog reflects a record
            // changed outside it.
            Screen.Draw();
            Show("after an outside SetTargetCount(Steel, 200)");
            Screen.Click(Screen.Get("Button", "Close".Translate()));
            Console.WriteLine("  Close -> open windows: " + Find.WindowStack.Windows.Count);
            // Created with no allowed category, so its filter allows nothing.
            Screen.Open(w.emptyStockpile.GetGizmos());
            Show("on a stockpile that allows nothing");
        }

        private static void Apply()
        {
            World w = World.Create();
            Console.WriteLine("\n3. Apply settings on Stockpile 1");
            // Entries are defName|count pairs joined by ';'; this string adds an unknown def, a
            // non-numeric count and repeated defs to show how ApplySettings treats each of them.
            KeepStockedActions.ApplySettings(w.stockpile, true, "Steel|100;Bogus|5;WoodLog|x;Steel|20;WoodLog|40");
            Console.WriteLine("  ApplySettings(\"Steel|100;Bogus|5;WoodLog|x;Steel|20;WoodLog|40\") -> " + World.Record(w.stockpile));
            KeepStockedActions.SetEnabled(w.stockpile, false);
            Console.WriteLine("  SetEnabled(false) -> " + World.Record(w.stockpile));
            KeepStockedActions.AddEntry(w.stockpile, w.silver);
            Console.WriteLine("  AddEntry(Silver) -> " + World.Record(w.stockpile));
            KeepStockedActions.SetTargetCount(w.stockpile, w.silver, 10);
            Console.WriteLine("  SetTargetCount(Silver, 10) -> " + World.Record(w.stockpile));
            KeepStockedActions.RemoveEntry(w.stockpile, w.wood);
            Console.WriteLine("  RemoveEntry(WoodLog) -> " + World.Record(w.stockpile));
        }

        private static void Inspect()
        {
            World w = World.Create();
            Console.WriteLine("\n4. Inspect string");
            Console.WriteLine("  shelf, no record:  " + Line(w.shelf.GetInspectString()));
            // No rice stack exists on the map, and Silver|0 has a zero target.
            KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40;RawRice|10;Silver|0");
            Console.WriteLine("  shelf, Steel|40;RawRice|10;Silver|0: " + Line(w.shelf.GetInspectString()));
            KeepStockedActions.SetEnabled(w.shelf, false);
            Console.WriteLine("  shelf, disabled:   " + Line(w.shelf.GetInspectString()));
            KeepStockedActions.ApplySettings(w.stockpile, true, "Steel|40");
            Console.WriteLine("  stockpile, Steel|40: " + Line(w.stockpile.GetInspectString()));
            // Zone_Growing is a zone but no storage.
            Console.WriteLine("  growing zone:      " + Line(w.growing.GetInspectString()));
        }

        /// <summary>
        /// In the stub lister a stack is haulable when designated for hauling or when another
        /// storage accepts it, so Stockpile 1, (5,0) to (7,0) and set to allow Resources, is
        /// another storage the shelf's steel could go to.
        /// </summary>
        private static void HaulProtection()
        {
            World w = World.Create();
            Console.WriteLine("\n5. Haul protection (shelf holds Steel 50 + 30)");
            Console.WriteLine("  no record:                   " + w.Haulables());
            KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40");
            Console.WriteLine("  keep Steel|40:               " + w.Haulables());
            // (1,1) is a shelf cell and (6,0) a Stockpile 1 cell; SetHaulJob notifies the lister
            // so it rebuilds with the job in place.
            w.SetHaulJob(w.groundSteel, new IntVec3(1, 1), 20);
            Console.WriteLine("  20 Steel being hauled in:    " + w.Haulables());
            w.SetHaulJob(w.steel30, new IntVec3(6, 0), 30);
            Console.WriteLine("  30 Steel being hauled out:   " + w.Haulables());
            w.hauler.CurJob = null;
            w.map.designationManager.AddDesignation(new Designation(w.steel50, DesignationDefOf.Haul));
            // AddDesignation rechecks only the designated stack; this recheck covers every item.
            w.map.listerHaulables.Notify_SlotGroupChanged(w.shelf.GetSlotGroup());
            Console.WriteLine("  Haul designation on Steel 50: " + w.Haulables());
            // A second world, so the disallowed case starts with no job or designation left over.
            World w2 = World.Create();
            KeepStockedActions.ApplySettings(w2.shelf, true, "Steel|40");
            w2.shelf.settings.filter.SetAllow(w2.steel, false);
            w2.map.listerHaulables.Notify_SlotGroupChanged(w2.shelf.GetSlotGroup());
            Console.WriteLine("  Steel disallowed by the shelf: " + w2.Haulables());
        }

        private static void SaveAndLoad()
        {
            World w = World.Create();
            Console.WriteLine("\n6. Save and load");
            string path = Path.GetTempFileName();
            // Saved disabled, then overwritten with an enabled empty record, so the printed record
            // shows what loading restored.
            KeepStockedActions.ApplySettings(w.shelf, false, "Steel|40;WoodLog|10");
            Scribe.SaveGame(path);
            KeepStockedActions.ApplySettings(w.shelf, true, string.Empty);
            Scribe.LoadGame(path);
            Console.WriteLine("  saved off: Steel|40;WoodLog|10, changed, loaded -> " + World.Record(w.shelf));
            // A fresh world, since OldSave writes load IDs of this world's shelf and stockpile,
            // with 150 as each legacy record's count.
            w = World.Create();
            File.WriteAllText(path, w.OldSave(150));
            Scribe.LoadGame(path);
            Console.WriteLine("  old save (game: shelf Silver|5; map: shelf Steel 150, stockpile Steel+WoodLog 150) ->");
            Console.WriteLine("    shelf " + World.Record(w.shelf) + ", stockpile " + World.Record(w.stockpile));
            File.Delete(path);
        }

        private static void Resolution()
        {
            World w = World.Create();
            Console.WriteLine("\n8. Target resolution");
            // The far stockpile is on the second map, while TryResolve here is given the first.
            string shelfId = KeepStockedTargetResolver.GetLoadId(w.shelf), farId = KeepStockedTargetResolver.GetLoadId(w.farStockpile);
            Console.WriteLine("  " + shelfId + " on map 1: " + Label(KeepStockedTargetResolver.TryResolve(w.map, shelfId, out ISlotGroupParent t1), t1));
            Console.WriteLine("  " + farId + " on map 1: " + Label(KeepStockedTargetResolver.TryResolve(w.map, farId, out ISlotGroupParent t2), t2));
            Console.WriteLine("  " + farId + " on any map: " + Label(KeepStockedTargetResolver.TryResolveGlobal(farId, out ISlotGroupParent t3), t3));
            // (6,0) is Stockpile 1's middle cell; (3,0) holds the loose steel and lies in no
            // storage, the shelf spanning x 0 to 1.
            Console.WriteLine("  cell (6,0): " + Label(KeepStockedTargetResolver.TryGetTargetAtCell(w.map, new IntVec3(6, 0), out ISlotGroupParent t4), t4));
            Console.WriteLine("  cell (3,0): " + Label(KeepStockedTargetResolver.TryGetTargetAtCell(w.map, new IntVec3(3, 0), out ISlotGroupParent t5), t5));
        }

        private static void Multiplayer()
        {
            World w = World.Create();
            // MP.enabled was set by StartGame; in a session the stub runs the registered method at
            // once, skipping it only when it was registered with CancelIfAnyArgNull and is given a
            // null argument.
            Console.WriteLine("\n9. Multiplayer (add-on present: " + MP.enabled + ")");
            MP.IsInMultiplayer = true;
            KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40");
            Console.WriteLine("  in a session, ApplySettings(Steel|40) via the sync method -> " + World.Record(w.shelf));
            KeepStockedActions.ApplySettings(w.shelf, false, null);
            Console.WriteLine("  in a session, null entries (cancelled) -> " + World.Record(w.shelf));
            MP.IsInMultiplayer = false;
            // With no session the stub's DoSync returns false.
            KeepStockedActions.ApplySettings(w.shelf, false, null);
            Console.WriteLine("  no session, null entries applied locally -> " + World.Record(w.shelf));
        }

        private static void Cleanup()
        {
            World w = World.Create();
            Console.WriteLine("\n7. Cleanup");
            KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40");
            KeepStockedActions.ApplySettings(w.stockpile, true, "Steel|40");
            Console.WriteLine("  before: shelf " + World.Record(w.shelf) + ", stockpile " + World.Record(w.stockpile));
            // Destroy the shelf, then use the stockpile's first gizmo, the stub's Delete zone
            // command, which deregisters the zone.
            w.shelf.Destroy();
            ((Command)w.stockpile.GetGizmos().First()).ProcessInput();
            Console.WriteLine("  shelf destroyed, stockpile deleted: shelf " + World.Record(w.shelf) + ", stockpile " + World.Record(w.stockpile));
        }

        /// <summary>
        /// Only Command gizmos carry a label.
        /// </summary>
        private static string Commands(System.Collections.Generic.IEnumerable<Gizmo> gizmos) => string.Join(", ", gizmos.OfType<Command>().Select(c => c.defaultLabel));

        private static void Show(string step) => Console.WriteLine("  " + step + ": " + Screen.Shown());

        private static string Line(string text) => text.Replace("\n", " | ");

        private static string Label(bool found, ISlotGroupParent target) => found ? target.SlotYielderLabel() : "not found";
    }
}
