/*
 * All holds every registered club NPC, and Placed holds those standing at a spot right now.
 * PlaceAll first runs HideAll, then for each requested spot finds a live NPC with the same role
 * and slot, takes it off its schedule, warps and pins it there, and records a Spot with a
 * per-person phase seed. LateUpdate runs after the game's own updates; every frame it rewrites
 * each placed NPC's position and facing, and while ClubMusic plays it bends arm, head and spine
 * bones in time with the beat. HideAll unpins and returns the placed NPCs before any new
 * placement.
 */
using System;
using System.Collections.Generic;
using FybCommon;
using EldeLio.Compat;

using UnityEngine;
using UnityEngine.AI;
using Il2CppScheduleOne.NPCs;

namespace FortifyNightlife;
// The club's people as game NPCs. Those on the current roster are placed at
// their spots and animated to the music; everyone else is kept off their
// schedule, at their holding spot and out of sight.
static class People
{
    public static readonly List<ClubNpc> All = new();   // registry
    static readonly List<Spot> Placed = new();          // present while you're in

    public static bool Out => Placed.Count > 0;
    public static void Register(ClubNpc n) { if (!All.Contains(n)) All.Add(n); }
    public static bool Alive(ClubNpc n) { try { return n != null && n.gameObject != null; } catch { return false; } }

    public static void PlaceAll(List<(Role role, int slot, Vector3 at, float yaw)> spots)
    {
        HideAll();
        foreach (var sp in spots)
        {
            // The first live match wins. A spot with no live match is skipped, and two spots with
            // the same role and slot would both take the same NPC.
            var n = All.Find(x => Alive(x) && x.Role == sp.role && x.Slot == sp.slot);
            if (n == null) continue;
            try { n.Revive(); } catch { }
            var com = n.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>();
            // The schedule and the nav agent both write the position back once a
            // frame, so the pin, the warp and the agent all have to go.
            try { n.Schedule.Disable(); } catch { }
            try { n.Movement.Warp(sp.at); } catch { }
            FortifyApi.Pin(n.gameObject, true);
            try { var cap = WS_Compat.Cap(com?.Movement); if (cap != null) cap.enabled = false; } catch { }
            try { if (com != null) com.SetVisible(true, false); } catch { }
            // Seed is slot × 1.37 plus role × 3.1, and it offsets each person's dance phase: a
            // Dancer (0) in slot 2 gets 2.74, and a Dj (3) in slot 0 gets 9.3.
            Placed.Add(new Spot { Npc = n, Pos = sp.at, Yaw = sp.yaw, Seed = sp.slot * 1.37f + (int)sp.role * 3.1f });
        }
    }
    // Anyone not on the current roster is taken off the schedule, warped back to
    // their holding spot once they've drifted more than 3 m from it, and hidden.
    // Runs at most once a second.
    static float _nextPark;
    public static void ParkIdle()
    {
        // Throttled on unscaled time, so the sweep keeps its pace whatever the time scale.
        if (Time.unscaledTime < _nextPark) return;
        _nextPark = Time.unscaledTime + 1f;
        foreach (var n in All)
        {
            if (!Alive(n) || Placed.Exists(p => p.Npc == n)) continue;
            Il2CppScheduleOne.NPCs.NPC com = null;
            try { com = n.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>(); } catch { }
            try { if (n.Schedule.IsEnabled) n.Schedule.Disable(); } catch { }
            try { if (Vector3.Distance(n.gameObject.transform.position, n.Holding) > 3f) n.Movement.Warp(n.Holding); } catch { }
            try { if (com != null && com.isVisible) com.SetVisible(false, false); } catch { }
            try { var cap = WS_Compat.Cap(com?.Movement); if (cap != null && cap.enabled) cap.enabled = false; } catch { }
        }
    }

    /// <summary>
    /// Dead entries are skipped but still cleared from Placed. Schedules stay disabled, and the
    /// next ParkIdle sweep treats these people as idle.
    /// </summary>
    public static void HideAll()
    {
        foreach (var p in Placed)
            if (Alive(p.Npc))
            {
                FortifyApi.Pin(p.Npc.gameObject, false);
                try { p.Npc.Movement.Warp(p.Npc.Holding); } catch { }
                try { p.Npc.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>()?.SetVisible(false, false); } catch { }
            }
        Placed.Clear();
    }

    // After the game's own updates: hold the placed people in place and animate them.
    public static void LateUpdate()
    {
        if (Placed.Count == 0) return;
        float beat = ClubMusic.Beat01, pulse = ClubMusic.Pulse;
        bool playing = ClubMusic.Playing;
        float t = Time.time;
        foreach (var p in Placed)
        {
            if (!Alive(p.Npc)) continue;
            var tr = p.Npc.gameObject.transform;
            // Checked every frame, so an agent that has been enabled again is turned off before
            // the transform is written.
            try { var nc = p.Npc.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>(); var ag = nc != null ? nc.Movement._agent : null; if (ag != null && ag.enabled) ag.enabled = false; }
            catch { }
            // Bone lookup runs once per Spot. Bones that are not found stay null, are skipped by
            // the null checks, and are never looked up again.
            if (!p.Bones) FindBones(p);
            Role role = p.Npc.Role;
            // Turning about: in step with the music for the dancers and DJ,
            // otherwise a slow lean from idling around.
            float yawOff = 0f, bob = 0f;
            if (playing && (role == Role.Dj || role == Role.Dancer))
            {
                // The phase is (BeatIndex + Beat01) × π plus Seed, so the sway makes one
                // left-right swing every two beats, up to 16° for dancers and 8° for the DJ. The
                // bob uses an absolute sine, which peaks once per beat at 0.07 m or 0.03 m.
                yawOff = Mathf.Sin((ClubMusic.BeatIndex + beat) * Mathf.PI + p.Seed) * (role == Role.Dj ? 8f : 16f);
                bob = (role == Role.Dj ? 0.03f : 0.07f) * Mathf.Abs(Mathf.Sin((ClubMusic.BeatIndex + beat) * Mathf.PI));
            }
            else if (role == Role.Bartender) yawOff = Mathf.Sin(t * 0.7f + p.Seed) * 25f;
            tr.SetPositionAndRotation(p.Pos + Vector3.up * bob, Quaternion.Euler(0f, p.Yaw + yawOff, 0f));
            // The bouncer keeps a watching pose.
            if (!playing || role == Role.Bouncer) continue;
            float bp = ClubMusic.BeatIndex + beat;
            switch (role)
            {
                case Role.Dancer:
                    // For example, with Seed 2.74, (int)(bp/8 + 2.74) is 3 for bp from about 2.08
                    // to 10.08, so that dancer has both arms up for those eight beats and down for
                    // the next sixteen.
                    bool punch = (int)(bp / 8f + p.Seed) % 3 == 0;   // an arm up for a bar, few in time
                    float up = punch ? 150f + 12f * pulse : 40f + 50f * Mathf.Abs(Mathf.Sin(bp * Mathf.PI + p.Seed));
                    Pose(p.LArm, tr, new Vector3(0f, 0f, -1f), up);
                    Pose(p.RArm, tr, new Vector3(0f, 0f, 1f), punch ? up : 40f + 50f * Mathf.Abs(Mathf.Cos(bp * Mathf.PI + p.Seed)));
                    if (p.Head != null) p.Head.localRotation *= Quaternion.Euler(10f * pulse, 0f, 0f);
                    if (p.Spine != null) p.Spine.localRotation *= Quaternion.Euler(6f * pulse, 0f, Mathf.Sin(bp * Mathf.PI) * 6f);
                    break;
                case Role.Dj:
                    Pose(p.LArm, tr, new Vector3(0f, 0f, -1f), 30f);   // one hand on the mixer
                    // (int)bp % 4 == 0 lifts the right arm to 160° for one beat in four.
                    Pose(p.RArm, tr, new Vector3(0f, 0f, 1f), (int)bp % 4 == 0 ? 160f : 35f); // hand slams every few beats
                    if (p.Head != null) p.Head.localRotation *= Quaternion.Euler(14f * pulse, 0f, 0f);
                    break;
            }
        }
    }
    static void FindBones(Spot p)
    {
        p.Bones = true;
        var go = p.Npc.gameObject;
        p.Spine = Bone(go, "mixamorig:Spine1");
        p.Head = Bone(go, "mixamorig:Head");
        p.Hips = Bone(go, "mixamorig:Hips");
        p.LArm = Bone(go, "mixamorig:LeftArm"); p.RArm = Bone(go, "mixamorig:RightArm");
        p.LFore = Bone(go, "mixamorig:LeftForeArm"); p.RFore = Bone(go, "mixamorig:RightForeArm");
    }
    static Transform Bone(GameObject go, string name)
    {
        foreach (var t in go.GetComponentsInChildren<Transform>(true)) if (t.name == name) return t;
        return null;
    }
    // Raise an arm: rotate the bone about the body's forward axis.
    static void Pose(Transform arm, Transform root, Vector3 axisLocal, float degrees)
    {
        if (arm == null) return;
        // Bone axes differ between rigs; pick world axes roughly across the body.
        Vector3 world = root.TransformDirection(Vector3.forward) * axisLocal.z;
        arm.rotation = Quaternion.AngleAxis(degrees, world) * arm.rotation;
    }
    sealed class Spot
    {
        public ClubNpc Npc;
        public Vector3 Pos; public float Yaw;
        public Transform Spine, Head, LArm, RArm, LFore, RFore, Hips;
        public float Seed;
        public bool Bones;
    }
}

enum Role { Dancer, Bouncer, Bartender, Dj }
