/*
 * Builds the command that opens the settings dialog on the storage's record, and the inspect-pane
 * line for a storage. It returns nothing for a storage off any map or
 * without a record, and a disabled notice when switched off. Otherwise it counts entries that are
 * active and accepted by the storage's current settings.
 */
using RimWorld;
using Verse;

namespace KeepStocked
{
    public static class KeepStockedGizmoUtility
    {
        public static Command_Action CreateCommand(ISlotGroupParent target)
        {
            return new Command_Action
            {
                defaultLabel = "KeepStocked_CommandLabel".Translate(),
                defaultDesc = "KeepStocked_CommandDesc".Translate(),
                action = () => Find.WindowStack.Add(new Dialog_KeepStockedSettings(target, Current.Game.GetComponent<KeepStockedGameComponent>().GetOrCreate(target)))
            };
        }

        public static string GetInspectString(ISlotGroupParent target)
        {
            if (target?.Map == null)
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

            return "KeepStocked_Inspect".Translate(data.ActiveEntryCount(target.GetStoreSettings()));
        }
    }
}
