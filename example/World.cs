// The game's part, as a stand-in: loads the built mod the way the game loads a mod, and sets up a
// game with two maps, storages and stacks for the example and the tests to drive.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Multiplayer.API;
using RimWorld;
using Verse;
using Verse.AI;

namespace KeepStocked.Example
{
    /// <summary>
    /// One fresh game per Create. Map 1 holds the player's 2 by 2 shelf at (0,0) to (1,1), another
    /// faction's shelf at (10,10), Stockpile 1 at (5,0) to (7,0), an empty stockpile at (5,5) to
    /// (7,5) and a growing zone at (20,20); the far stockpile, (0,0) to (2,0), is on map 2. Steel
    /// 50, Steel 30 and Wood 40 sit on the shelf, Steel 20 at (3,0) is in no storage, and Silver
    /// 100 lies in Stockpile 1.
    /// </summary>
    public sealed class World
    {
        public ThingDef steel, wood, silver, rice, meal;
        public Map map, map2;
        public Building_Storage shelf, otherShelf;
        public Zone_Stockpile stockpile, emptyStockpile, farStockpile;
        public Zone_Growing growing;
        public Thing steel50, steel30, wood40, groundSteel;
        public Pawn hauler;

        /// <summary>Loads the mod once, with the multiplayer add-on present but no session running.</summary>
        public static void StartGame()
        {
            // Loads only while no mod runs yet, so later calls, one per Create, reuse the mod
            // loaded the first time.
            if (LoadedModManager.RunningMods.Count == 0)
            {
                // Set before loading, so the flag is already on while the mod loads.
                MP.enabled = true;
                string root = Path.GetDirectoryName(typeof(World).Assembly.Location);
                // Walks up from the folder of the running assembly until one holds
                // About/About.xml, the mod's root, so the example must run from a folder under it.
                while (!File.Exists(Path.Combine(root, "About", "About.xml")))
                {
                    root = Path.GetDirectoryName(root);
                }

                LoadedModManager.LoadMod(root);
            }
        }

        public static World Create()
        {
            StartGame();
            World w = new World();
            // A new world starts outside any session and with no open windows; Program relies on
            // the empty stack when it expects exactly one window.
            MP.IsInMultiplayer = false;
            Find.WindowStack.Windows.Clear();
            ThingCategoryDef resources = Category("Resources", w.steel = Item("Steel", "steel"), w.wood = Item("WoodLog", "wood log"), w.silver = Item("Silver", "silver"));
            ThingCategoryDef foods = Category("Foods", w.rice = Item("RawRice", "rice"), w.meal = Item("MealSimple", "simple meal"));
            ThingCategoryDef root = Category("Root");
            // Root has Resources and Foods as children and is the category both shelves allow.
            root.childCategories.AddRange(new[] { resources, foods });

            // A new Game replaces the previous world's, so Record, which reads Current.Game, sees
            // this world.
            Current.Game = new Game();
            Current.Game.Maps.Add(w.map = new Map());
            Current.Game.Maps.Add(w.map2 = new Map());
            ThingDef shelfDef = new ThingDef { defName = "Shelf", label = "shelf", category = ThingCategory.Building, size = 2 };
            w.shelf = Storage(shelfDef, Faction.OfPlayer, root, new IntVec3(0, 0), w.map);
            w.otherShelf = Storage(shelfDef, new Faction(), root, new IntVec3(10, 10), w.map);
            w.stockpile = Stockpile("Stockpile 1", resources, new IntVec3(5, 0), w.map);
            w.emptyStockpile = Stockpile("Empty stockpile", null, new IntVec3(5, 5), w.map);
            w.farStockpile = Stockpile("Far stockpile", resources, new IntVec3(0, 0), w.map2);
            w.growing = new Zone_Growing { label = "Growing zone" };
            w.growing.cells.Add(new IntVec3(20, 20));
            w.map.zoneManager.RegisterZone(w.growing);

            w.steel50 = Stack(w.steel, 50, new IntVec3(0, 0), w.map);
            w.steel30 = Stack(w.steel, 30, new IntVec3(1, 0), w.map);
            w.wood40 = Stack(w.wood, 40, new IntVec3(0, 1), w.map);
            w.groundSteel = Stack(w.steel, 20, new IntVec3(3, 0), w.map);
            Stack(w.silver, 100, new IntVec3(5, 0), w.map);
            // The hauler exists for SetHaulJob to give a job to.
            w.hauler = GenSpawn.Spawn(new Pawn { def = new ThingDef { defName = "Human", label = "colonist", category = ThingCategory.Pawn } }, new IntVec3(3, 3), w.map);
            // Called after every spawn, as Scribe.LoadGame also does once components are in place.
            Current.Game.FinalizeInit();
            return w;
        }

        public void SetHaulJob(Thing thing, IntVec3 destination, int count)
        {
            hauler.CurJob = new Job { def = JobDefOf.HaulToCell, targetA = thing, targetB = destination, count = count };
            // The lister only rechecks on notifications, so without this Haulables would still
            // show the list from before the job.
            map.listerHaulables.Notify_SlotGroupChanged(shelf.GetSlotGroup());
        }

        /// <summary>The haulable stacks on the first map, as "Steel x50".</summary>
        public string Haulables() => string.Join(", ", map.listerHaulables.ThingsPotentiallyNeedingHauling().OrderBy(t => t.thingIDNumber).Select(t => t.def.defName + " x" + t.stackCount));

        /// <summary>The target's record as "on: Steel|40;WoodLog|75", or "none".</summary>
        public static string Record(ISlotGroupParent target)
        {
            // Entries print in the order the record keeps them, so duplicates or reordering show
            // in the output.
            if (!Current.Game.GetComponent<KeepStockedGameComponent>().TryGet(target, out KeepStockedData data))
            {
                return "none";
            }

            return (data.enabled ? "on: " : "off: ") + string.Join(";", data.entries.Select(e => e.thingDef.defName + "|" + e.targetCount));
        }

        /// <summary>A save written by an older version: records in the map component, each with one filter and one count.</summary>
        public string OldSave(int count)
        {
            // Each legacy record carries one load ID, one count shared by all records and one
            // filter listing allowed defs; OldSave(150) gives the shelf Steel and the stockpile
            // Steel and WoodLog, all at 150.
            string Legacy(ISlotGroupParent target, params ThingDef[] defs) => "<li><targetLoadId>" + KeepStockedTargetResolver.GetLoadId(target) + "</targetLoadId><targetCount>" + count
                + "</targetCount><filter><allowedDefs>" + string.Concat(defs.Select(d => "<li>" + d.defName + "</li>")) + "</allowedDefs></filter></li>";
            // The game component part already uses the entry format, shelf Silver|5;
            // mapComponents0 is the element Scribe reads for the first map, and the Class
            // attributes name the types Scribe creates on load.
            return "<savegame><gameComponents><li Class=\"KeepStocked.KeepStockedGameComponent\"><keepStockedRequests><li><targetLoadId>" + KeepStockedTargetResolver.GetLoadId(shelf)
                + "</targetLoadId><entries><li><thingDef>Silver</thingDef><targetCount>5</targetCount></li></entries></li></keepStockedRequests></li></gameComponents>"
                + "<mapComponents0><li Class=\"KeepStocked.KeepStockedMapComponent\"><keepStockedRequests>" + Legacy(shelf, steel) + Legacy(stockpile, steel, wood)
                + "</keepStockedRequests></li></mapComponents0></savegame>";
        }

        private static ThingDef Item(string defName, string label)
        {
            // The Item category matters: the stub haul lister only considers items.
            ThingDef def = new ThingDef { defName = defName, label = label, category = ThingCategory.Item };
            DefDatabase<ThingDef>.Add(def);
            return def;
        }

        private static ThingCategoryDef Category(string defName, params ThingDef[] things)
        {
            ThingCategoryDef def = new ThingCategoryDef { defName = defName, label = defName.ToLowerInvariant() };
            def.childThingDefs.AddRange(things);
            DefDatabase<ThingCategoryDef>.Add(def);
            return def;
        }

        private static Building_Storage Storage(ThingDef def, Faction faction, ThingCategoryDef allowed, IntVec3 cell, Map map)
        {
            Building_Storage storage = new Building_Storage { def = def };
            storage.SetFaction(faction);
            storage.settings.filter.SetAllow(allowed, true);
            return GenSpawn.Spawn(storage, cell, map);
        }

        private static Zone_Stockpile Stockpile(string label, ThingCategoryDef allowed, IntVec3 start, Map map)
        {
            Zone_Stockpile zone = new Zone_Stockpile { label = label };
            // Three cells in a row along x from start, e.g. (5,0) gives (5,0), (6,0) and (7,0).
            zone.cells.AddRange(Enumerable.Range(0, 3).Select(i => new IntVec3(start.x + i, start.z)));
            map.zoneManager.RegisterZone(zone);
            // With null no category is allowed, as for the empty stockpile.
            if (allowed != null)
            {
                zone.settings.filter.SetAllow(allowed, true);
            }

            return zone;
        }

        private static Thing Stack(ThingDef def, int count, IntVec3 cell, Map map) => GenSpawn.Spawn(new Thing { def = def, stackCount = count }, cell, map);
    }

    /// <summary>Draws the open windows headlessly and hands them clicks and typed text.</summary>
    public static class Screen
    {
        /// <summary>Uses a storage's last gizmo, the mod's command, and draws the window it opens.</summary>
        public static void Open(IEnumerable<Gizmo> gizmos)
        {
            ((Command)gizmos.Last()).ProcessInput();
            // Drawn right away so Get, After and Before can find the window's widgets.
            Draw();
        }

        public static List<Drawn> Draw()
        {
            Find.WindowStack.WindowStackOnGUI();
            // Get, After, Before and Shown all read Widgets.drawn, so they see what the last Draw
            // produced.
            return Widgets.drawn;
        }

        /// <summary>The first widget of this kind drawn after the label with this text, e.g. a thing row's checkbox.</summary>
        public static Drawn After(string label, string kind) => Widgets.drawn.SkipWhile(d => d.text != label).FirstOrDefault(d => d.kind == kind);

        /// <summary>The last widget of this kind drawn before the label with this text, e.g. a category's expander.</summary>
        public static Drawn Before(string label, string kind) => Widgets.drawn.TakeWhile(d => d.text != label).LastOrDefault(d => d.kind == kind);

        /// <summary>
        /// A null text matches any widget of the kind; Get returns null when nothing matches.
        /// </summary>
        public static Drawn Get(string kind, string text = null) => Widgets.drawn.FirstOrDefault(d => d.kind == kind && (text == null || d.text == text));

        public static void Click(Drawn target)
        {
            Widgets.Click(target);
            // Redraws so the next lookup sees the window after the click.
            Draw();
        }

        public static void Type(Drawn target, string text)
        {
            Widgets.Type(target, text);
            Draw();
        }

        /// <summary>What the window shows, one token a widget: [x] / [ ] / [~] checkboxes, +/- expanders, =count fields, &lt;buttons&gt;.</summary>
        public static string Shown() => string.Join(" ", Widgets.drawn.Select(Token).Where(t => t != null));

        /// <summary>
        /// Textures only become tokens for the partial checkbox and the expanders; other textures
        /// and unknown kinds give null, which Shown drops.
        /// </summary>
        private static string Token(Drawn d) => d.kind switch
        {
            "Label" or "CheckboxLabeled" or "Title" => d.text,
            "Checkbox" => d.text == "on" ? "[x]" : "[ ]",
            "Texture" => d.text == "CheckboxPartial" ? "[~]" : d.text == "Collapse" ? "-" : d.text == "Reveal" ? "+" : null,
            "TextField" => "=" + d.text,
            "Button" => "<" + d.text + (d.enabled ? ">" : " (off)>"),
            _ => null,
        };
    }
}
