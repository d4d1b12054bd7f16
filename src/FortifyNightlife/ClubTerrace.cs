/*
 * Builds and removes a rooftop terrace as a child of the club object held by ClubBuild.Root, so
 * every position here is in the club's local space. Ensure is the entry point: it builds or clears
 * to match the wanted state, and does nothing when the terrace already matches. Build lays out a
 * stair flight whose length follows the ground height from the caller's callback, then a fixed
 * deck layout, and hides the club's ParapetEast child. Clear destroys the whole subtree and shows
 * that parapet again. Build also fills the Heaters list and the Foot position for other code to
 * read.
 */
using FybCommon;
using UnityEngine;

namespace FortifyNightlife;

/// <summary>
/// The rooftop terrace: a flight of grated stairs beside the club up to a landing at the roof's edge,
/// and a decked roof with lounges, a bar, planters, heaters and string lights. While it stands the
/// club's east parapet is hidden and railing takes its place.
/// </summary>
internal static class ClubTerrace
{
    /// <summary>
    /// Roof deck height in club-local metres; the treads, landing, deck and rails are all placed
    /// against it.
    /// </summary>
    private const float Roof = 6.2f;
    /// <summary>
    /// StairX0..StairX1 is the flight's 1.3 m width. The landing runs in z from LandingZ to TopZ,
    /// and the flight extends from TopZ toward +z.
    /// </summary>
    public const float StairX0 = 12.25f, StairX1 = 13.55f, TopZ = -5.2f, LandingZ = -6.7f;
    /// <summary>
    /// Root of the built terrace; destroying it removes every piece at once.
    /// </summary>
    private static Transform? _root;
    /// <summary>
    /// Foot of the stairs in club-local space, written by Build: at ground height g0, 0.7 m past
    /// the lowest tread.
    /// </summary>
    public static Vector3 Foot;
    /// <summary>
    /// Unity's overloaded null check also reports false once the root object has been destroyed.
    /// </summary>
    public static bool Built => _root != null;

    /// <summary>
    /// Repeated calls with the same want build or clear at most once. ground maps a world position
    /// to a world ground height.
    /// </summary>
    public static void Ensure(bool want, System.Func<Vector3, float> ground)
    {
        // With no club there is nothing to attach to; dropping the reference lets a later call
        // rebuild once a club exists again.
        if (ClubBuild.Root == null) { _root = null; return; }
        if (want && _root == null) Build(ground);
        else if (!want && _root != null) Clear();
    }

    /// <summary>
    /// Works whether or not a terrace exists; the parapet is restored only while the club still
    /// exists.
    /// </summary>
    public static void Clear()
    {
        if (_root != null) Object.Destroy(_root.gameObject);
        _root = null;
        // Heaters holds Light references into the destroyed subtree, so they are dropped along
        // with it.
        Heaters.Clear();
        // Build hid this parapet, so showing it again restores the plain roof edge.
        var parapet = ClubBuild.Root != null ? ClubBuild.Root.Find("ParapetEast") : null;
        if (parapet != null) parapet.gameObject.SetActive(true);
    }

    /// <summary>
    /// Any exception stops the build and is logged as a warning instead of propagating to the
    /// caller.
    /// </summary>
    private static void Build(System.Func<Vector3, float> ground)
    {
        try
        {
            // Ensure has just checked that the club root exists, so the null-forgiving access
            // holds when called from there.
            Transform club = ClubBuild.Root!;
            // Ground height at a club-local (x, z), returned relative to the club's origin so it
            // can be compared directly with Roof and other local heights.
            float LocalGround(float x, float z) => ground(club.TransformPoint(new Vector3(x, 0, z))) - club.position.y;
            var r = new GameObject("Afterglow_Terrace");
            r.transform.SetParent(club, false);
            _root = r.transform;
            Transform p = _root;
            var steel = FortifyApi.Mat("terrace_steel", new Color(0.06f, 0.06f, 0.07f), 0.7f, 0.5f);
            var grate = FortifyApi.Mat("terrace_grate", new Color(0.18f, 0.18f, 0.2f), 0.8f, 0.4f);
            var decking = FortifyApi.Mat("terrace_wood", new Color(0.36f, 0.23f, 0.14f), 0, 0.35f);
            var deckDark = FortifyApi.Mat("terrace_wood_dark", new Color(0.22f, 0.14f, 0.09f), 0, 0.3f);
            var velvet = FortifyApi.Mat("club_velvet", new Color(0.28f, 0.04f, 0.18f), 0, 0.2f);
            var gold = FortifyApi.Mat("club_gold", new Color(0.85f, 0.65f, 0.25f), 0.9f, 0.7f);
            var glass = FortifyApi.Mat("club_glass_table", new Color(0.2f, 0.25f, 0.3f), 0.3f, 0.95f);
            var planter = FortifyApi.Mat("terrace_planter", new Color(0.12f, 0.12f, 0.13f), 0.2f, 0.4f);
            var leafMat = FortifyApi.Mat("terrace_leaf", new Color(0.12f, 0.32f, 0.12f), 0, 0.2f);
            var heat = FortifyApi.Emissive("terrace_heat", new Color(1f, 0.45f, 0.1f), new Color(3.5f, 1.2f, 0.2f), 0.4f);

            // ---- stairs: grated treads from the ground up to the landing at the roof's edge.
            float g0 = LocalGround(12.9f, 8f);
            // Height to climb from the ground to the deck; for example, g0 = 0 gives a rise of
            // 6.2.
            float rise = Roof - g0;
            // Risers of at most 0.19m, treads of at most 0.29m.
            int steps = Mathf.Max(8, Mathf.CeilToInt(rise / 0.19f));
            // With a rise of 6.2, steps is ceil(6.2 / 0.19) = 33 (never fewer than 8), so each
            // riser is 6.2 / 33 ≈ 0.188 m.
            float riseH = rise / steps;
            // Tread depth stays 0.29 m unless there are more than 46 steps; then treads shrink so
            // the flight is 13.6 m long in plan. With 33 steps, 13.6 / 33 ≈ 0.41, so run stays
            // 0.29.
            float run = Mathf.Min(0.29f, 13.6f / steps);
            // bottomZ is the z of the flight's low end: −5.2 + 33 × 0.29 ≈ 4.37.
            float bottomZ = TopZ + steps * run;
            Foot = new Vector3(12.9f, g0, bottomZ + 0.7f);
            float halfW = (StairX1 - StairX0) * 0.5f;
            // x = 12.9 is the flight's centre line, the same x where g0 was sampled.
            float x = (StairX0 + StairX1) * 0.5f;
            // Tread i sits i risers above g0. i = 1 is the lowest, ending at bottomZ, and i = steps
            // is the top tread, whose near edge lies on TopZ against the landing.
            for (int i = 1; i <= steps; i++)
            {
                // The tread's centre is lowered by half its 0.05 thickness, so its top face is
                // exactly at h.
                float h = g0 + i * riseH, z = TopZ + (steps - i + 0.5f) * run;
                FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(x, h - 0.025f, z),
                    new Vector3(halfW * 2, 0.05f, run + 0.02f), grate);
            }
            // An invisible ramp along the flight, so the climb walks smoothly over the treads.
            float slopeLength = Mathf.Sqrt(rise * rise + steps * run * (steps * run));
            var slope = new Vector3(0, rise, -steps * run).normalized;
            // The flight climbs toward −z, so the diagonal is (0, rise, −length). The negated
            // cross product of that direction with +x is the slope's upward normal, so the
            // rotation aligns local z with the slope and local y with its normal.
            Quaternion rot = Quaternion.LookRotation(slope, Vector3.Cross(slope, Vector3.right) * -1);
            // The straight line from the foot to the landing touches each tread's top only at its
            // landing-side edge and runs up to a riser below it elsewhere. Lifting the centre by
            // 0.6 of a riser keeps the ramp's surface above most of every tread.
            var rampCentre = new Vector3(x, g0 + rise * 0.5f + riseH * 0.6f, TopZ + steps * run * 0.5f);
            var up = rot * Vector3.up;
            // Shifting back along the normal by half the 0.12 thickness puts the collider's top
            // face on that lifted line. The extra 0.2 in length reaches 0.1 m past each end.
            Box(p, "TerraceRamp", rampCentre - up * 0.06f, rot, new Vector3(halfW * 2, 0.12f, slopeLength + 0.2f));
            // Stringer beams under each edge sell the ramp as structure rather than a surface.
            foreach (float sx in new[] { StairX0 + 0.04f, StairX1 - 0.04f })
                FortifyApi.Part(p, PrimitiveType.Cube, rampCentre - up * 0.18f +
                        new Vector3((sx - x), 0, 0), new Vector3(0.06f, 0.3f, slopeLength), steel).transform.localRotation = rot;
            // Handrail line on the open east side, 0.95 m straight up from the ramp centre and
            // running parallel to the slope.
            var guard = rampCentre + new Vector3(StairX1 - 0.05f - x, 0.95f, 0);
            // A Unity cylinder is 2 units tall along its local y, so a y scale of slopeLength × 0.5
            // gives a rail of length slopeLength. The extra 90° about x turns that y axis onto the
            // slope direction.
            FortifyApi.Part(p, PrimitiveType.Cylinder, guard, new Vector3(0.05f, slopeLength * 0.5f, 0.05f), gold)
                .transform.localRotation = rot * Quaternion.Euler(90, 0, 0);
            // Invisible 1.5 m wall under and along the handrail, so the open side of the flight
            // can't be stepped off.
            Box(p, "StairGuard", guard + new Vector3(0.02f, -0.35f, 0), rot, new Vector3(0.08f, 1.5f, slopeLength));
            var stairLed = FortifyApi.Emissive("terrace_led",
                new Color(1f, 0.75f, 0.4f), new Color(3f, 2f, 0.9f), 0.5f);
            // Thin emissive strip tucked just under and inside the handrail, rotated to follow the
            // slope.
            FortifyApi.Part(p, PrimitiveType.Cube, guard + new Vector3(-0.04f, -0.06f, 0),
                new Vector3(0.03f, 0.025f, slopeLength), stairLed).transform.localRotation = rot;
            // Lamps at the foot of the flight, halfway up and over the landing.
            foreach (var lp in new[]
            {
                new Vector3(x, g0 + 2.4f, bottomZ - 0.4f), new Vector3(x, g0 + rise * 0.5f + 2.2f, TopZ + steps * run * 0.5f),
                new Vector3(x, 8.4f, -5.95f)
            })
            {
                // One lamp each near the flight's low end (bottomZ − 0.4), midway along it, and above
                // the landing, whose centre is at z −5.95.
                var lamp = new GameObject("StairLamp");
                lamp.transform.SetParent(p, false);
                lamp.transform.localPosition = lp;
                var light = lamp.AddComponent<Light>();
                light.type = LightType.Point;
                light.range =            6f;
                light.intensity =        1.6f;
                light.color =            new Color(1f, 0.78f, 0.5f);
                light.shadows =          LightShadows.None;
            }
            // Hand-rail posts, with supports down to the ground wherever the flight is high enough.
            for (int i = 0; i <= Mathf.FloorToInt(steps * run / 1.2f); i++)
            {
                // Posts stand every 1.2 m, from just inside the low end toward the landing. The
                // break drops any post that would fall past TopZ onto the landing.
                float z = bottomZ - 0.1f - i * 1.2f;
                if (z < TopZ) break;
                // Height of the slope line at z: 0 above g0 at bottomZ, rising linearly to rise at
                // TopZ. The post's 1 m cylinder stands from h to h + 1.
                float h = g0 + (bottomZ - z) / (steps * run) * rise;
                FortifyApi.Part(p, PrimitiveType.Cylinder, new Vector3(StairX1 - 0.05f, h + 0.5f, z),
                    new Vector3(0.035f, 0.5f, 0.035f), steel);
                // Ground is sampled at the support's own spot, since it can differ from g0 along
                // the flight.
                float gz = LocalGround(StairX1 - 0.1f, z), rail = h - 0.3f;
                if (rail - gz > 0.3f && i % 2 == 0)
                    FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(StairX1 - 0.1f, (rail + gz) * 0.5f, z),
                        new Vector3(0.1f, rail - gz, 0.1f), steel);
            }
            // Landing: the deck where stair and terrace meet.
            FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(x, Roof - 0.06f, (TopZ + LandingZ) * 0.5f),
                new Vector3(halfW * 2, 0.12f, TopZ - LandingZ), grate, collide: true, name: "TerraceLanding");
            // Landing guards off every open side, so the summit end isn't a drop either.
            FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(StairX1 - 0.03f, Roof + 0.5f, (TopZ + LandingZ) * 0.5f),
                new Vector3(0.05f, 1f, TopZ - LandingZ), steel);
            // These steel panels are 1 m tall; the invisible 1.4 m boxes below add the taller
            // colliders on the same two open sides.
            FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(x, Roof + 0.5f, LandingZ + 0.03f),
                new Vector3(halfW * 2, 1f, 0.05f), steel);
            Box(p, "LandingGuardOut", new Vector3(StairX1, Roof + 0.7f, (TopZ + LandingZ) * 0.5f),
                Quaternion.identity, new Vector3(0.1f, 1.4f, TopZ - LandingZ));
            Box(p, "LandingGuardBack", new Vector3(x, Roof + 0.7f, LandingZ), Quaternion.identity,
                new Vector3(halfW * 2, 1.4f, 0.1f));
            // A column under each end of the landing, from the local ground up to the landing's
            // underside at Roof − 0.12.
            foreach (float rz in new[] { TopZ - 0.1f, LandingZ + 0.1f })
            {
                float gz = LocalGround(StairX1 - 0.1f, rz);
                FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(StairX1 - 0.1f, (Roof - 0.12f + gz) * 0.5f, rz),
                    new Vector3(0.12f, Roof - 0.12f - gz, 0.12f), steel);
            }

            // The staircase removes the side wing's parapet, so that stretch needs railing.
            var oldParapet = club.Find("ParapetEast");
            // Hidden rather than destroyed, so Clear can show it again.
            if (oldParapet != null) oldParapet.gameObject.SetActive(false);

            // ---- deck: where the flat roof used to be --------------------------------
            var parapetMat = FortifyApi.Mat("club_trim", new Color(0.12f, 0.1f, 0.14f), 0.6f, 0.6f);
            // The deck spans the club's roof, ClubBuild.HalfX (12) either side in x and
            // ClubBuild.HalfZ (9) in z. The x = 12 edge is split at the landing: 9 − (−5.2) = 14.2
            // covers z −5.2..9, and −6.7 + 9 = 2.3 covers z −9..−6.7, leaving the landing's 1.5 m
            // opening.
            float frontLength = ClubBuild.HalfZ - TopZ, backLength = LandingZ + ClubBuild.HalfZ;
            // Centred on z (9 + −5.2) / 2 = 1.9, the middle of the 14.2 m piece.
            FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(ClubBuild.HalfX, Roof + 0.3f, (ClubBuild.HalfZ + TopZ) * 0.5f),
                new Vector3(0.2f, 0.6f, frontLength), parapetMat);
            FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(ClubBuild.HalfX, Roof + 0.3f, (LandingZ - ClubBuild.HalfZ) * 0.5f),
                new Vector3(0.2f, 0.6f, backLength), parapetMat);
            // Guard rails around the terrace's edge, open where the landing meets it.
            Rail(p, new Vector3(-ClubBuild.HalfX, 0, -ClubBuild.HalfZ), new Vector3(ClubBuild.HalfX, 0, -ClubBuild.HalfZ), steel);
            Rail(p, new Vector3(-ClubBuild.HalfX, 0, ClubBuild.HalfZ), new Vector3(ClubBuild.HalfX, 0, ClubBuild.HalfZ), steel);
            Rail(p, new Vector3(-ClubBuild.HalfX, 0, -ClubBuild.HalfZ), new Vector3(-ClubBuild.HalfX, 0, ClubBuild.HalfZ), steel);
            Rail(p, new Vector3(ClubBuild.HalfX, 0, TopZ), new Vector3(ClubBuild.HalfX, 0, ClubBuild.HalfZ), steel);
            Rail(p, new Vector3(ClubBuild.HalfX, 0, -ClubBuild.HalfZ), new Vector3(ClubBuild.HalfX, 0, LandingZ), steel);

            // Decking in planks.
            FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(0, Roof + 0.03f, 2.8f),
                new Vector3(ClubBuild.HalfX * 2 - 0.6f, 0.06f, 11.6f), decking, collide: true, name: "TerraceDeck");
            // Dark seams every 1.2 m from x −11.1 while below 11.5, 19 in all. Each is 4 mm thick
            // and centred at Roof + 0.062, so it sits on the deck's top face at Roof + 0.06.
            for (float bx = -ClubBuild.HalfX + 0.9f; bx < ClubBuild.HalfX - 0.5f; bx += 1.2f)
                FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(bx, Roof + 0.062f, 2.8f),
                    new Vector3(0.03f, 0.004f, 11.6f), deckDark);
            // A strip of decking by the head of the stairs.
            FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(ClubBuild.HalfX - 1.2f, Roof + 0.03f, -4.85f),
                new Vector3(2.0f, 0.06f, 3.7f), decking, collide: true);

            // Lounge sets across the deck.
            foreach (float lx in new[] { -7f, 0f, 7f })
                Lounge(p, new Vector3(lx, Roof + 0.06f, 3.6f), velvet, glass, gold, flip: lx < 0);

            // Bar along the east end, stocked with the club's glow bottles.
            FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(9.6f, Roof + 0.55f, -1.6f),
                new Vector3(1.8f, 1.0f, 0.6f), deckDark, collide: true);
            // Gold counter top, slightly wider and deeper than the 1 m body below, resting on the
            // body's top at Roof + 1.05.
            FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(9.6f, Roof + 1.07f, -1.6f),
                new Vector3(1.9f, 0.04f, 0.7f), gold);
            // Glowing bottles on the bar top.
            var bottleHues = new[] { new Color(0.2f, 0.8f, 0.3f), new Color(0.9f, 0.6f, 0.1f), new Color(0.3f, 0.5f, 1f), new Color(0.9f, 0.2f, 0.3f) };
            // Six bottles 0.24 m apart, from x 9.0 to 10.2. Hue and material name cycle through
            // the four entries, so bottles 4 and 5 repeat the first two.
            for (int i = 0; i < 6; i++)
                FortifyApi.Part(p, PrimitiveType.Cylinder, new Vector3(9f + i * 0.24f, Roof + 1.25f, -1.6f),
                    new Vector3(0.08f, 0.15f, 0.08f),
                    FortifyApi.Glow("club_bottle_" + i % 4, bottleHues[i % 4] * 0.8f));
            // Planters along the terrace's far edge.
            foreach (float px in new[] { -9f, -3f, 3f, 9f })
            {
                // Planters sit 0.6 m in from the far edge at z = 9.
                FortifyApi.Part(p, PrimitiveType.Cube, new Vector3(px, Roof + 0.35f, ClubBuild.HalfZ - 0.6f),
                    new Vector3(2.2f, 0.6f, 0.6f), planter, collide: true);
                // Five foliage spheres per planter, 0.42 m apart; those at even j (−2, 0, 2) sit
                // 0.08 m higher for an uneven top.
                for (int j = -2; j <= 2; j++)
                    FortifyApi.Part(p, PrimitiveType.Sphere, new Vector3(px + j * 0.42f, Roof + 0.8f + (j % 2 == 0 ? 0.08f : 0f), ClubBuild.HalfZ - 0.6f),
                        new Vector3(0.6f, 0.55f, 0.5f), leafMat);
            }

            // Heaters: pole, crown, and a light each.
            Heaters.Clear();
            // Four heaters stand on the deck's long sides at x ±10.4. Each adds its light to
            // Heaters, which was emptied just above, so a rebuild doesn't keep lights from an
            // earlier build.
            foreach (var h in new[] { new Vector2(-10.4f, -1.8f), new Vector2(10.4f, 1.2f), new Vector2(-10.4f, 7.4f), new Vector2(10.4f, 7.4f) })
            {
                Vector3 b = new Vector3(h.x, Roof + 0.06f, h.y);
                FortifyApi.Part(p, PrimitiveType.Cylinder, b + new Vector3(0, 0.05f, 0), new Vector3(0.5f, 0.05f, 0.5f), steel, collide: true);
                // The pole runs from the base up to 2.2 m, where the glowing crown (1.9–2.2 m) and
                // the wide cap above it finish the head.
                FortifyApi.Part(p, PrimitiveType.Cylinder, b + new Vector3(0, 1.1f, 0), new Vector3(0.08f, 1.1f, 0.08f), steel, collide: true);
                FortifyApi.Part(p, PrimitiveType.Cylinder, b + new Vector3(0, 2.05f, 0), new Vector3(0.32f, 0.15f, 0.32f), heat);
                FortifyApi.Part(p, PrimitiveType.Cylinder, b + new Vector3(0, 2.28f, 0), new Vector3(0.95f, 0.04f, 0.95f), steel);
                var glow = new GameObject("HeaterGlow");
                glow.transform.SetParent(p, false);
                glow.transform.localPosition = b + new Vector3(0, 1.7f, 0);
                var light = glow.AddComponent<Light>();
                light.type = LightType.Point;
                light.range =            7f;
                light.intensity =        2.6f;
                light.color =            new Color(1f, 0.55f, 0.25f);
                light.shadows =          LightShadows.None;
                Heaters.Add(light);
            }

            // String lights along the roof: masts at the corners, strands sagging between.
            var mastTop = new[]
            {
                new Vector3(-ClubBuild.HalfX + 0.4f, Roof, -2.6f), new Vector3(ClubBuild.HalfX - 0.4f, Roof, -2.6f),
                new Vector3(-ClubBuild.HalfX + 0.4f, Roof, ClubBuild.HalfZ - 0.3f), new Vector3(ClubBuild.HalfX - 0.4f, Roof, ClubBuild.HalfZ - 0.3f)
            };
            // Each mast is 3.2 m tall (a y scale of 1.6 on the 2-unit cylinder) and stands at a
            // deck corner: x ±11.6, z −2.6 and 8.7.
            foreach (var m in mastTop) FortifyApi.Part(p, PrimitiveType.Cylinder,
                m + new Vector3(0, 1.6f, 0), new Vector3(0.07f, 1.6f, 0.07f), steel);
            // A strand between every pair of masts, with bulbs along each.
            var wires = new System.Collections.Generic.List<Vector3>();
            var wireTris = new System.Collections.Generic.List<int>();
            var bulbs = new System.Collections.Generic.List<Vector3>();
            var bulbTris = new System.Collections.Generic.List<int>();
            void Strand(Vector3 a, Vector3 b)
            {
                // Both ends are pinned to Roof + 3.15, just under the mast tops at Roof + 3.2,
                // whatever heights were passed in.
                a.y = b.y = Roof + 3.15f;
                float len = Vector3.Distance(a, b);
                // About one segment per 0.55 m, with at least 8; a 23.2 m strand along x gets
                // round(42.2) = 42.
                int segs = Mathf.Max(8, Mathf.RoundToInt(len / 0.55f));
                var prev = a;
                for (int i = 1; i <= segs; i++)
                {
                    float t = (float)i / segs;
                    // Parabolic sag 2.8·t·(1−t): zero at both masts and 0.7 m at mid-span.
                    var pt = Vector3.Lerp(a, b, t); pt.y -= 2.8f * t * (1 - t);
                    MeshShapes.Tube(wires, wireTris, prev, pt, 0.008f, 4);
                    // One bulb hangs 6 cm below each segment's end point, so the start point a
                    // gets none and the end point b gets one.
                    MeshShapes.Bulb(bulbs, bulbTris, pt + Vector3.down * 0.06f, 0.045f);
                    prev = pt;
                }
            }
            // These calls cover all six pairs of the four masts: the two diagonals, the two edges
            // along x and the two edges along z.
            Strand(mastTop[0], mastTop[3]); Strand(mastTop[1], mastTop[2]);
            Strand(mastTop[0], mastTop[1]); Strand(mastTop[2], mastTop[3]);
            Strand(mastTop[0], mastTop[2]); Strand(mastTop[1], mastTop[3]);
            MeshShapes.Make(p, "TerraceWires", wires, wireTris, steel);
            MeshShapes.Make(p, "TerraceBulbs", bulbs, bulbTris, FortifyApi.Emissive("terrace_bulb",
                new Color(1f, 0.85f, 0.55f), new Color(3f, 2.2f, 1.1f), 0.5f));

            // Overhead fill and a VIP sign at the steps.
            var fill = new GameObject("TerraceGlow");
            fill.transform.SetParent(p, false);
            // One broad fill light 2.6 m above the deck, with an 18 m range to cover most of the
            // 24 × 18 m roof.
            fill.transform.localPosition = new Vector3(0, Roof + 2.6f, 3f);
            var fillLight = fill.AddComponent<Light>();
            fillLight.type = LightType.Point;
            fillLight.range =            18f;
            fillLight.intensity =        2.0f;
            fillLight.color =            new Color(1f, 0.8f, 0.55f);
            fillLight.shadows =          LightShadows.None;

            // The sign glows amber, lit by its own lamp.
            var vipSign = new GameObject("VipSign").transform;
            vipSign.SetParent(p, false);
            // The sign's frame is turned 90° about y, so the position passed to Neon below is in
            // that turned frame, not in the club's axes.
            vipSign.localPosition = new Vector3(12.16f, 0, 0); vipSign.localRotation = Quaternion.Euler(0, 90, 0);
            // For example, with g0 = 0, vipY = max(2.4, 3) = 3.
            float vipY = Mathf.Max(2.4f, g0 + 3f);          // at eye level on the flight — no ladder
            // With bottomZ ≈ 4.37, vipZ = min(7.6, 5.97) = 5.97. The sign's lamp below uses these
            // numbers directly in club space, at the stair's east edge.
            float vipZ = Mathf.Min(7.6f, bottomZ + 1.6f);      // up off the rail's end or it reads as the gate
            ClubBuild.Neon(vipSign, "VIP", new Vector3(vipZ, vipY, 0.02f), 1f, new Color(1f, 0.75f, 0.2f), new Color(5f, 3.2f, 0.7f));
            var vip = new GameObject("VipGlow");
            vip.transform.SetParent(p, false);
            vip.transform.localPosition = new Vector3(StairX1 - 0.15f, vipY + 0.5f, vipZ);
            var vipLight = vip.AddComponent<Light>();
            vipLight.type = LightType.Point;
            vipLight.range =            6;
            vipLight.intensity =        1.8f;
            vipLight.color =            new Color(1f, 0.7f, 0.25f);
            vipLight.shadows =          LightShadows.None;
            // A pair of gold bollards at x 12.3 and 13.8, 0.4 m past the flight's low end. Each
            // stands on its own ground height with a ball on top.
            foreach (float bollardX in new[] { 12.3f, 13.8f })
            {
                float gz = LocalGround(bollardX, bottomZ + 0.4f);
                FortifyApi.Part(p, PrimitiveType.Cylinder, new Vector3(bollardX, gz + 0.5f, bottomZ + 0.4f),
                    new Vector3(0.07f, 0.5f, 0.07f), gold);
                FortifyApi.Part(p, PrimitiveType.Sphere, new Vector3(bollardX, gz + 1.02f, bottomZ + 0.4f),
                    Vector3.one * 0.12f, gold);
            }

            // Summary for the log, e.g. "33 steps from 0.0 m, foot of the stairs at z 4.4".
            NightCore.Log.Msg($"Club: rooftop terrace up ({steps} steps from {g0:0.0} m, foot of the stairs at z {bottomZ:0.0}).");
        }
        catch (System.Exception ex) { NightCore.Log.Warning("Club: couldn't build the rooftop terrace (" + ex.Message + ")."); }
    }

    /// <summary>
    /// Adds a named empty object that carries only a BoxCollider, an invisible blocker. size is in
    /// the object's own rotated frame, so for the ramp it runs along the slope.
    /// </summary>
    private static void Box(Transform t, string name, Vector3 pos, Quaternion rot, Vector3 size)
    {
        var g = new GameObject(name);
        g.transform.SetParent(t, false);
        g.transform.localPosition = pos; g.transform.localRotation = rot;
        g.AddComponent<BoxCollider>().size = size;
    }

    /// <summary>Guard rail along a roof edge, with uprights every couple of metres.</summary>
    private static void Rail(Transform t, Vector3 a, Vector3 b, Material m)
    {
        // Both ends are forced to roof height, so callers supply only x and z.
        a.y = b.y = Roof;
        var d = b - a; float len = d.magnitude;
        if (len < 0.2f) return;
        var mid = (a + b) * 0.5f;
        // The rail pieces are unrotated boxes, so this picks the axis they stretch along; the
        // sizes only fit edges that run along x or along z.
        bool alongX = Mathf.Abs(d.x) > Mathf.Abs(d.z);
        // Top rail at 1.1 m above the roof, with a thinner mid rail at 0.85 m.
        FortifyApi.Part(t, PrimitiveType.Cube, mid + new Vector3(0, 1.1f, 0),
            alongX ? new Vector3(len, 0.05f, 0.06f) : new Vector3(0.06f, 0.05f, len), m);
        FortifyApi.Part(t, PrimitiveType.Cube, mid + new Vector3(0, 0.85f, 0),
            alongX ? new Vector3(len, 0.025f, 0.03f) : new Vector3(0.03f, 0.025f, len), m);
        // Roughly one upright every 2 m, with posts + 1 of them so both ends get one. A 24 m edge
        // gets 13; a 2.3 m edge rounds to 1 and gets only its two end uprights.
        int posts = Mathf.Max(1, Mathf.RoundToInt(len / 2f));
        for (int i = 0; i <= posts; i++)
            FortifyApi.Part(t, PrimitiveType.Cube, Vector3.Lerp(a, b, (float)i / posts) + new Vector3(0, 0.85f, 0),
                new Vector3(0.05f, 0.5f, 0.05f), m);
        // Invisible wall so the edge reads (and behaves) as enclosed.
        Box(t, "RoofGuard", mid + new Vector3(0, 0.75f, 0), Quaternion.identity,
            alongX ? new Vector3(len, 1.5f, 0.25f) : new Vector3(0.25f, 1.5f, len));
    }

    /// <summary>Couch + glass table + ice bucket with bottles. Faces into the terrace.</summary>
    private static void Lounge(Transform t, Vector3 c, Material velvet, Material glass, Material gold, bool flip)
    {
        // f mirrors the side couch across x, so when flip is set the L-shaped seating opens toward
        // the other side.
        float f = flip ? -1 : 1;
        // The long couch sits behind the table on −z, with its back at −1.5. The side couch and
        // its back sit at f × 1.95 and f × 2.35 in x.
        FortifyApi.Part(t, PrimitiveType.Cube, c + new Vector3(0, 0.22f, -1.1f), new Vector3(3.0f, 0.44f, 0.9f), velvet, collide: true);
        FortifyApi.Part(t, PrimitiveType.Cube, c + new Vector3(0, 0.6f, -1.5f), new Vector3(3.0f, 0.75f, 0.22f), velvet, collide: true);
        FortifyApi.Part(t, PrimitiveType.Cube, c + new Vector3(f * 1.95f, 0.22f, 0), new Vector3(0.9f, 0.44f, 2.2f), velvet, collide: true);
        FortifyApi.Part(t, PrimitiveType.Cube, c + new Vector3(f * 2.35f, 0.6f, 0), new Vector3(0.22f, 0.75f, 2.2f), velvet, collide: true);
        // Glass table in front of the long couch, carrying the glowing ice bucket and a gold
        // bottle.
        FortifyApi.Part(t, PrimitiveType.Cube, c + new Vector3(0, 0.22f, 0.2f), new Vector3(1.6f, 0.4f, 1.0f), glass, collide: true);
        FortifyApi.Part(t, PrimitiveType.Cylinder, c + new Vector3(0, 0.52f, 0.2f), new Vector3(0.24f, 0.11f, 0.24f), FortifyApi.Glow("club_ice_bucket", new Color(0.9f, 0.85f, 0.6f)));
        FortifyApi.Part(t, PrimitiveType.Cylinder, c + new Vector3(0.18f, 0.72f, 0.2f), new Vector3(0.07f, 0.16f, 0.07f), gold);
        // Each lounge gets its own small warm light 1.1 m above its centre.
        var glow = new GameObject("LoungeGlow");
        glow.transform.SetParent(t, false);
        glow.transform.localPosition = c + new Vector3(0, 1.1f, 0);
        var light = glow.AddComponent<Light>();
        light.type = LightType.Point;
        light.range =            4.5f;
        light.intensity =        1.4f;
        light.color =            new Color(1f, 0.7f, 0.5f);
        light.shadows =          LightShadows.None;
    }

    // The terrace's heat lamps.
    public static readonly System.Collections.Generic.List<Light> Heaters = new();
}
