/*
 * Holds one storage's keep-stocked settings: an enabled flag and a list of per-def target counts,
 * keyed to the storage by its load ID string. It saves and loads through the game's scribe system.
 * After loading, it turns an older single-filter-plus-count layout into per-def entries and drops
 * entries whose def no longer resolves. The query methods give active entries and current stock to
 * the protection and inspection code.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace KeepStocked
{
    public sealed class KeepStockedData : IExposable
    {
        /// <summary>
        /// Equals KeepStockedTargetResolver.GetLoadId of the storage; the game component finds the
        /// record by this string.
        /// </summary>
        public string targetLoadId;
        public bool enabled = true;
        public List<KeepStockedEntry> entries = new List<KeepStockedEntry>();
        /// <summary>
        /// -1 means unset. With legacyFilter, it is read from saves under the keys "targetCount"
        /// and "filter" and feeds MigrateLegacyDataIfNeeded.
        /// </summary>
        private int legacyTargetCount = -1;
        private ThingFilter legacyFilter;

        /// <summary>
        /// Inactive when disabled or when no entry has a def and a positive count; e.g. enabled
        /// with one entry of count 0 is inactive.
        /// </summary>
        public bool Active => enabled && entries.Any(entry => entry.Active);

        public void ExposeData()
        {
            Scribe_Values.Look(ref targetLoadId, "targetLoadId");
            Scribe_Values.Look(ref enabled, "enabled", true);
            Scribe_Collections.Look(ref entries, "entries", LookMode.Deep);
            Scribe_Values.Look(ref legacyTargetCount, "targetCount", -1);
            Scribe_Deep.Look(ref legacyFilter, "filter", new System.Action(NotifyLegacyFilterChanged));

            // A save without an entries list is given an empty one, then migration runs, the legacy
            // fields are cleared so they are not saved again, and entries whose def failed to load
            // (null thingDef) are dropped.
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if (entries == null)
                {
                    entries = new List<KeepStockedEntry>();
                }

                MigrateLegacyDataIfNeeded();
                legacyFilter = null;
                legacyTargetCount = -1;
                RemoveInvalidEntries();
            }
        }

        /// <summary>
        /// Prunes null entries, then yields entries with a positive count whose def the storage's
        /// current settings accept. A def the player has disallowed in the storage stops counting
        /// but is not removed.
        /// </summary>
        public IEnumerable<KeepStockedEntry> ActiveEntries(StorageSettings targetSettings)
        {
            RemoveInvalidEntries();
            for (int i = 0; i < entries.Count; i++)
            {
                KeepStockedEntry entry = entries[i];
                if (!entry.Active)
                {
                    continue;
                }

                if (!targetSettings.AllowedToAccept(entry.thingDef))
                {
                    continue;
                }

                yield return entry;
            }
        }

        /// <summary>
        /// Sums stack counts, not things: stacks of 50 and 30 of one def give 80. Only the entry's
        /// def is read, so callers may pass a temporary entry.
        /// </summary>
        public int CountMatchingThings(ISlotGroupParent target, KeepStockedEntry entry)
        {
            if (entry?.thingDef == null)
            {
                return 0;
            }

            int count = 0;
            foreach (Thing thing in target.GetSlotGroup().HeldThings)
            {
                if (thing.def == entry.thingDef)
                {
                    count += thing.stackCount;
                }
            }

            return count;
        }

        public bool Contains(ThingDef thingDef)
        {
            return entries.Any(entry => entry.thingDef == thingDef);
        }

        public bool TryGetTargetCount(ThingDef thingDef, out int targetCount)
        {
            KeepStockedEntry entry = entries.FirstOrDefault(x => x?.thingDef == thingDef);
            if (entry != null)
            {
                targetCount = entry.targetCount;
                return true;
            }

            targetCount = 0;
            return false;
        }

        /// <summary>
        /// Null and duplicate defs are ignored, so each def appears at most once; the count
        /// defaults to 75.
        /// </summary>
        public void AddEntry(ThingDef thingDef, int targetCount = 75)
        {
            if (thingDef == null || Contains(thingDef))
            {
                return;
            }

            entries.Add(new KeepStockedEntry
            {
                thingDef = thingDef,
                targetCount = targetCount
            });
        }

        public void RemoveEntry(KeepStockedEntry entry)
        {
            entries.Remove(entry);
        }

        public int ActiveEntryCount(StorageSettings targetSettings)
        {
            return ActiveEntries(targetSettings).Count();
        }

        private void RemoveInvalidEntries()
        {
            entries.RemoveAll(entry => entry == null || entry.thingDef == null);
        }

        private void MigrateLegacyDataIfNeeded()
        {
            // Migrates only when there are no entries, a legacy filter exists and its count is
            // positive. Each allowed def gets the legacy count; e.g. a filter allowing three defs
            // with count 150 becomes three entries of 150.
            if (entries.Count > 0 || legacyFilter == null || legacyTargetCount <= 0)
            {
                return;
            }

            foreach (ThingDef thingDef in legacyFilter.AllowedThingDefs)
            {
                AddEntry(thingDef, legacyTargetCount);
            }
        }

        private void NotifyLegacyFilterChanged()
        {
        }
    }
}
