/*
 * Harmony postfixes hook the add-on into the game. They add its command to player-owned storage
 * buildings and to stockpile zones, and append its status text to their inspect strings. They drop
 * saved settings when a building is destroyed or a stockpile deregistered. They also narrow the
 * haulable check so items covered by the protection utility are not picked up for re-hauling
 * unless explicitly designated.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;

namespace KeepStocked;

[HarmonyPatch]
public static class HarmonyPatches
{
    [HarmonyPatch(typeof(Building_Storage), "GetGizmos")]
    [HarmonyPostfix]
    public static IEnumerable<Gizmo> BuildingStorageGetGizmosPostfix(IEnumerable<Gizmo> values, Building_Storage __instance)
    {
        foreach (Gizmo value in values)
        {
            yield return value;
        }

        // Storage buildings get the command only when owned by the player's faction; stockpile
        // zones get it without that check.
        if (__instance.Faction == Faction.OfPlayer)
        {
            yield return KeepStockedGizmoUtility.CreateCommand(__instance);
        }
    }

    [HarmonyPatch(typeof(Zone_Stockpile), "GetGizmos")]
    [HarmonyPostfix]
    public static IEnumerable<Gizmo> ZoneStockpileGetGizmosPostfix(IEnumerable<Gizmo> values, Zone_Stockpile __instance)
    {
        foreach (Gizmo value in values)
        {
            yield return value;
        }

        yield return KeepStockedGizmoUtility.CreateCommand(__instance);
    }

    [HarmonyPatch(typeof(Building_Storage), "GetInspectString")]
    [HarmonyPostfix]
    public static void BuildingStorageGetInspectStringPostfix(Building_Storage __instance, ref string __result)
    {
        AppendInspectString(__instance, ref __result);
    }

    [HarmonyPatch(typeof(Zone), "GetInspectString")]
    [HarmonyPostfix]
    public static void ZoneGetInspectStringPostfix(Zone __instance, ref string __result)
    {
        // The patch is on the base Zone type, so other zone kinds are skipped here.
        if (__instance is Zone_Stockpile target)
        {
            AppendInspectString(target, ref __result);
        }
    }

    [HarmonyPatch(typeof(Building_Storage), "Destroy")]
    [HarmonyPostfix]
    public static void BuildingStorageDestroyPostfix(Building_Storage __instance)
    {
        RemoveKeepStockedData(__instance);
    }

    [HarmonyPatch(typeof(Zone_Stockpile), "PostDeregister")]
    [HarmonyPostfix]
    public static void ZoneStockpilePostDeregisterPostfix(Zone_Stockpile __instance)
    {
        RemoveKeepStockedData(__instance);
    }

    [HarmonyPatch(typeof(ListerHaulables), "ShouldBeHaulable")]
    [HarmonyPostfix]
    public static void ListerHaulablesShouldBeHaulablePostfix(Thing t, ref bool __result)
    {
        // Only narrows a true result; this postfix never makes a thing haulable.
        if (!__result || t?.Map == null)
        {
            return;
        }

        // An explicit haul designation overrides the protection, so the player can still order a
        // stocked item moved.
        if (t.Map.designationManager.DesignationOn(t, DesignationDefOf.Haul) != null)
        {
            return;
        }

        if (KeepStockedProtectionUtility.PreventsStorageRehaul(t))
        {
            __result = false;
        }
    }

    private static void AppendInspectString(ISlotGroupParent target, ref string inspectString)
    {
        string text = KeepStockedGizmoUtility.GetInspectString(target);
        if (!text.NullOrEmpty())
        {
            // Joined with a newline, or used on its own when the original text is empty.
            inspectString = inspectString.NullOrEmpty() ? text : inspectString + "\n" + text;
        }
    }

    private static void RemoveKeepStockedData(ISlotGroupParent target)
    {
        // Skipped when no game is loaded.
        if (target != null && Current.Game != null)
        {
            Current.Game.GetComponent<KeepStockedGameComponent>().RemoveForTarget(target);
        }
    }
}
