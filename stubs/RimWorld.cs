// Stand-in of the game's storage side (storage buildings, stockpile zones, storage settings,
// designations, haul jobs and the haulables lister) and its commands: only what the mod calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public interface IStoreSettingsParent
    {
        StorageSettings GetStoreSettings();
    }

    public interface IHaulDestination : IStoreSettingsParent
    {
        Map Map { get; }
    }

    public interface ISlotGroupParent : IHaulDestination
    {
        SlotGroup GetSlotGroup();

        List<IntVec3> AllSlotCellsList();

        string SlotYielderLabel();
    }

    public class StorageSettings
    {
        public ThingFilter filter = new ThingFilter();

        /// <summary>
        /// Only the filter is checked here; the game's StorageSettings also rejects a thing that
        /// its parent storage's settings reject.
        /// </summary>
        public bool AllowedToAccept(ThingDef def) => filter.Allows(def);

        public bool AllowedToAccept(Thing thing) => AllowedToAccept(thing.def);
    }

    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction();
    }

    /// <summary>Covers size × size cells from its position; has one command of its own.</summary>
    public class Building_Storage : Thing, ISlotGroupParent
    {
        public StorageSettings settings = new StorageSettings();
        private SlotGroup slotGroup;

        public Building_Storage() => slotGroup = new SlotGroup(this);

        public StorageSettings GetStoreSettings() => settings;

        public SlotGroup GetSlotGroup() => slotGroup;

        public List<IntVec3> AllSlotCellsList()
        {
            List<IntVec3> cells = new List<IntVec3>();
            for (int x = 0; x < def.size; x++)
            {
                for (int z = 0; z < def.size; z++)
                {
                    cells.Add(new IntVec3(Position.x + x, Position.z + z));
                }
            }

            return cells;
        }

        public string SlotYielderLabel() => LabelCap;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<Gizmo> GetGizmos()
        {
            // An empty action and a single gizmo; the game's storage building yields its base
            // gizmos too, and its copy command puts the settings on a clipboard.
            yield return new Command_Action { defaultLabel = "Copy settings", action = () => { } };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetInspectString() => "Holding " + slotGroup.HeldThings.Count() + " stacks";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            Map map = Map;
            base.Destroy(mode);
            map?.listerHaulables.Notify_SlotGroupChanged(slotGroup);
        }
    }

    public class Zone_Stockpile : Zone, ISlotGroupParent
    {
        public StorageSettings settings = new StorageSettings();
        private SlotGroup slotGroup;

        public Zone_Stockpile() => slotGroup = new SlotGroup(this);

        public StorageSettings GetStoreSettings() => settings;

        public SlotGroup GetSlotGroup() => slotGroup;

        public List<IntVec3> AllSlotCellsList() => cells;

        public string SlotYielderLabel() => label;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<Gizmo> GetGizmos()
        {
            yield return new Command_Action { defaultLabel = "Delete zone", action = () => zoneManager.DeregisterZone(this) };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PostDeregister() => base.PostDeregister();
    }

    public class Zone_Growing : Zone
    {
    }

    public class DesignationDef : Def
    {
    }

    public static class DesignationDefOf
    {
        public static readonly DesignationDef Haul = new DesignationDef { defName = "Haul" };
    }

    public class Designation
    {
        public LocalTargetInfo target;
        public DesignationDef def;

        public Designation(LocalTargetInfo target, DesignationDef def)
        {
            this.target = target;
            this.def = def;
        }
    }

    public class DesignationManager
    {
        private readonly Map map;
        private readonly List<Designation> designations = new List<Designation>();

        public DesignationManager(Map map) => this.map = map;

        public void AddDesignation(Designation designation)
        {
            designations.Add(designation);
            if (designation.target.Thing != null)
            {
                map.listerHaulables.Notify_Spawned(designation.target.Thing);
            }
        }

        public Designation DesignationOn(Thing thing, DesignationDef def) => designations.FirstOrDefault(d => d.target.Thing == thing && d.def == def);
    }

    public class JobDef : Def
    {
    }

    public static class JobDefOf
    {
        public static readonly JobDef HaulToCell = new JobDef { defName = "HaulToCell" };
    }

    public static class StoreUtility
    {
        public static IHaulDestination CurrentHaulDestinationOf(this Thing thing) => thing.Spawned ? thing.Position.GetSlotGroup(thing.Map)?.parent : null;
    }

    /// <summary>Keeps the map's list of things that haulers may pick up, rechecked as the game does on spawn and slot group changes.</summary>
    public class ListerHaulables
    {
        private readonly Map map;
        private readonly List<Thing> haulables = new List<Thing>();

        public ListerHaulables(Map map) => this.map = map;

        public List<Thing> ThingsPotentiallyNeedingHauling() => haulables;

        public void Notify_Spawned(Thing thing) => Check(thing);

        /// <summary>
        /// The group argument is ignored and every item on the map is rechecked; the game rechecks
        /// only the things in that group's cells.
        /// </summary>
        public void Notify_SlotGroupChanged(SlotGroup group)
        {
            foreach (Thing thing in map.listerThings.AllThings.Where(t => t.def.category == ThingCategory.Item).ToList())
            {
                Check(thing);
            }
        }

        private void Check(Thing thing)
        {
            haulables.Remove(thing);
            if (ShouldBeHaulable(thing))
            {
                haulables.Add(thing);
            }
        }

        /// <summary>Haulable when designated, or when another storage on the map would take it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShouldBeHaulable(Thing t)
        {
            if (!t.Spawned || t.def.category != ThingCategory.Item)
            {
                return false;
            }

            if (map.designationManager.DesignationOn(t, DesignationDefOf.Haul) != null)
            {
                return true;
            }

            IHaulDestination current = t.CurrentHaulDestinationOf();
            // The game also drops forbidden things and weighs storage priority, which this check
            // leaves out.
            return map.AllSlotGroups().Any(group => group.parent != current && group.parent.GetStoreSettings().AllowedToAccept(t));
        }
    }

    public static class TexButton
    {
        public static readonly Texture2D Collapse = new Texture2D { name = "Collapse" };
        public static readonly Texture2D Reveal = new Texture2D { name = "Reveal" };
    }
}

namespace Verse
{
    public abstract class Gizmo
    {
    }

    public abstract class Command : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Texture icon;

        public abstract void ProcessInput();
    }

    public class Command_Action : Command
    {
        public Action action;

        public override void ProcessInput() => action();
    }
}
