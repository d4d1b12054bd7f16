/*
 * Lifts the game's curfew on the club's lot: a Harmony postfix on CurfewManager.IsViolatingCurfew
 * clears the answer for a player standing where Club.OnLot holds, so off the lot the curfew still
 * stops them.
 */
namespace FortifyNightlife;

using HarmonyLib;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.PlayerScripts;

internal static class ClubCurfew
{
    public static void Patch(Harmony h)
        => h.Patch(AccessTools.Method(typeof(CurfewManager), nameof(CurfewManager.IsViolatingCurfew)),
            postfix: new HarmonyMethod(typeof(ClubCurfew), nameof(Postfix)));

    static void Postfix(Player __0, ref bool __result)
    {
        if (__result && __0 != null && Club.OnLot(__0.transform.position)) __result = false;
    }
}
