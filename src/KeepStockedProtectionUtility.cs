/*
 * Decides whether a stored thing may be hauled out of a keep-stocked storage, and counts items
 * moving into or out of one. Both decision methods share TryGetProtectedTargetInfo. It accepts
 * only a spawned thing in an active storage that lists its def and still accepts it, and it
 * reports the stack total of that def there, with incoming and outgoing hauls. Removing the
 * whole stack is then compared to the target. The counting methods walk spawned pawns whose
 * current job is HaulToCell.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace KeepStocked
{
    public static class KeepStockedProtectionUtility
    {
        public static bool PreventsStorageRehaul(Thing thing)
        {
            // Example: target 100 with 120 held; a stack of 30 leaves 120 - 30 = 90 < 100, so it
            // is protected, while a stack of 20 leaves exactly 100 and may go.
            return TryGetProtectedTargetInfo(thing, out _, out _, out int currentCount, out int targetCount) && currentCount - thing.stackCount < targetCount;
        }

        public static bool CanLeaveTargetWithoutUnderfilling(Thing thing)
        {
            // Always true for a thing that isn't protected; otherwise the same test with >=, so
            // the two methods give opposite answers.
            return !TryGetProtectedTargetInfo(thing, out _, out _, out int currentCount, out int targetCount) || currentCount - thing.stackCount >= targetCount;
        }

        /// <summary>
        /// Sums job counts of pawns hauling this def to a cell in the storage's slot group, without
        /// checking where the thing lies now. So a stack moved between cells of the same storage
        /// also counts as incoming.
        /// </summary>
        public static int CountIncomingToTarget(ISlotGroupParent target, ThingDef thingDef)
        {
            if (target?.Map == null || thingDef == null)
            {
                return 0;
            }

            int count = 0;
            SlotGroup group = target.GetSlotGroup();
            IReadOnlyList<Pawn> pawns = target.Map.mapPawns.AllPawnsSpawned;
            for (int i = 0; i < pawns.Count; i++)
            {
                Pawn pawn = pawns[i];
                if (pawn.CurJob == null || pawn.CurJob.def != JobDefOf.HaulToCell)
                {
                    continue;
                }

                Thing carried = pawn.CurJob.targetA.Thing;
                if (carried == null || carried.def != thingDef)
                {
                    continue;
                }

                if (!pawn.CurJob.targetB.IsValid || pawn.CurJob.targetB.Cell.GetSlotGroup(target.Map) != group)
                {
                    continue;
                }

                count += pawn.CurJob.count;
            }

            return count;
        }

        /// <summary>
        /// Counts jobs whose thing lies in this storage and whose destination is a valid cell
        /// outside it; moves within the storage are excluded.
        /// </summary>
        public static int CountOutgoingFromTarget(ISlotGroupParent target, ThingDef thingDef)
        {
            if (target?.Map == null || thingDef == null)
            {
                return 0;
            }

            int count = 0;
            SlotGroup group = target.GetSlotGroup();
            IReadOnlyList<Pawn> pawns = target.Map.mapPawns.AllPawnsSpawned;
            for (int i = 0; i < pawns.Count; i++)
            {
                Pawn pawn = pawns[i];
                if (pawn.CurJob == null || pawn.CurJob.def != JobDefOf.HaulToCell)
                {
                    continue;
                }

                Thing carried = pawn.CurJob.targetA.Thing;
                if (carried == null || carried.def != thingDef)
                {
                    continue;
                }

                // Only things still lying on this map inside the group count.
                if (carried.Map != target.Map || carried.Position.GetSlotGroup(target.Map) != group)
                {
                    continue;
                }

                if (!pawn.CurJob.targetB.IsValid || pawn.CurJob.targetB.Cell.GetSlotGroup(target.Map) == group)
                {
                    continue;
                }

                count += pawn.CurJob.count;
            }

            return count;
        }

        private static bool TryGetProtectedTargetInfo(Thing thing, out ISlotGroupParent target, out KeepStockedData data, out int currentCount, out int targetCount)
        {
            target = null;
            data = null;
            currentCount = 0;
            targetCount = 0;

            if (thing == null || !thing.Spawned)
            {
                return false;
            }

            // Uses the storage the thing currently sits in, so a thing outside a slot-group
            // storage is never protected.
            ISlotGroupParent slotGroupParent = thing.CurrentHaulDestinationOf() as ISlotGroupParent;
            if (slotGroupParent == null || slotGroupParent.Map == null)
            {
                return false;
            }

            target = slotGroupParent;
            KeepStockedGameComponent component = Current.Game.GetComponent<KeepStockedGameComponent>();
            if (!component.TryGetActive(target, out data))
            {
                return false;
            }

            if (!data.Contains(thing.def))
            {
                return false;
            }

            // A thing the storage's settings no longer accept is not protected, so haulers can
            // clear it out.
            if (!target.GetStoreSettings().AllowedToAccept(thing))
            {
                return false;
            }

            if (!data.TryGetTargetCount(thing.def, out targetCount))
            {
                return false;
            }

            // The temporary entry supplies only the def; the count totals all stacks of it in the
            // group, including this thing, plus what haulers are bringing in, less what they take out.
            currentCount = data.CountMatchingThings(target, new KeepStockedEntry { thingDef = thing.def }) + CountIncomingToTarget(target, thing.def) - CountOutgoingFromTarget(target, thing.def);
            return true;
        }
    }
}
