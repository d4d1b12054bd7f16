/*
 * Wraps the game and S1API calls used by the club logic, mostly inside try blocks with fixed
 * fallbacks: 0 for money and days, 720 minutes for the time, and false for night. The player
 * queries walk Player.PlayerList and compare squared distances. NavPoint samples Unity's NavMesh,
 * and RingPoint combines it with AnyPlayerWithin to pick a spot away from players.
 */
using System;

using UnityEngine;
using UnityEngine.AI;

namespace FortifyNightlife;

// In-world helpers: money, time of day, the death check, player proximity,
// and nav-mesh point picks.
static class World
{
    // Game money through S1API's wallets.
    public static float Cash { get { try { return S1API.Money.Money.GetCashBalance(); } catch { return 0f; } } }
    public static float Bank { get { try { return S1API.Money.Money.GetOnlineBalance(); } catch { return 0f; } } }

    // Nearest living player to a point, falling back to the local player.
    public static Il2CppScheduleOne.PlayerScripts.Player NearestPlayer(Vector3 p)
    {
        Il2CppScheduleOne.PlayerScripts.Player best = null; float bd = float.MaxValue;
        try
        {
            var list = Il2CppScheduleOne.PlayerScripts.Player.PlayerList;
            for (int i = 0; list != null && i < list.Count; i++)
            {
                var q = list[i]; if (q == null) continue;
                // Players whose Health reports dead are skipped. A null Health, or an exception
                // while reading it, leaves the player in.
                try { if (q.Health != null && !q.Health.IsAlive) continue; } catch { }
                float d = (q.transform.position - p).sqrMagnitude;
                if (d < bd) { bd = d; best = q; }
            }
        }
        catch { }
        // With no list, an empty list, or only dead players, the local player is returned, even if
        // that player is dead or null.
        return best ?? Il2CppScheduleOne.PlayerScripts.Player.Local;
    }

    // Whether any player is within r metres of a point.
    public static bool AnyPlayerWithin(Vector3 p, float r)
    {
        // Unlike NearestPlayer, dead players count here. Squared distances are compared with r²,
        // so no square root is taken.
        try { var list = Il2CppScheduleOne.PlayerScripts.Player.PlayerList; for (int i = 0; list != null && i < list.Count; i++) if (list[i] != null && (list[i].transform.position - p).sqrMagnitude < r * r) return true; }
        catch { }
        return false;
    }

    public static bool NavPoint(Vector3 near, float range, out Vector3 at)
    {
        // range is the farthest distance SamplePosition looks. On failure, at is the input point
        // and the result is false.
        if (NavMesh.SamplePosition(near, out var hit, range, NavMesh.AllAreas)) { at = hit.position; return true; }
        at = near; return false;
    }

    // A nav-mesh spot between two radii of the lot centre, not too close to any player.
    public static bool RingPoint(Vector3 centre, float min, float max, out Vector3 at)
    {
        for (int tries = 0; tries < 16; tries++)
        {
            float a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            // Makes up to 16 random angle and radius picks. A candidate is rejected if a player is
            // within min(14, 0.6 × min), so min 20 keeps 12 m clear and min 30 keeps 14 m clear.
            // After 16 misses it returns the centre and false.
            if (NavPoint(centre + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * UnityEngine.Random.Range(min, max), 8f, out var p)
                && !AnyPlayerWithin(p, Mathf.Min(14f, min * 0.6f))) { at = p; return true; }
        }
        at = centre; return false;
    }

    public static int Minute()
    {
        try { return S1API.GameTime.TimeManager.GetMinutesFrom24HourTime(S1API.GameTime.TimeManager.CurrentTime); }
        catch { return 720; }
    }
    public static int Day()
    {
        try { return S1API.GameTime.TimeManager.ElapsedDays; }
        catch { return 0; }
    }
    public static bool Night()
    {
        try { return S1API.GameTime.TimeManager.IsNight; }
        catch { return false; }
    }

    // True when every player is dead or arrested; without a player list the
    // local player decides.
    public static bool AllPlayersDown()
    {
        try
        {
            var list = Il2CppScheduleOne.PlayerScripts.Player.PlayerList;
            if (list == null || list.Count == 0) return PlayerDown();
            for (int i = 0; i < list.Count; i++)
            {
                var q = list[i];
                // A null entry or a null Health never counts as up, so a list made only of such
                // entries reports everyone down.
                if (q != null && q.Health != null && q.Health.IsAlive && !q.IsArrested) return false;
            }
            return true;
        }
        catch { return PlayerDown(); }
    }
    public static bool PlayerDown()
    {
        try
        {
            Il2CppScheduleOne.PlayerScripts.Player p = Il2CppScheduleOne.PlayerScripts.Player.Local;
            // A missing local player counts as down, but an exception here counts as not down.
            return p == null || p.Health == null || !p.Health.IsAlive || p.IsArrested;
        }
        catch { return false; }
    }

    // Paid as an online transaction; if that fails, straight into cash.
    public static void Pay(string label, float amount, string note)
    {
        // If the online transaction throws, the amount goes to cash instead; if that also fails,
        // the failure is dropped.
        try { S1API.Money.Money.CreateOnlineTransaction(label, amount, 1f, note); }
        catch { try { S1API.Money.Money.ChangeCashBalance(amount, true, true); } catch { } }
    }
}
