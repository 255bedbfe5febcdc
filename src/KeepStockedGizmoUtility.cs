/*
 * Builds the inspect-pane line for a storage. It returns nothing for a storage off any map or
 * without a record, and a disabled notice when switched off. Otherwise it counts entries that are
 * active and accepted by the storage's current settings.
 */
using RimWorld;
using Verse;

namespace KeepStocked
{
    public static class KeepStockedGizmoUtility
    {
        public static string GetInspectString(ISlotGroupParent target)
        {
            if (((IHaulDestination)target)?.Map == null)
            {
                return null;
            }

            KeepStockedGameComponent component = Current.Game.GetComponent<KeepStockedGameComponent>();
            if (!component.TryGet(target, out KeepStockedData data))
            {
                return null;
            }

            if (!data.enabled)
            {
                return "KeepStocked_InspectDisabled".Translate();
            }

            // Enabled but with no entry that has a positive count shows nothing.
            if (!data.Active)
            {
                return null;
            }

            return "KeepStocked_Inspect".Translate(data.ActiveEntryCount(((IStoreSettingsParent)target).GetStoreSettings()));
        }
    }
}
