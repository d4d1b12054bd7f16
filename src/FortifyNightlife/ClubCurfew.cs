/*
 * Lifts the curfew on the club's lot. Patch puts a postfix on the game's curfew check, and the
 * postfix clears a violation for a player standing where Club.OnLot says the lot is, so the
 * notice Club shows at night holds; off the lot the game's answer stands.
 */
using HarmonyLib;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.PlayerScripts;

namespace FortifyNightlife;

static class ClubCurfew
{
    // A missing method makes Patch throw, which NightCore logs as a warning.
    public static void Patch(Harmony h) =>
        h.Patch(AccessTools.Method(typeof(CurfewManager), nameof(CurfewManager.IsViolatingCurfew)),
            postfix: new HarmonyMethod(typeof(ClubCurfew), nameof(Postfix)));

    static void Postfix(Player p, ref bool __result)
    {
        if (__result && p != null && Club.OnLot(p.transform.position)) __result = false;
    }
}
