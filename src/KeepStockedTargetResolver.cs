/*
 * Converts storages to and from the string IDs the mod keys its data by. Only Things and Zones
 * have IDs. Resolution picks what to search by the ID's prefix and scans one map's things or
 * zones, and the global version tries each loaded map in turn. The cell lookup returns whichever
 * storage owns the slot group at a cell.
 */
using RimWorld;
using Verse;

namespace KeepStocked
{
    public static class KeepStockedTargetResolver
    {
        /// <summary>
        /// Null for a storage that is neither a Thing nor a Zone; callers treat null as no target.
        /// </summary>
        public static string GetLoadId(ISlotGroupParent target)
        {
            if (target is Thing thing)
            {
                return thing.GetUniqueLoadID();
            }

            if (target is Zone zone)
            {
                return zone.GetUniqueLoadID();
            }

            return null;
        }

        public static bool TryResolve(Map map, string targetLoadId, out ISlotGroupParent target)
        {
            target = null;
            if (string.IsNullOrEmpty(targetLoadId))
            {
                return false;
            }

            // The prefix picks the collection to scan; an ID with neither prefix resolves to
            // nothing. Each scan is linear in the map's things or zones.
            if (targetLoadId.StartsWith("Thing_"))
            {
                foreach (Thing thing in map.listerThings.AllThings)
                {
                    if (thing is not ISlotGroupParent slotGroupParent)
                    {
                        continue;
                    }

                    if (thing.GetUniqueLoadID() == targetLoadId)
                    {
                        target = slotGroupParent;
                        return true;
                    }
                }

                return false;
            }

            if (targetLoadId.StartsWith("Zone_"))
            {
                foreach (Zone zone in map.zoneManager.AllZones)
                {
                    if (zone is not ISlotGroupParent slotGroupParent)
                    {
                        continue;
                    }

                    if (zone.GetUniqueLoadID() == targetLoadId)
                    {
                        target = slotGroupParent;
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool TryGetTargetAtCell(Map map, IntVec3 cell, out ISlotGroupParent target)
        {
            target = null;
            // A cell outside any storage has no slot group, so false is returned.
            ISlotGroupParent slotGroupParent = cell.GetSlotGroup(map)?.parent;
            if (slotGroupParent != null)
            {
                target = slotGroupParent;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first match over Current.Game.Maps; false with no game, no map list or an
        /// empty ID.
        /// </summary>
        public static bool TryResolveGlobal(string targetLoadId, out ISlotGroupParent target)
        {
            target = null;
            if (Current.Game?.Maps == null || string.IsNullOrEmpty(targetLoadId))
            {
                return false;
            }

            foreach (Map map in Current.Game.Maps)
            {
                if (TryResolve(map, targetLoadId, out target))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
