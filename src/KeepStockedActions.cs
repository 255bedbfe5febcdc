/*
 * Front end for every change to a storage's keep-stocked settings. The target-based methods turn
 * an ISlotGroupParent into its load ID and pass it to the ById methods. Those look the storage up
 * across all maps, edit its KeepStockedData in the game component, then update the map's haulables
 * list and any open settings dialog. Only ApplySettings first offers the change to the multiplayer
 * layer, where ApplySettingsById is the registered sync method. The ById methods take only
 * strings, defs and primitives, so they can be invoked from a synced call.
 */
using System;
using RimWorld;
using Verse;

namespace KeepStocked
{
    public static class KeepStockedActions
    {
        /// <summary>
        /// Replaces a storage's whole setting at once; serializedEntries uses the format parsed in
        /// ApplySettingsById. A storage that is neither a Thing nor a Zone has no load ID and is
        /// ignored.
        /// </summary>
        public static void ApplySettings(ISlotGroupParent target, bool enabled, string serializedEntries)
        {
            string targetLoadId = KeepStockedTargetResolver.GetLoadId(target);
            if (targetLoadId.NullOrEmpty())
            {
                return;
            }

            // During a session the sync call returns true once the call is handed to the sync
            // system; returning then leaves the change to the synced run of ApplySettingsById
            // instead of also applying it here.
            if (KeepStockedMultiplayerCompat.TrySyncApplySettings(targetLoadId, enabled, serializedEntries))
            {
                return;
            }

            ApplySettingsById(targetLoadId, enabled, serializedEntries);
        }

        /// <summary>
        /// This method, AddEntry, RemoveEntry and SetTargetCount apply locally with no sync step; a
        /// null def or a storage without a load ID makes them do nothing.
        /// </summary>
        public static void SetEnabled(ISlotGroupParent target, bool enabled)
        {
            string targetLoadId = KeepStockedTargetResolver.GetLoadId(target);
            if (!targetLoadId.NullOrEmpty())
            {
                SetEnabledById(targetLoadId, enabled);
            }
        }

        public static void AddEntry(ISlotGroupParent target, ThingDef thingDef)
        {
            string targetLoadId = KeepStockedTargetResolver.GetLoadId(target);
            if (!targetLoadId.NullOrEmpty() && thingDef != null)
            {
                AddEntryById(targetLoadId, thingDef);
            }
        }

        public static void RemoveEntry(ISlotGroupParent target, ThingDef thingDef)
        {
            string targetLoadId = KeepStockedTargetResolver.GetLoadId(target);
            if (!targetLoadId.NullOrEmpty() && thingDef != null)
            {
                RemoveEntryById(targetLoadId, thingDef);
            }
        }

        public static void SetTargetCount(ISlotGroupParent target, ThingDef thingDef, int targetCount)
        {
            string targetLoadId = KeepStockedTargetResolver.GetLoadId(target);
            if (!targetLoadId.NullOrEmpty() && thingDef != null)
            {
                SetTargetCountById(targetLoadId, thingDef, targetCount);
            }
        }

        public static void SetEnabledById(string targetLoadId, bool enabled)
        {
            // Fails when the ID matches no storage on any loaded map or the game component is
            // absent; otherwise GetOrCreate means a first edit creates the record.
            if (!TryGetData(targetLoadId, out ISlotGroupParent target, out KeepStockedData data))
            {
                return;
            }

            data.enabled = enabled;
            NotifyTargetChanged(target);
        }

        public static void AddEntryById(string targetLoadId, ThingDef thingDef)
        {
            if (!TryGetData(targetLoadId, out ISlotGroupParent target, out KeepStockedData data))
            {
                return;
            }

            data.AddEntry(thingDef);
            NotifyTargetChanged(target);
        }

        public static void RemoveEntryById(string targetLoadId, ThingDef thingDef)
        {
            if (!TryGetData(targetLoadId, out ISlotGroupParent target, out KeepStockedData data))
            {
                return;
            }

            // Matches by def; the null-conditional skips null entries, which RemoveInvalidEntries
            // prunes elsewhere.
            KeepStockedEntry entry = data.entries.Find(x => x?.thingDef == thingDef);
            if (entry == null)
            {
                return;
            }

            data.RemoveEntry(entry);
            NotifyTargetChanged(target);
        }

        public static void SetTargetCountById(string targetLoadId, ThingDef thingDef, int targetCount)
        {
            if (!TryGetData(targetLoadId, out ISlotGroupParent target, out KeepStockedData data))
            {
                return;
            }

            KeepStockedEntry entry = data.entries.Find(x => x?.thingDef == thingDef);
            if (entry == null)
            {
                return;
            }

            // The count is not clamped: zero or a negative value makes the entry inactive
            // (KeepStockedEntry.Active needs targetCount > 0) but leaves it in the list.
            entry.targetCount = targetCount;
            NotifyTargetChanged(target);
        }

        public static void ApplySettingsById(string targetLoadId, bool enabled, string serializedEntries)
        {
            if (!TryGetData(targetLoadId, out ISlotGroupParent target, out KeepStockedData data))
            {
                return;
            }

            data.enabled = enabled;
            // The list is cleared before parsing, so the string becomes the whole new list; a null
            // or empty string leaves no entries but still sets the enabled flag.
            data.entries.Clear();

            if (!serializedEntries.NullOrEmpty())
            {
                // Format is defName|count pairs joined by ';', e.g. "Steel|200;WoodLog|75" gives
                // two entries. A piece that doesn't split into exactly two parts, an unknown def
                // name or a non-integer count is skipped silently.
                string[] splitEntries = serializedEntries.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < splitEntries.Length; i++)
                {
                    string[] splitParts = splitEntries[i].Split('|');
                    if (splitParts.Length != 2)
                    {
                        continue;
                    }

                    ThingDef thingDef = DefDatabase<ThingDef>.GetNamedSilentFail(splitParts[0]);
                    if (thingDef == null || !int.TryParse(splitParts[1], out int targetCount))
                    {
                        continue;
                    }

                    // AddEntry ignores a def already in the list, so for "Steel|10;Steel|20" the
                    // first count, 10, is kept.
                    data.AddEntry(thingDef, targetCount);
                }
            }

            NotifyTargetChanged(target);
        }

        private static bool TryGetData(string targetLoadId, out ISlotGroupParent target, out KeepStockedData data)
        {
            target = null;
            data = null;

            if (!KeepStockedTargetResolver.TryResolveGlobal(targetLoadId, out target))
            {
                return false;
            }

            KeepStockedGameComponent component = Current.Game?.GetComponent<KeepStockedGameComponent>();
            if (component == null)
            {
                return false;
            }

            // Creates an empty enabled record if the storage had none, so later steps can always
            // write to data.
            data = component.GetOrCreate(target);
            return data != null;
        }

        /// <summary>
        /// Notify_SlotGroupChanged has the map's haulables list recheck the group's things, so a
        /// changed target count takes effect for haulers; the dialog refresh shows the new data in
        /// open windows.
        /// </summary>
        private static void NotifyTargetChanged(ISlotGroupParent target)
        {
            if (target == null)
            {
                return;
            }

            // A storage with no map skips the lister update but still refreshes dialogs.
            if (target.Map != null)
            {
                target.Map.listerHaulables.Notify_SlotGroupChanged(target.GetSlotGroup());
            }

            Dialog_KeepStockedSettings.RefreshOpenDialogsForTarget(KeepStockedTargetResolver.GetLoadId(target));
        }
    }
}
