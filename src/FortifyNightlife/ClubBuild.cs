/*
 * Builds a nightclub as one tree of primitive parts under a single yawed root object, then drives
 * its lights from the music's beat. Build tears down any earlier club through Clear, samples the
 * supplied ground function to size the foundation, porch and steps, and records stand spots as
 * root-local points that callers turn into world space with W and Yaw. The static lists, lights
 * and spots that Build fills are the state that Animate reads on each call, so Animate does
 * nothing until Build has run and again after Clear. ClubMusic supplies the beat, phase and pulse,
 * and ClubTerrace, ClubFog and ClubMusic are detached in Clear before the root is destroyed.
 */
using System.Collections.Generic;
using FybCommon;
using UnityEngine;

namespace FortifyNightlife
{
    /// <summary>
    /// The club: a dark single-storey box with a flat roof and parapet, a porch and steps out of the front door, a neon sign over it,
    /// a lit tile dance floor under a mirror ball, a DJ riser with two decks, a bar with lit bottles, a VIP corner and a safe.
    /// Animate drives the tiles, movers, strobes, wash and strips from the music's beat.
    /// </summary>
    internal static class ClubBuild
    {
        /// <summary>
        /// Half extents of the 24 x 18 shell: the walls sit at plus or minus HalfX and HalfZ, and
        /// the shell pieces below use literal sizes that match these values.
        /// </summary>
        public const float HalfX = 12f, HalfZ = 9f, Height = 6f;
        public const float PorchDepth = 3.2f, PorchHalfW = 3.6f;
        /// <summary>
        /// Null when no club exists; Clear resets it, Animate returns early on null, and W and Yaw
        /// dereference it, so they must only be called after Build.
        /// </summary>
        public static Transform Root;
        /// <summary>
        /// Kept so Animate can spin the mirror ball and the two decks; Animate checks only Ball and
        /// DeckA for null before using them.
        /// </summary>
        public static Transform Ball, DeckA, DeckB;
        public static Light SignLight, Wash;
        /// <summary>
        /// All of these are local to Root, so callers pass them through W before using them in the
        /// world; DoorOut is set last in Build from the foot of the steps.
        /// </summary>
        public static Vector3 DjSpot, BarSpot, SafeSpot, DoorOut, BartenderSpot, DjNpcSpot;
        public static float StairsEnd;                                     // inside-local z where the way out reaches the ground
        /// <summary>
        /// A single block shared by every tile and strip in Animate: each renderer's colours are
        /// written into it just before that renderer's SetPropertyBlock call. Build creates it.
        /// </summary>
        static MaterialPropertyBlock _mpb;
        static Vector3 _foot;                                              // bottom of the steps

        /// <summary>
        /// Local to world point through the root; with a root at (100, 0, 50) and no yaw, local (0,
        /// 0, -7.2) maps to (100, 0, 42.8).
        /// </summary>
        public static Vector3 W(Vector3 local) => Root.TransformPoint(local);
        /// <summary>
        /// Adds the root's heading to a local heading: a root yawed 90 and a local 180 give 270;
        /// sums can exceed 360, e.g. 270 + 180 gives 450, which Euler rotations accept.
        /// </summary>
        public static float Yaw(float localYaw) => Root.eulerAngles.y + localYaw;

        /// <summary>
        /// groundLow is the lowest ground height relative to the floor (negative when the ground is
        /// lower), and ground maps a world point to a ground height in world y; both steer how far
        /// the foundation, porch and steps reach down.
        /// </summary>
        public static void Build(Vector3 pos, float yaw, float groundLow, System.Func<Vector3, float> ground)
        {
            // Every piece and list is static, so the previous club is removed first; without this
            // a second Build would leave the old root and its lights in the scene.
            Clear();
            var rootGo = new GameObject("Afterglow_Club");
            rootGo.transform.SetPositionAndRotation(pos, Quaternion.Euler(0f, yaw, 0f));
            Root = rootGo.transform;
            var t = Root;
            var outside = FortifyApi.Mat("club_outside", new Color(0.05f, 0.045f, 0.06f), 0.1f, 0.35f);
            // Ground height at a local (x, z), measured from the floor: negative means the ground
            // lies below the floor. Only yaw is applied to the root, so subtracting the root's y
            // is enough.
            float LocalGround(float x, float z) => ground(t.TransformPoint(new Vector3(x, 0f, z))) - t.position.y;
            void Wall(Vector3 centre, Vector3 size) => FortifyApi.Part(t, PrimitiveType.Cube, centre, size, outside, collide: true);
            var inside = FortifyApi.Mat("club_inside", new Color(0.035f, 0.03f, 0.045f), 0.05f, 0.25f);
            var floor = FortifyApi.Mat("club_floor", new Color(0.03f, 0.03f, 0.035f), 0.2f, 0.85f);
            var trim = FortifyApi.Mat("club_trim", new Color(0.12f, 0.1f, 0.14f), 0.6f, 0.6f);
            var gold = FortifyApi.Mat("club_gold", new Color(0.85f, 0.65f, 0.25f), 0.9f, 0.7f);
            var velvet = FortifyApi.Mat("club_velvet", new Color(0.28f, 0.04f, 0.18f), 0f, 0.2f);
            var carpet = FortifyApi.Mat("club_carpet", new Color(0.5f, 0.03f, 0.04f), 0f, 0.15f);

            // ---- foundation down the slope, floor, shell and roof ----
            float depth = Mathf.Max(0.6f, -groundLow + 0.6f);
            // Reaches 0.6 below the lowest ground: with groundLow -2 the depth is 2.6, the centre
            // sits at -1.4 and the block spans -0.1 to -2.7; on flat ground the 0.6 minimum still
            // applies.
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, -depth * 0.5f - 0.1f, 0f), new Vector3(24.4f, depth, 18.4f), trim, collide: true, name: "Foundation");
            // Floor top sits at y 0, the height that every spot and step height below is measured
            // from.
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, -0.05f, 0f), new Vector3(24f, 0.1f, 18f), floor, collide: true, name: "Floor");
            Wall(new Vector3(0f, 3f, -HalfZ), new Vector3(24f, 6f, 0.3f));
            Wall(new Vector3(-HalfX, 3f, 0f), new Vector3(0.3f, 6f, 18f));
            Wall(new Vector3(HalfX, 3f, 0f), new Vector3(0.3f, 6f, 18f));
            const float side = 10.5f;                                       // front wall either side of the 3m doorway
            // Each front segment is centred at plus or minus 6.75 and spans 1.5 to 12, which
            // leaves the gap from -1.5 to 1.5 for the door.
            Wall(new Vector3(-(1.5f + side * 0.5f), 3f, HalfZ), new Vector3(side, 6f, 0.3f));
            Wall(new Vector3(1.5f + side * 0.5f, 3f, HalfZ), new Vector3(side, 6f, 0.3f));
            Wall(new Vector3(0f, 4.5f, HalfZ), new Vector3(3f, 3f, 0.3f));   // over the door
            // Roof top at 6.2; the thin slab after it sits just under the roof at 5.98 so the
            // ceiling seen from inside uses the inside material.
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 6.1f, 0f), new Vector3(24.3f, 0.2f, 18.3f), outside, collide: true, name: "Roof");
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 5.98f, 0f), new Vector3(23.6f, 0.02f, 17.6f), inside);
            // s picks opposite sides, giving front and back rails along z and side rails along x;
            // only the +x side rail is given a name.
            foreach (var s in new[] { -1, 1 })                              // parapet
            {
                FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 6.5f, s * HalfZ), new Vector3(24.3f, 0.6f, 0.2f), trim);
                FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(s * HalfX, 6.5f, 0f), new Vector3(0.2f, 0.6f, 18.3f), trim, name: s > 0 ? "ParapetEast" : null);
            }

            // ---- porch, rope posts and the steps down to the ground ----
            const float porchEdge = 10.8f;
            // Takes the lowest of four ground samples, three along the porch front and one just
            // outside the front wall, so the porch block reaches the ground wherever it dips most.
            float low = Mathf.Min(Mathf.Min(LocalGround(-2.4f, porchEdge - 0.2f), LocalGround(2.4f, porchEdge - 0.2f)), Mathf.Min(LocalGround(0f, porchEdge - 0.2f), LocalGround(0f, 9.3f)));
            // Extends 0.4 below that low point, e.g. low -1 gives a height of 1.4, with 0.3 as the
            // minimum; the block spans z 9.0 to 10.8, so its front face lies on porchEdge.
            float porchH = Mathf.Max(0.3f, -low + 0.4f);
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, -porchH * 0.5f, 9.9f), new Vector3(5.2f, porchH, 1.8f), trim, collide: true, name: "Porch");
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 0.012f, 10f), new Vector3(1.8f, 0.024f, 1.6f), carpet);
            // Two rope posts each side at z 9.45 and 10.45; the rope is a cylinder tipped 90
            // degrees onto z, and a scale of 0.5 on the 2 unit primitive makes it 1 long, reaching
            // from post to post.
            foreach (var s in new[] { -1, 1 })
            {
                for (int i = 0; i < 2; i++)
                {
                    float z = 9.45f + i * 1f;
                    FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(s * 1.25f, 0.5f, z), new Vector3(0.07f, 0.5f, 0.07f), gold);
                    FortifyApi.Part(t, PrimitiveType.Sphere, new Vector3(s * 1.25f, 1.02f, z), Vector3.one * 0.12f, gold);
                }
                FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(s * 1.25f, 0.86f, 9.95f), new Vector3(0.035f, 0.5f, 0.035f), velvet, new Vector3(90f, 0f, 0f));   // the rope
            }
            // How far the ground lies below the floor 0.6 past the porch edge; zero or negative
            // when it is level with or above the floor.
            float drop = -LocalGround(0f, porchEdge + 0.6f);
            // About 0.18 per step, none when the drop is 0.12 or less. A drop of 1.0 gives
            // ceil(5.55) = 6 steps; the -0.001 keeps an exact multiple such as 0.36 at 2 steps
            // instead of 3 through float error.
            int steps = drop > 0.12f ? Mathf.Max(1, Mathf.CeilToInt(drop / 0.18f - 0.001f)) : 0;
            StairsEnd = porchEdge;
            // Default foot when no steps are built: just past the porch, at the floor level or
            // lower ground.
            var footAt = new Vector3(0f, -Mathf.Max(0f, drop), porchEdge + 0.8f);
            // Up to 8 steps of 0.3 tread run straight out from the porch, covering drops of up to
            // about 1.44; larger drops turn to the sideways flight below.
            if (steps > 0 && steps <= 8)
            {
                // A straight flight out from the porch.
                float rise = drop / steps;
                for (int i = 1; i <= steps; i++)
                {
                    // Step i's top is i rises down, and its centre lies half a tread past the
                    // previous one; with a drop of 1.0 and 6 steps, step 1 tops out at -0.167 at z
                    // 10.95 and step 6 at -1.0 at z 12.45, level with the ground.
                    float top = -i * rise;
                    float z = porchEdge + (i - 0.5f) * 0.3f;
                    // The lowest ground across the step's width, less 0.4, sets the block's bottom
                    // so it sinks into the slope; the height is held to at least 0.1 when the
                    // ground rises above the tread.
                    float under = Mathf.Min(Mathf.Min(LocalGround(-1.4f, z), LocalGround(1.4f, z)), LocalGround(0f, z)) - 0.4f;
                    float h = Mathf.Max(0.1f, top - under);
                    FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, top - h * 0.5f, z), new Vector3(2.8f, h, 0.31f), trim, collide: true, name: "Step");
                    FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, top + 0.012f, z), new Vector3(1.8f, 0.024f, 0.31f), carpet);
                }
                // For 6 steps this is 10.8 + 1.8 = 12.6, with the foot 0.6 beyond it at the ground
                // height.
                StairsEnd = porchEdge + steps * 0.3f;
                footAt = new Vector3(0f, -drop, StairsEnd + 0.6f);
                // Handrails only past 0.45. A drop of 1.0 over a run of 1.8 gives a rail about
                // 2.06 long pitched about 29 degrees; the cylinder is tipped 90 plus the pitch
                // from upright and runs 0.9 above the line from porch top to ground, with a 0.9
                // tall post at each end.
                if (drop > 0.45f)
                {
                    float run = steps * 0.3f;
                    float len = Mathf.Sqrt(drop * drop + run * run);
                    float pitch = Mathf.Atan2(drop, run) * Mathf.Rad2Deg;
                    foreach (var s in new[] { -1, 1 })
                    {
                        FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(s * 1.5f, 0.9f - drop * 0.5f, porchEdge + run * 0.5f), new Vector3(0.05f, len * 0.5f, 0.05f), gold, new Vector3(90f + pitch, 0f, 0f));
                        FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(s * 1.5f, 0.45f, porchEdge + 0.05f), new Vector3(0.05f, 0.45f, 0.05f), gold);
                        FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(s * 1.5f, 0.45f - drop, StairsEnd - 0.1f), new Vector3(0.05f, 0.45f, 0.05f), gold);
                    }
                }
            }
            else if (steps > 8)
            {
                // Too high for a straight flight: the steps run sideways along the front, towards the higher ground.
                const float wallZ = 9.16f;
                // The flight runs along the strip between the front wall face at 9.16 and the
                // porch edge, 1.64 deep and centred at z 9.98, starting at the porch's side edge
                // at x plus or minus 2.6.
                float midZ = (wallZ + porchEdge) * 0.5f;
                float width = porchEdge - wallZ;
                // Heads to whichever side has the higher ground 6 m out, which needs fewer steps;
                // a tie goes to +x.
                float dir = LocalGround(6f, midZ) >= LocalGround(-6f, midZ) ? 1f : -1f;
                float tread = 0.3f;
                // Three fixed passes refine the count: each measures the ground 0.6 past where the
                // current flight would end, recounts steps, then shortens the tread so the flight
                // stays within 8.4, e.g. 40 steps get 0.21 treads. There is no check that the
                // count has settled.
                for (int pass = 0; pass < 3; pass++)
                {
                    float run = steps * tread;
                    drop = -LocalGround(dir * (2.6f + run + 0.6f), midZ);
                    // The 0.13 floor keeps at least one step even when the ground at the far end
                    // is at or above the floor.
                    steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Max(0.13f, drop) / 0.18f - 0.001f));
                    tread = Mathf.Min(0.3f, 8.4f / steps);
                }
                drop = Mathf.Max(0.13f, drop);
                float rise = drop / steps;
                for (int i = 1; i <= steps; i++)
                {
                    float top = -i * rise;
                    // Step i is centred half a tread further out from the porch side, so the
                    // flight leaves the porch at x = dir * 2.6.
                    float x = dir * (2.6f + (i - 0.5f) * tread);
                    // Ground sampled at the wall side and the porch edge of the strip; the lower
                    // one, less 0.4, sets the bottom of the block.
                    float under = Mathf.Min(LocalGround(x, wallZ + 0.2f), LocalGround(x, porchEdge - 0.2f)) - 0.4f;
                    float h = Mathf.Max(0.1f, top - under);
                    // Treads are 0.01 wider than their spacing so neighbouring blocks overlap with
                    // no gap between them.
                    FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(x, top - h * 0.5f, midZ), new Vector3(tread + 0.01f, h, width), trim, collide: true, name: "Step");
                    FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(x, top + 0.012f, midZ + 0.1f), new Vector3(tread + 0.01f, 0.024f, 1f), carpet);
                }
                float flight = steps * tread;
                float len = Mathf.Sqrt(drop * drop + flight * flight);
                float pitch = Mathf.Atan2(drop, flight) * Mathf.Rad2Deg;
                // railTop is the porch side edge (half the porch's 5.2 width) and railEnd the end
                // of the flight; the rail lies along x, tilted about z by dir times (90 minus the
                // pitch) so it follows the slope on either side.
                float railTop = dir * 5.2f * 0.5f, railEnd = dir * (2.6f + flight);
                FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3((railTop + railEnd) * 0.5f, 0.9f - drop * 0.5f, porchEdge - 0.06f), new Vector3(0.05f, len * 0.5f, 0.05f), gold, new Vector3(0f, 0f, dir * (90f - pitch)));
                FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(railTop + dir * 0.05f, 0.45f, porchEdge - 0.06f), new Vector3(0.05f, 0.45f, 0.05f), gold);
                FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(railEnd - dir * 0.1f, 0.45f - drop, porchEdge - 0.06f), new Vector3(0.05f, 0.45f, 0.05f), gold);
                // The flight runs sideways, so the way out reaches the ground at the porch edge in
                // z; the foot is 0.7 past the end of the flight, at the strip's middle.
                StairsEnd = porchEdge;
                footAt = new Vector3(railEnd + dir * 0.7f, -drop, midZ);
            }
            // Kept for DoorOut, set at the end of Build.
            _foot = footAt;

            // ---- canopy, neon sign and its light ----
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 3.1f, 10f), new Vector3(4.2f, 0.15f, 2f), trim);
            // Glowing edge along the front of the canopy, with two gold posts holding up its outer
            // corners.
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 3.03f, porchEdge + 0.18f), new Vector3(4.2f, 0.04f, 0.04f), FortifyApi.Glow("club_canopy_edge", new Color(0.3f, 0.9f, 1f)));
            foreach (var s in new[] { -1, 1 })
                FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(s * 1.95f, 1.55f, porchEdge - 0.12f), new Vector3(0.06f, 1.55f, 0.06f), gold);
            // Letters 1.25 tall on a board just outside the front wall face, above the door.
            Neon(t, "AFTERGLOW", new Vector3(0f, 4.35f, 9.2f), 1.25f);
            var signGo = new GameObject("SignLight");
            signGo.transform.SetParent(t, false);
            signGo.transform.localPosition = new Vector3(0f, 4.6f, 10.6f);
            // Animate overwrites this intensity on every call with its hum and flicker.
            SignLight = signGo.AddComponent<Light>();
            SignLight.type = LightType.Point; SignLight.range = 12f; SignLight.intensity = 2.2f;
            SignLight.color = new Color(1f, 0.2f, 0.7f); SignLight.shadows = LightShadows.None;
            // Created here, before any tile exists, because Animate uses it for every tile and
            // strip.
            _mpb = new MaterialPropertyBlock();

            // ---- dance floor: 8x8 lit tiles ----
            var tile = FortifyApi.Emissive("club_tile", new Color(0.1f, 0.1f, 0.12f), new Color(0.6f, 0.2f, 0.8f), 0.8f);
            // Tiles and TileXY are parallel lists: entry i in each refers to the same tile, which
            // Animate relies on.
            Tiles.Clear();
            TileXY.Clear();
            for (int x = 0; x < 8; x++)
            {
                for (int z = 0; z < 8; z++)
                {
                    // One metre pitch, x from -3.5 to 3.5 and z from -4.5 to 2.5, so the grid is
                    // centred on (0, -1) under the mirror ball; with x in the outer loop, tile
                    // index = x * 8 + z.
                    var go = FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(-3.5f + x, 0.012f, -4.5f + z), new Vector3(0.94f, 0.024f, 0.94f), tile);
                    Tiles.Add(go.GetComponent<Renderer>());
                    TileXY.Add(new Vector2Int(x, z));
                }
            }
            // A dark border plate just under the tiles, so the gaps between them read as dark.
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 0.006f, -1f), new Vector3(8.2f, 0.012f, 8.2f), trim);

            // ---- DJ riser, desk, decks and speaker stacks ----
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 0.3f, -7.4f), new Vector3(6.5f, 0.6f, 3f), trim, collide: true, name: "DjRiser");
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.1f, -6.6f), new Vector3(2.8f, 1f, 0.7f), inside, collide: true, name: "DjDesk");
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.1f, -6.24f), new Vector3(2.7f, 0.85f, 0.02f), FortifyApi.Glow("club_desk_glow", new Color(0.2f, 0.9f, 1f)));
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.62f, -6.6f), new Vector3(2.9f, 0.05f, 0.8f), trim);
            // Deck transforms are kept for Animate to spin; each label is parented to its deck so
            // it turns with the platter.
            DeckA = FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(-0.85f, 1.67f, -6.6f), new Vector3(0.5f, 0.02f, 0.5f), FortifyApi.Mat("club_vinyl", new Color(0.02f, 0.02f, 0.02f), 0.3f, 0.9f)).transform;
            DeckB = FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(0.85f, 1.67f, -6.6f), new Vector3(0.5f, 0.02f, 0.5f), FortifyApi.Mat("club_vinyl", new Color(0.02f, 0.02f, 0.02f), 0.3f, 0.9f)).transform;
            FortifyApi.Part(DeckA, PrimitiveType.Cube, new Vector3(0.3f, 0.6f, 0f), new Vector3(0.25f, 1f, 0.06f), FortifyApi.Glow("club_label_a", new Color(1f, 0.3f, 0.6f)));
            FortifyApi.Part(DeckB, PrimitiveType.Cube, new Vector3(0.3f, 0.6f, 0f), new Vector3(0.25f, 1f, 0.06f), FortifyApi.Glow("club_label_b", new Color(0.3f, 1f, 0.7f)));
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.68f, -6.6f), new Vector3(0.5f, 0.05f, 0.5f), trim);
            foreach (var s in new[] { -1, 1 })
            {
                // Each speaker stack gets three cones at heights 0.6, 1.6 and 2.6 on its front
                // face at z -6.99, tipped 90 degrees to face the room.
                var speaker = FortifyApi.Mat("club_speaker", new Color(0.04f, 0.04f, 0.045f), 0.2f, 0.4f);
                FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(s * 4.6f, 1.6f, -7.6f), new Vector3(1.4f, 3.2f, 1.2f), speaker, collide: true);
                for (int i = 0; i < 3; i++)
                    FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(s * 4.6f, 0.6f + i * 1f, -6.99f), new Vector3(0.75f, 0.02f, 0.75f), trim, new Vector3(90f, 0f, 0f));
            }
            // Both stand on the riser top, behind the desk; the NPC spot is 0.05 further back.
            DjSpot = new Vector3(0f, 0.6f, -7.2f);
            DjNpcSpot = new Vector3(0f, 0.6f, -7.25f);

            // ---- bar: counter, top, strip, back shelves with bottles, stools ----
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(-9.9f, 0.55f, 0f), new Vector3(0.8f, 1.1f, 10f), inside, collide: true, name: "BarCounter");
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(-9.9f, 1.12f, 0f), new Vector3(1f, 0.05f, 10.2f), FortifyApi.Mat("club_bartop", new Color(0.08f, 0.06f, 0.05f), 0.4f, 0.9f));
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(-9.48f, 0.2f, 0f), new Vector3(0.02f, 0.06f, 9.9f), FortifyApi.Glow("club_bar_strip", new Color(1f, 0.25f, 0.6f)));
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(-11.7f, 1.6f, 0f), new Vector3(0.35f, 0.04f, 8f), trim);
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(-11.7f, 2.2f, 0f), new Vector3(0.35f, 0.04f, 8f), trim);
            var bottleColours = new[] { new Color(0.2f, 0.8f, 0.3f), new Color(0.9f, 0.6f, 0.1f), new Color(0.3f, 0.5f, 1f), new Color(0.9f, 0.2f, 0.3f), new Color(0.8f, 0.8f, 0.9f) };
            // 28 bottles in two rows of 14, spaced 0.56 from z -3.8: indices 0 to 13 stand on the
            // lower shelf (1.6) and 14 to 27 on the upper (2.2). Colour cycles with i % 5, and the
            // material name is keyed by that index, so five glow names are used.
            for (int i = 0; i < 28; i++)
            {
                float z = -3.8f + i % 14 * 0.56f;
                float y = i < 14 ? 1.78f : 2.38f;
                FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(-11.68f, y, z), new Vector3(0.09f, 0.16f, 0.09f), FortifyApi.Glow("club_bottle_" + i % 5, bottleColours[i % 5] * 0.8f));
            }
            // Six stools in front of the counter, at z -3.75 to 3.75 in steps of 1.5.
            for (int i = 0; i < 6; i++)
            {
                float z = -3.75f + i * 1.5f;
                FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(-8.95f, 0.38f, z), new Vector3(0.06f, 0.38f, 0.06f), gold);
                FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(-8.95f, 0.78f, z), new Vector3(0.42f, 0.05f, 0.42f), velvet);
            }
            // BarSpot is on the customers' side of the counter and BartenderSpot behind it, both
            // at floor height.
            BarSpot = new Vector3(-9.1f, 0f, 0f);
            BartenderSpot = new Vector3(-10.9f, 0f, 0.5f);
            var barGo = new GameObject("BarLight");
            barGo.transform.SetParent(t, false);
            barGo.transform.localPosition = new Vector3(-10f, 3.2f, 0f);
            var barLight = barGo.AddComponent<Light>();
            barLight.type = LightType.Point; barLight.range = 7f; barLight.intensity = 1.1f;
            barLight.color = new Color(1f, 0.6f, 0.35f); barLight.shadows = LightShadows.None;

            // ---- VIP corner ----
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(9.3f, 0.2f, -6.2f), new Vector3(4.8f, 0.4f, 5.2f), trim, collide: true, name: "VipRiser");
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(11.2f, 0.75f, -6.2f), new Vector3(0.8f, 0.7f, 4.6f), velvet, collide: true);
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(9.3f, 0.75f, -8.4f), new Vector3(4f, 0.7f, 0.8f), velvet, collide: true);
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(9.2f, 0.6f, -6f), new Vector3(1.4f, 0.4f, 1.4f), FortifyApi.Mat("club_glass_table", new Color(0.2f, 0.25f, 0.3f), 0.3f, 0.95f));
            FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(9.2f, 0.88f, -6f), new Vector3(0.12f, 0.12f, 0.12f), FortifyApi.Glow("club_ice_bucket", new Color(0.9f, 0.85f, 0.6f)));
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(9.3f, 3f, -8.83f), new Vector3(4.6f, 0.06f, 0.04f), FortifyApi.Glow("club_vip_strip", new Color(0.95f, 0.75f, 0.2f)));

            // ---- safe behind the bar, with its dial, keypad and spot ----
            var safe = FortifyApi.Mat("club_safe", new Color(0.15f, 0.16f, 0.17f), 0.8f, 0.5f);
            // The safe spans z -8.35 to -7.45, so the dial and keypad sit on its front face; the
            // spot above it is pitched 80 degrees down onto it.
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(-10.9f, 0.6f, -7.9f), new Vector3(1f, 1.2f, 0.9f), safe, collide: true, name: "Safe");
            FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(-10.9f, 0.7f, -7.43f), new Vector3(0.26f, 0.02f, 0.26f), gold, new Vector3(90f, 0f, 0f));
            FortifyApi.Part(t, PrimitiveType.Cube, new Vector3(-10.62f, 0.95f, -7.44f), new Vector3(0.22f, 0.3f, 0.02f), FortifyApi.Glow("club_keypad", new Color(0.2f, 1f, 0.45f)));
            var safeGo = new GameObject("SafeLight");
            safeGo.transform.SetParent(t, false);
            safeGo.transform.localPosition = new Vector3(-10.9f, 2.4f, -6.6f);
            var safeLight = safeGo.AddComponent<Light>();
            safeLight.type = LightType.Spot; safeLight.spotAngle = 50f; safeLight.range = 4f; safeLight.intensity = 2f;
            safeLight.color = new Color(1f, 0.85f, 0.6f); safeLight.shadows = LightShadows.None;
            safeGo.transform.localRotation = Quaternion.Euler(80f, 0f, 0f);
            // Standing spot in front of the safe, at floor height.
            SafeSpot = new Vector3(-10.9f, 0f, -6.9f);

            // ---- mirror ball, movers, strobes, wall strips ----
            FortifyApi.Part(t, PrimitiveType.Cylinder, new Vector3(0f, 5.6f, -1f), new Vector3(0.02f, 0.4f, 0.02f), trim);
            // Hung over the dance floor centre at (0, 5, -1); Animate turns it about y.
            Ball = FortifyApi.Part(t, PrimitiveType.Sphere, new Vector3(0f, 5f, -1f), Vector3.one * 0.9f, FortifyApi.Mat("club_mirror", new Color(0.85f, 0.85f, 0.9f), 1f, 0.98f)).transform;
            Movers.Clear();
            Strobes.Clear();
            Strips.Clear();
            var moverColours = new[] { new Color(1f, 0.15f, 0.6f), new Color(0.2f, 0.7f, 1f), new Color(0.6f, 0.2f, 1f), new Color(0.2f, 1f, 0.5f) };
            // Four movers near the corners of the floor, at x -5 or 5 and z -4 or 2; each carries
            // a small housing cube, and Animate aims its spot at the floor.
            for (int i = 0; i < 4; i++)
            {
                var go = new GameObject("Mover" + i);
                go.transform.SetParent(t, false);
                go.transform.localPosition = new Vector3(i < 2 ? -5f : 5f, 5.6f, i % 2 == 0 ? -4f : 2f);
                FortifyApi.Part(go.transform, PrimitiveType.Cube, Vector3.zero, new Vector3(0.35f, 0.35f, 0.35f), trim);
                var l = go.AddComponent<Light>();
                l.type = LightType.Spot; l.spotAngle = 26f; l.range = 14f; l.intensity = 3.5f;
                l.color = moverColours[i]; l.shadows = LightShadows.None;
                Movers.Add(l);
            }
            foreach (var p in new[] { new Vector3(-6f, 5.5f, -1f), new Vector3(6f, 5.5f, -1f) })
            {
                var go = new GameObject("Strobe");
                go.transform.SetParent(t, false);
                go.transform.localPosition = p;
                var l = go.AddComponent<Light>();
                // Strobes start dark; Animate sets their intensity to 9 only while a flash is due.
                l.type = LightType.Point; l.range = 16f; l.intensity = 0f;
                l.color = Color.white; l.shadows = LightShadows.None;
                Strobes.Add(l);
            }
            var strip = FortifyApi.Emissive("club_strip", new Color(0.1f, 0.05f, 0.1f), new Color(1f, 0.2f, 0.7f), 0.5f);
            // Strips along the back wall and both side walls at 3.4, just inside each wall face;
            // their renderers are kept for Animate to colour.
            foreach (var (at, size) in new[] { (new Vector3(0f, 3.4f, -8.82f), new Vector3(23.4f, 0.06f, 0.03f)), (new Vector3(11.82f, 3.4f, 0f), new Vector3(0.03f, 0.06f, 17.4f)), (new Vector3(-11.82f, 3.4f, 0f), new Vector3(0.03f, 0.06f, 17.4f)) })
                Strips.Add(FortifyApi.Part(t, PrimitiveType.Cube, at, size, strip).GetComponent<Renderer>());

            // ---- room lights ----
            var ambientGo = new GameObject("Ambient");
            ambientGo.transform.SetParent(t, false);
            ambientGo.transform.localPosition = new Vector3(0f, 4.5f, 2f);
            var ambient = ambientGo.AddComponent<Light>();
            ambient.type = LightType.Point; ambient.range = 22f; ambient.intensity = 1.8f;
            ambient.color = new Color(0.55f, 0.3f, 0.95f); ambient.shadows = LightShadows.None;
            // The floor wash is kept so Animate can recolour it and switch it with the music.
            var washGo = new GameObject("FloorWash");
            washGo.transform.SetParent(t, false);
            washGo.transform.localPosition = new Vector3(0f, 3.4f, -1f);
            Wash = washGo.AddComponent<Light>();
            Wash.type = LightType.Point; Wash.range = 11f; Wash.intensity = 1.5f;
            Wash.color = new Color(1f, 0.4f, 0.8f); Wash.shadows = LightShadows.None;
            var doorGo = new GameObject("DoorLight");
            doorGo.transform.SetParent(t, false);
            doorGo.transform.localPosition = new Vector3(0f, 2.6f, 7.5f);
            var doorLight = doorGo.AddComponent<Light>();
            doorLight.type = LightType.Point; doorLight.range = 7f; doorLight.intensity = 1.2f;
            doorLight.color = new Color(1f, 0.75f, 0.55f); doorLight.shadows = LightShadows.None;

            // ---- where the crowd and the door staff stand ----
            DanceSpots.Clear();
            var rng = new System.Random(7);
            for (int i = 0; i < 8; i++)
            {
                float x = -3f + i % 4 * 2f + (float)rng.NextDouble() * 0.6f - 0.3f;
                float z = -3.6f + i / 4 * 2.6f + (float)rng.NextDouble() * 0.6f - 0.3f;
                DanceSpots.Add((new Vector3(x, 0.03f, z), 180f + (float)rng.NextDouble() * 50f - 25f));
            }
            // One bouncer either side of the carpet on the porch, with heading 0, facing out along
            // +z.
            BouncerSpots.Clear();
            BouncerSpots.Add((new Vector3(-2.2f, 0f, 9.9f), 0f));
            BouncerSpots.Add((new Vector3(2.2f, 0f, 9.9f), 0f));
            // 1.2 past the foot in z; its height is set to 0 rather than to the foot's height.
            DoorOut = new Vector3(_foot.x, 0f, _foot.z + 1.2f);
            // The lookup runs after Attach; if a child named Club_Speakers is found under the
            // root, it is moved over the dance floor.
            ClubMusic.Attach(t);
            var speakers = t.Find("Club_Speakers");
            if (speakers != null) speakers.localPosition = new Vector3(0f, 2.5f, -3f);
            ClubFog.BuildMachines(t);
        }

        /// <summary>
        /// Can be called when no club exists. The helpers are detached before the root is
        /// destroyed, and Root is nulled at once, so Animate stops even though Unity removes the
        /// object only at the end of the frame.
        /// </summary>
        public static void Clear()
        {
            ClubTerrace.Clear();
            ClubFog.Clear();
            ClubMusic.Detach();
            if (Root != null) UnityEngine.Object.Destroy(Root.gameObject);
            Root = null;
            Tiles.Clear();
            TileXY.Clear();
            Movers.Clear();
            Strobes.Clear();
            Strips.Clear();
        }

        // mode 2 is a slow drift; 1 strobes every beat, 0 strobes on the last quarter of each 16-beat phrase.
        public static void Animate(int mode, bool on)
        {
            // Nothing to animate before Build or after Clear.
            if (Root == null) return;
            float time = Time.time;
            // The beat index picks patterns and colours, the phase within the beat times strobe
            // flashes, and the pulse scales brightness.
            int beat = ClubMusic.BeatIndex;
            float phase = ClubMusic.Beat01;
            float pulse = ClubMusic.Pulse;
            if (Ball != null) Ball.localRotation = Quaternion.Euler(0f, time * 25f, 0f);
            // Decks spin at 200 degrees a second in opposite directions, only while the music
            // plays.
            if (DeckA != null && ClubMusic.Playing)
            {
                DeckA.localRotation = Quaternion.Euler(0f, time * 200f, 0f);
                DeckB.localRotation = Quaternion.Euler(0f, -time * 200f, 0f);
            }
            // The hum swings between 1.6 and 2.4; for the first 0.12 s of every 7 s the intensity
            // drops by a further 1.6.
            if (SignLight != null)
                SignLight.intensity = 2f + 0.4f * Mathf.Sin(time * 3f) + (Mathf.Repeat(time, 7f) < 0.12f ? -1.6f : 0f);   // hum plus a flicker every 7s

            for (int i = 0; i < Tiles.Count; i++)
            {
                var r = Tiles[i];
                if (r == null) continue;
                var xy = TileXY[i];
                Color c;
                if (!on) c = new Color(0.08f, 0.03f, 0.1f);
                else if (mode == 2) c = Color.Lerp(Palette[2], Palette[1], 0.5f + 0.5f * Mathf.Sin(time * 0.8f + xy.x * 0.6f + xy.y * 0.4f)) * 0.7f;
                else
                {
                    // When lit and not drifting, each tile takes a palette index from its grid
                    // position and the beat, so the pattern moves one step per beat.
                    int idx;
                    switch (beat / 16 % 3)                                   // pattern changes every 16 beats: diagonals, rings, scatter
                    {
                        // Diagonals: tile (2, 3) on beat 5 gives 10, which selects palette entry
                        // 10 % 6 = 4.
                        case 0: idx = xy.x + xy.y + beat; break;
                        // Rings: the Manhattan distance from tile (4, 4) plus the beat, so bands
                        // move outward.
                        case 1: idx = Mathf.Abs(xy.x - 4) + Mathf.Abs(xy.y - 4) + beat; break;
                        // Scatter: the weighted sum mod 11 gives 0 to 10 before the palette wrap.
                        default: idx = (xy.x * 3 + xy.y * 5 + beat * 7) % 11; break;
                    }
                    // The double modulo keeps the index within 0 to 5 even if idx were negative;
                    // brightness runs from 0.55 up by 1.6 times the pulse.
                    c = Palette[(idx % Palette.Length + Palette.Length) % Palette.Length] * (0.55f + 1.6f * pulse);
                }
                // Emission is boosted and the base colour dimmed, both through the shared block
                // for this tile.
                _mpb.SetColor("_EmissionColor", c * 1.6f);
                _mpb.SetColor("_BaseColor", c * 0.25f);
                r.SetPropertyBlock(_mpb);
            }

            // Movers follow the on switch; each sweeps a target round the floor centre (0, -1)
            // with radius 3.5, 1.6 radians apart, slower in drift mode, and changes colour every 4
            // beats, offset by its index.
            for (int i = 0; i < Movers.Count; i++)
            {
                var l = Movers[i];
                if (l == null) continue;
                l.enabled = on;
                if (!on) continue;
                float a = time * (mode == 2 ? 0.4f : 1.1f) + i * 1.6f;
                var target = new Vector3(Mathf.Sin(a) * 3.5f, 0f, -1f + Mathf.Cos(a * 1.3f) * 3.5f);
                l.transform.rotation = Quaternion.LookRotation(W(target) - l.transform.position, Vector3.up);
                l.color = Palette[(i + beat / 4) % Palette.Length];
                l.intensity = mode == 2 ? 2f : 3f + 3f * pulse;
            }

            foreach (var l in Strobes)
            {
                if (l == null) continue;
                // && binds tighter than ||: mode 1 flashes in the first 6% of each beat, mode 0
                // only on beats 12 to 15 of each 16 and in the first 5%; beat 29 gives 29 % 16 =
                // 13, so it flashes.
                bool flash = on && mode == 1 && phase < 0.06f || on && mode == 0 && beat % 16 >= 12 && phase < 0.05f;
                l.intensity = flash ? 9f : 0f;
            }

            if (Wash != null)
            {
                Wash.enabled = on;
                // The wash colour changes every 4 beats, two palette entries ahead of the mover
                // base colour.
                Wash.color = Palette[(beat / 4 + 2) % Palette.Length];
                Wash.intensity = mode == 2 ? 1.2f : 1.4f + 2.2f * pulse;
            }

            // Strips change colour every 8 beats; when off they keep a dim magenta and are never
            // disabled.
            var stripColour = on ? Palette[beat / 8 % Palette.Length] * (1.2f + 1.5f * pulse) : new Color(0.3f, 0.05f, 0.2f);
            foreach (var r in Strips)
            {
                if (r == null) continue;
                _mpb.SetColor("_EmissionColor", stripColour);
                _mpb.SetColor("_BaseColor", stripColour * 0.2f);
                r.SetPropertyBlock(_mpb);
            }
        }

        /// <summary>
        /// Pink tubes with a strong pink glow, used for the club's own sign.
        /// </summary>
        internal static void Neon(Transform parent, string text, Vector3 centre, float height)
            => Neon(parent, text, centre, height, new Color(1f, 0.4f, 0.8f), new Color(4f, 0.6f, 2.6f));

        // Lettering in glowing tubes on a dark backing board. Glyphs are strokes on a 3x5 grid; x runs negative so it reads from outside.
        internal static void Neon(Transform parent, string text, Vector3 centre, float height, Color colour, Color glow)
        {
            // A glyph is 5 units tall and 3 wide with 1.1 unit gaps; AFTERGLOW at 1.25 gives a
            // unit of 0.25 and a width of 9 * 0.75 + 8 * 0.275 = 8.95, so the board is 9.75 wide.
            float unit = height / 5f;
            float gap = 1.1f * unit;
            float glyphW = 3f * unit;
            float width = text.Length * glyphW + (text.Length - 1) * gap;
            // The material name is built from the tube colour's 0 to 255 channel values, so each
            // colour gets its own name.
            var tube = FortifyApi.Emissive($"club_neon_{(int)(colour.r * 255f)}_{(int)(colour.g * 255f)}_{(int)(colour.b * 255f)}", colour, glow, 0.6f);
            var back = FortifyApi.Mat("club_neon_back", new Color(0.02f, 0.02f, 0.025f), 0.3f, 0.5f);
            FortifyApi.Part(parent, PrimitiveType.Cube, centre + new Vector3(0f, height * 0.5f, -0.05f), new Vector3(width + 0.8f, height + 0.7f, 0.06f), back);
            // Glyphs are laid out from -width / 2, then mirrored in x, so for AFTERGLOW the first
            // letter starts at x +4.475 from the centre.
            float left = -width * 0.5f;
            for (int i = 0; i < text.Length; i++)
            {
                // A character with no strokes still takes its glyph's width, so spaces and unknown
                // letters leave a gap.
                if (!Strokes.TryGetValue(text[i], out var strokes)) continue;
                float gx = left + i * (glyphW + gap);
                // Strokes come in groups of four numbers; a trailing group with fewer than four is
                // ignored.
                for (int s = 0; s + 3 < strokes.Length; s += 4)
                {
                    var a = new Vector3(centre.x - (gx + strokes[s] * unit), centre.y + strokes[s + 1] * unit, centre.z);
                    var b = new Vector3(centre.x - (gx + strokes[s + 2] * unit), centre.y + strokes[s + 3] * unit, centre.z);
                    // The 0.07 capsule has a radius of 0.035, so the extra 0.035 on the half
                    // length carries each end cap one radius past the point and joins neighbouring
                    // strokes at the corners.
                    var seg = FortifyApi.Part(parent, PrimitiveType.Capsule, (a + b) * 0.5f, new Vector3(0.07f, Vector3.Distance(a, b) * 0.5f + 0.035f, 0.07f), tube);
                    // Turns the capsule's long axis, local up, onto the stroke's direction within
                    // the parent's space.
                    seg.transform.localRotation = Quaternion.FromToRotation(Vector3.up, (b - a).normalized);
                }
            }
        }

        /// <summary>
        /// Filled by Build and cleared by Clear; Animate skips any entry that has become null.
        /// </summary>
        public static readonly List<Renderer> Tiles = new List<Renderer>();
        public static readonly List<Vector2Int> TileXY = new List<Vector2Int>();
        public static readonly List<Light> Movers = new List<Light>();
        public static readonly List<Light> Strobes = new List<Light>();
        public static readonly List<Renderer> Strips = new List<Renderer>();
        /// <summary>
        /// Each entry is a root-local position with a root-local heading, for use with W and Yaw.
        /// </summary>
        public static readonly List<(Vector3 local, float yaw)> DanceSpots = new List<(Vector3 local, float yaw)>();
        public static readonly List<(Vector3 local, float yaw)> BouncerSpots = new List<(Vector3 local, float yaw)>();

        /// <summary>
        /// Six beat colours; every index into it is taken modulo its length.
        /// </summary>
        static readonly Color[] Palette =
        {
            new Color(1f, 0.1f, 0.55f), new Color(0.15f, 0.65f, 1f), new Color(0.6f, 0.15f, 1f),
            new Color(0.1f, 1f, 0.55f), new Color(1f, 0.75f, 0.1f), new Color(1f, 0.3f, 0.1f)
        };

        // Each glyph: line segments as x0, y0, x1, y1 on the 3x5 grid.
        static readonly Dictionary<char, float[]> Strokes = new Dictionary<char, float[]>
        {
            ['A'] = new[] { 0f, 0f, 0f, 4f, 0f, 4f, 1.5f, 5f, 1.5f, 5f, 3f, 4f, 3f, 4f, 3f, 0f, 0f, 2.5f, 3f, 2.5f },
            ['F'] = new[] { 0f, 0f, 0f, 5f, 0f, 5f, 3f, 5f, 0f, 2.6f, 2.2f, 2.6f },
            ['T'] = new[] { 0f, 5f, 3f, 5f, 1.5f, 5f, 1.5f, 0f },
            ['E'] = new[] { 3f, 0f, 0f, 0f, 0f, 0f, 0f, 5f, 0f, 5f, 3f, 5f, 0f, 2.5f, 2.2f, 2.5f },
            ['R'] = new[] { 0f, 0f, 0f, 5f, 0f, 5f, 2.4f, 5f, 2.4f, 5f, 3f, 4.3f, 3f, 4.3f, 3f, 3.2f, 3f, 3.2f, 2.4f, 2.5f, 2.4f, 2.5f, 0f, 2.5f, 1.2f, 2.5f, 3f, 0f },
            ['G'] = new[] { 3f, 4.4f, 2.4f, 5f, 2.4f, 5f, 0.6f, 5f, 0.6f, 5f, 0f, 4.4f, 0f, 4.4f, 0f, 0.6f, 0f, 0.6f, 0.6f, 0f, 0.6f, 0f, 2.4f, 0f, 2.4f, 0f, 3f, 0.6f, 3f, 0.6f, 3f, 2.2f, 3f, 2.2f, 1.7f, 2.2f },
            ['L'] = new[] { 0f, 5f, 0f, 0f, 0f, 0f, 3f, 0f },
            ['O'] = new[] { 0.6f, 0f, 2.4f, 0f, 2.4f, 0f, 3f, 0.6f, 3f, 0.6f, 3f, 4.4f, 3f, 4.4f, 2.4f, 5f, 2.4f, 5f, 0.6f, 5f, 0.6f, 5f, 0f, 4.4f, 0f, 4.4f, 0f, 0.6f, 0f, 0.6f, 0.6f, 0f },
            ['W'] = new[] { 0f, 5f, 0.6f, 0f, 0.6f, 0f, 1.5f, 3f, 1.5f, 3f, 2.4f, 0f, 2.4f, 0f, 3f, 5f },
            ['V'] = new[] { 0f, 5f, 1.5f, 0f, 1.5f, 0f, 3f, 5f },
            ['I'] = new[] { 1.5f, 0f, 1.5f, 5f, 0.6f, 5f, 2.4f, 5f, 0.6f, 0f, 2.4f, 0f },
            ['P'] = new[] { 0f, 0f, 0f, 5f, 0f, 5f, 2.4f, 5f, 2.4f, 5f, 3f, 4.3f, 3f, 4.3f, 3f, 3.2f, 3f, 3.2f, 2.4f, 2.5f, 2.4f, 2.5f, 0f, 2.5f },
        };
    }
}
