/*
 * Keeps trees hidden inside circular clearings that any number of mods can register, using a
 * shared scene object as their meeting point. Add, Remove and Reset write clearing children under
 * a persistent root and bump the root's x, which serves as a version number. Update runs on the
 * main thread and elects one leader through a heartbeat child. Only the leader rebuilds Live from
 * every mod's clearings, and it does so when the version moves or when a periodic check finds one
 * of its textures replaced. Apply then undoes all earlier changes through Restore and reapplies,
 * recording each edited batch in Sets and each hidden object in Trunks so the next Restore can
 * revert them.
 */
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.Map;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

namespace FybCommon
{
    /// <summary>
    /// Clears trees off the lots. Two halves:
    ///   1) InstancingManager — dense trees are drawn from a position texture
    ///      (r = X, g = Y, b = Z, plus PositionOffset). Every tree inside a
    ///      clearing gets its Y pushed far below the ground on a readable copy
    ///      of that texture, which is bound in place of the original; instancing
    ///      is restarted so the new texture is picked up.
    ///   2) FoliageRustleSound — trees that stand on their own: the whole
    ///      object is deactivated.
    ///
    /// Clearings are children of one shared root object, namespaced per mod
    /// (assembly + type) so several mods may clear trees at once. The root's
    /// x is a version counter, bumped on every edit.
    ///
    /// One mod leads (heartbeat on the "L|" child, taken over after 3s of
    /// silence) and applies everyone's clearings; every 5s it checks that the
    /// textures it applied are still the ones bound.
    /// </summary>
    internal static class TreeCut
    {
        /// <summary>
        /// GameObject.Find looks this name up, so every mod using the same name shares one root.
        /// </summary>
        private const string RootName = "WS_TreeClearings";
        /// <summary>
        /// Assembly name plus full type name, used in "c|Me|key" clearing names and in the "L|Me"
        /// leader name.
        /// </summary>
        private static readonly string Me =
            typeof(TreeCut).Assembly.GetName().Name + ":" + typeof(TreeCut).FullName;

        /// <summary>
        /// One instanced batch that Apply changed: its data, the texture bound before, and the
        /// edited copy that replaced it.
        /// </summary>
        private sealed class Set
        {
            public Il2CppScheduleOne.Instancing.InstanceObjectData Data;
            public UnityEngine.Texture2D Orig;
            public UnityEngine.Texture2D Mine;
        }

        private static readonly System.Collections.Generic.List<Set> Sets =
            new System.Collections.Generic.List<Set>();
        /// <summary>
        /// Standalone tree objects that Apply deactivated and that Restore reactivates.
        /// </summary>
        private static readonly System.Collections.Generic.List<UnityEngine.GameObject> Trunks =
            new System.Collections.Generic.List<UnityEngine.GameObject>();
        // leader only: the current clearing list, and when we last confirmed
        // the texture we applied is still the one active
        private static readonly System.Collections.Generic.List<(UnityEngine.Vector3 p, float r)> Live =
            new System.Collections.Generic.List<(UnityEngine.Vector3, float)>();
        /// <summary>
        /// Cached root; Unity's null check makes a destroyed root count as null, so it is found
        /// again or recreated.
        /// </summary>
        private static UnityEngine.GameObject _root;
        private static float _checkAt;
        /// <summary>
        /// -1 makes the next leading Update rebuild; a fresh root starts at x = 0 and Bump only
        /// raises it.
        /// </summary>
        private static float _seenVersion = -1f;
        /// <summary>
        /// Result of the last Update, kept to detect losing the lead and read by Reset.
        /// </summary>
        private static bool _leader;

        private static UnityEngine.Transform Root()
        {
            if (_root == null)
            {
                _root = UnityEngine.GameObject.Find(RootName);
                if (_root == null)
                {
                    _root = new UnityEngine.GameObject(RootName);
                    // Survives scene loads, so registered clearings persist across scenes.
                    UnityEngine.Object.DontDestroyOnLoad(_root);
                }
            }
            return _root.transform;
        }

        // root x changes on every edit — the leader's poll sees that
        private static void Bump()
        {
            var t = Root();
            var l = t.localPosition;
            // On a fresh root the counter runs 1, 2, 3…; it only has to differ from the leader's
            // _seenVersion.
            l.x += 1f;
            t.localPosition = l;   // always move: repeats must still differ
        }

        /// <summary>
        /// Linear scan of direct children by exact name; returns null when none matches.
        /// </summary>
        private static UnityEngine.Transform Find(string name)
        {
            var t = Root();
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                if (c != null && c.name == name) return c;
            }
            return null;
        }

        /// <summary>
        /// The key is scoped to this mod. The centre goes in localPosition and the radius in
        /// localScale.x, and Cleared reads only centre x and z. Example: Add("lot", (10,0,20), 15)
        /// creates "c|Me|lot" at (10,0,20) with scale (15,1,1), and a second call with "lot" moves
        /// and resizes it. Errors are logged, not thrown.
        /// </summary>
        public static void Add(string key, UnityEngine.Vector3 centre, float radius)
        {
            if (key == null) return;
            try
            {
                string name = "c|" + Me + "|" + key;     // updating a clearing keeps its name
                var t = Find(name);
                if (t == null)
                {
                    t = new UnityEngine.GameObject(name).transform;
                    // false keeps local values; Update reads only local values, so the root's
                    // moving x never shifts a clearing.
                    t.SetParent(Root(), false);
                }
                t.localPosition = centre;
                t.localScale = new UnityEngine.Vector3(radius, 1f, 1f);
                Bump();
            }
            catch (Exception e) { FortifyApi.Log("Trees: " + e.Message); }
        }

        /// <summary>
        /// An unknown key changes nothing and does not bump the version; errors are swallowed.
        /// </summary>
        public static void Remove(string key)
        {
            if (key == null) return;
            try
            {
                var t = Find("c|" + Me + "|" + key);
                if (t != null)
                {
                    // Destroy is deferred to the end of the frame, so detaching first stops
                    // childCount scans later in the same frame from still seeing the child.
                    t.SetParent(null);
                    UnityEngine.Object.Destroy(t.gameObject);
                    Bump();
                }
            }
            catch { }
        }

        // main thread. Cheap most of the time: every 5s a check that the textures
        // we applied are still the ones the engine uses.
        public static void Update()
        {
            // The first "L|" child found is the leader marker, and its x holds the leader's last
            // heartbeat time. Example: another mod beat at 100.0 and now is 103.5, so 3.5 > 3 and
            // this mod renames the marker and leads.
            try
            {
                var root = Root();
                UnityEngine.Transform lead = null;
                for (int i = 0; i < root.childCount; i++)
                {
                    var c = root.GetChild(i);
                    if (c != null && c.name.StartsWith("L|")) { lead = c; break; }
                }
                // Unscaled time keeps the heartbeat moving while the game's timeScale is zero.
                float now = UnityEngine.Time.unscaledTime;
                if (lead == null)                      // nobody leads yet: take it
                {
                    lead = new UnityEngine.GameObject("L|" + Me).transform;
                    lead.SetParent(root, false);
                    lead.localPosition = new UnityEngine.Vector3(now, 0f, 0f);
                }
                else if (lead.name != "L|" + Me)
                {                                       // someone else's lead: take over once its beat is stale
                    // The takeover beats at once but applies from the next Update, which gives the
                    // old leader its Update to undo its edits first (see Forget).
                    if (now - lead.localPosition.x > 3f) { lead.name = "L|" + Me; lead.localPosition = new UnityEngine.Vector3(now, 0f, 0f); return; }
                }
                bool was = _leader;
                _leader = lead.name == "L|" + Me;
                // A mod that stops leading undoes its edits (see Forget); a non-leader does nothing
                // further.
                if (!_leader) { if (was) Forget(); return; }
                lead.localPosition = new UnityEngine.Vector3(now, 0f, 0f);       // beat

                // somebody's editing the clearings? then the list changed
                float ver = root.localPosition.x;
                bool dirty = ver != _seenVersion;
                // With the version unchanged, every 5s it checks that each recorded batch still
                // has our copy bound.
                if (!dirty && now >= _checkAt)
                {
                    _checkAt = now + 5f;
                    // With no clearings nothing is applied, so there is nothing to verify.
                    if (Live.Count > 0)
                    {
                        foreach (var s in Sets)
                        {
                            if (s.Data == null || s.Data.PositionData == null) { dirty = true; break; }
                            if (s.Mine != null && s.Data.PositionData.GetInstanceID() != s.Mine.GetInstanceID())
                            { dirty = true; break; }   // they painted over ours
                        }
                    }
                }
                if (!dirty) return;

                // Live takes every mod's "c|" children, not only ours, as (centre, radius from
                // scale x).
                _seenVersion = ver;
                _checkAt = now + 5f;
                Live.Clear();
                for (int i = 0; i < root.childCount; i++)
                {
                    var c = root.GetChild(i);
                    if (c != null && c.name.StartsWith("c|"))
                        Live.Add((c.localPosition, c.localScale.x));
                }
                Apply();
            }
            catch { }
        }

        // true when (x,z) sits inside one of the cleared circles, widened by pad
        private static bool Cleared(float x, float z, float pad)
        {
            // Only x and z are compared, and the test is strict. Example: clearing at x 10, z 20
            // with radius 15 and pad 2.5 gives r = 17.5; point (25, 20) has dx² = 225 < 306.25, so
            // it is cleared.
            foreach (var (p, radius) in Live)
            {
                float dx = x - p.x, dz = z - p.z, r = radius + pad;
                if (dx * dx + dz * dz < r * r) return true;
            }
            return false;
        }

        // readable float copy of a texture the CPU can't read directly
        private static UnityEngine.Texture2D Readable(UnityEngine.Texture2D tex)
        {
            // ReadPixels reads from the active render texture. So the source is blitted into a
            // temporary float target, made active, copied into a new linear RGBAFloat texture, and
            // the previous active target is restored. The caller owns the returned copy.
            int w = tex.width, h = tex.height;
            var rt = UnityEngine.RenderTexture.GetTemporary(w, h, 0, UnityEngine.RenderTextureFormat.ARGBFloat,
                                                            UnityEngine.RenderTextureReadWrite.Linear);
            UnityEngine.Graphics.Blit(tex, rt);
            var prev = UnityEngine.RenderTexture.active;
            UnityEngine.RenderTexture.active = rt;
            var copy = new UnityEngine.Texture2D(w, h, UnityEngine.TextureFormat.RGBAFloat, false, true);
            copy.ReadPixels(new UnityEngine.Rect(0, 0, w, h), 0, 0);
            // Uploads the CPU copy so the GPU can bind it in place of the original.
            copy.Apply(false, false);
            UnityEngine.RenderTexture.active = prev;
            UnityEngine.RenderTexture.ReleaseTemporary(rt);
            copy.filterMode = tex.filterMode;
            copy.wrapMode = tex.wrapMode;
            copy.name = "WS_TreeCut";
            return copy;
        }

        // Restore-then-reapply keeps it idempotent against whatever other mods'
        // clearings have come and gone.
        private static void Apply()
        {
            // Totals for the closing log line.
            int cleared = 0, trunks = 0;
            try
            {
                // Restore first undoes everything. It restarts instancing itself only when nothing
                // will be reapplied; otherwise the reapply path restarts after binding new textures,
                // or after Restore rebound originals that nothing replaced.
                bool restored = Restore(restart: Live.Count == 0);
                if (Live.Count == 0) return;

                InstancingManager im = null;
                // A throwing Singleton lookup is tolerated, and the scene search serves as
                // fallback.
                try { im = Singleton<InstancingManager>.Instance; } catch { }
                if (im == null) im = UnityEngine.Object.FindObjectOfType<InstancingManager>();
                if (im != null && im.BackedInstanceObjects != null)
                {
                    var it = im.BackedInstanceObjects.GetEnumerator();
                    while (it.MoveNext())
                    {
                        var d = it.Current;
                        if (d == null || d.PositionData == null) continue;
                        string nm = d.Id ?? "";
                        // Only batches whose Id contains "tree", in any case; a null Id becomes ""
                        // and is skipped.
                        if (nm.IndexOf("tree", System.StringComparison.OrdinalIgnoreCase) < 0) continue;
                        var orig = d.PositionData;
                        var tex = Readable(orig);
                        var px = tex.GetPixels();      // main thread
                        // a tree stands at pixel + PositionOffset: sink the cleared ones far below the ground
                        Vector3 off = d.PositionOffset;
                        // Pixel i is instance i; taking the smaller count keeps the loop inside
                        // both.
                        int n = Math.Min(d.InstanceCount, px.Length);
                        int hit = 0;
                        for (int i = 0; i < n; i++)
                        {
                            Color c = px[i];
                            // World x is r + offset x and world z is b + offset z.
                            if (Cleared(c.r + off.x, c.b + off.z, 2.5f))
                            {
                                // World y is g + off.y, so this puts the tree at y = -5000.
                                // Example: off.y = 3 gives g = -5003.
                                c.g = -5000f - off.y;
                                px[i] = c;
                                hit++;
                            }
                        }
                        if (hit == 0)                  // nothing under our circles: leave it alone
                        { UnityEngine.Object.Destroy(tex); continue; }
                        tex.SetPixels(px);
                        tex.Apply(false, false);
                        d.PositionData = tex;          // the original stays untouched
                        // Recorded so Restore can rebind Orig and destroy the copy.
                        Sets.Add(new Set { Data = d, Orig = orig, Mine = tex });
                        cleared += hit;
                    }
                    if (cleared > 0 || restored)
                    {
                        // restart instancing so the new PositionData is bound
                        try
                        {
                            im.DisableInstancing();
                            im.EnableInstancing();
                        }
                        catch { }
                    }
                }

                // Freestanding trees are matched by a "Tree" name prefix and their transform's
                // position.
                foreach (var rs in UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>())
                {
                    if (rs == null || !rs.name.StartsWith("Tree", System.StringComparison.OrdinalIgnoreCase))
                        continue;
                    var p = rs.transform.position;
                    if (Cleared(p.x, p.z, 2.5f))
                    {
                        rs.gameObject.SetActive(false);
                        // Recorded so Restore turns it back on.
                        Trunks.Add(rs.gameObject);
                        trunks++;
                    }
                }
            }
            catch (Exception e)
            {
                // The success line is skipped; changes recorded in Sets and Trunks before the
                // failure are still undone by the next Restore.
                FortifyApi.Log("Trees: couldn't clear the lot (" + e.Message + ").");
                return;
            }
            FortifyApi.Log($"Trees: {cleared} tree(s) cleared off the lot ({trunks} trunk(s)).");
        }

        // we lost the lead: undo our edits so the new leader starts from the
        // originals, and we'll not re-apply until we lead again.
        private static void Forget()
        {
            Restore(restart: true);
            // Regaining the lead later then forces a full rebuild on the first leading Update.
            _seenVersion = -1f;
        }

        /// <summary>
        /// True when an original was rebound.
        /// </summary>
        private static bool Restore(bool restart)
        {
            bool any = false;
            foreach (var s in Sets)
            {
                try
                {
                    // Orig is rebound only if our copy is still bound; a texture someone else
                    // bound since then is left alone. Our copy is destroyed either way.
                    if (s.Data != null && s.Orig != null && s.Mine != null &&
                        s.Data.PositionData != null &&
                        s.Data.PositionData.GetInstanceID() == s.Mine.GetInstanceID())
                    {
                        s.Data.PositionData = s.Orig;
                        any = true;
                    }
                    if (s.Mine != null) UnityEngine.Object.Destroy(s.Mine);
                }
                catch { }
            }
            Sets.Clear();
            // Unity's null check skips trunks destroyed in the meantime.
            foreach (var go in Trunks) if (go != null) go.SetActive(true);
            Trunks.Clear();
            // Instancing is restarted only when a binding actually changed.
            if (restart && any)
            {
                try
                {
                    var im = Singleton<InstancingManager>.Instance;
                    if (im != null)
                    {
                        im.DisableInstancing();
                        im.EnableInstancing();
                    }
                }
                catch { }
            }
            return any;
        }

        /// <summary>
        /// Drops all of this mod's clearings; the leader picks up the change and
        /// re-applies whatever's left (other mods' clearings). If we lead, at once.
        /// </summary>
        public static void Reset()
        {
            try
            {
                var root = Root();
                string mine = "c|" + Me + "|";
                bool any = false;
                // Runs backwards because SetParent(null) removes the child at once, which shifts
                // the indices after it.
                for (int i = root.childCount - 1; i >= 0; i--)
                {
                    var c = root.GetChild(i);
                    if (c != null && c.name.StartsWith(mine))
                    { c.SetParent(null); UnityEngine.Object.Destroy(c.gameObject); any = true; }
                }
                if (any) Bump();             // the leader sees the change and re-applies
                if (_leader) Update();       // and if that's us: now
            }
            catch { }
        }
    }
}
