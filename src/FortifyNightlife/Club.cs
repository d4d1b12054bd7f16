/*
 * Runs the nightclub add-on every frame. While the club is unowned, it keeps a sale sign on the
 * chosen lot and lets the host buy it. Once the club is owned, it builds on the lot's highest
 * ground and drives opening hours, crowd placement, music, the food truck, raids, the bar, the
 * safe and upgrades. Load and Reset bracket a session, Save writes State as JSON under one key,
 * and Update is the entry point each frame. Only the host changes the books, pushing a
 * pipe-separated snapshot every half second; guests read it into the same State and send DJ
 * requests back for the host to apply.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using FybCommon;
using HarmonyLib;
using Il2CppScheduleOne.PlayerScripts;
using S1API.Cartel;
using S1API.Money;
using UnityEngine;

namespace FortifyNightlife
{
    /// <summary>The claimed lot and the nightclub: building, crowds, DJing and the nightly take.</summary>
    static class Club
    {
        /// <summary>
        /// Key under which State is stored through FortifyApi; upgrade bank transactions also carry
        /// it as their note.
        /// </summary>
        const string SaveKey = "Nightlife";

        /// <summary>
        /// One candidate site: Key is what gets saved and shared, Centre and Yaw place the
        /// footprint, and Where is read out in the sale messages.
        /// </summary>
        internal sealed class ClubLot
        {
            public string Key, Name, Where;
            public Vector3 Centre;
            public float Yaw;
        }

        // The lots the club can stand on.
        internal static readonly ClubLot[] Lots =
        {
            new ClubLot { Key = "East", Name = "East side",
                Centre = new Vector3(112f, 0f, -51f), Yaw = -90f,
                Where = "south-east of the town square, on the east side of the main road" },
            new ClubLot { Key = "Downtown", Name = "Downtown (the original lot)",
                Centre = new Vector3(70f, 0f, -34f), Yaw = 90f,
                Where = "south of the town square, by the main road" },
            new ClubLot { Key = "South", Name = "South end",
                Centre = new Vector3(34f, 0f, -76f), Yaw = 180f,
                Where = "at the south end of town, by the south road" },
        };

        /// <summary>
        /// Stays on the first lot until ChooseLot or a guest snapshot replaces it.
        /// </summary>
        internal static ClubLot Current = Lots[0];

        /// <summary>
        /// Compares after trimming, ignoring case; null, blank or unknown keys give null so callers
        /// can fall back.
        /// </summary>
        internal static ClubLot LotByKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return null;
            foreach (var l in Lots)
                if (string.Equals(l.Key, key.Trim(), StringComparison.OrdinalIgnoreCase)) return l;
            return null;
        }

        /// <summary>
        /// Priority order: a valid config preference overrides the save, otherwise a saved lot
        /// stands, otherwise an owned save gets "Downtown" and an unowned one "East". For example,
        /// an owned save with an empty Lot and no preference resolves to Downtown, and Current
        /// falls back to the first lot if State.Lot matches none.
        /// </summary>
        static void ChooseLot()
        {
            var pref = LotByKey(NightCore.LotPref?.Value);
            if (pref != null) State.Lot = pref.Key;
            else if (string.IsNullOrEmpty(State.Lot)) State.Lot = State.Owned ? "Downtown" : "East";
            Current = LotByKey(State.Lot) ?? Lots[0];
            NightCore.Log.Msg(
                $"Club: Afterglow's lot is {Current.Name} ({Current.Centre.x:0}, {Current.Centre.z:0}).");
        }

        public static Vector3 LotCentre => Current.Centre;
        public static float LotYaw => Current.Yaw;

        /// <summary>
        /// The persisted books; on a guest they are overwritten from the host's snapshot, so they
        /// mirror the host rather than a local save.
        /// </summary>
        public static ClubSave State = new ClubSave();
        /// <summary>
        /// Top-of-screen text, cleared every Update and set again by a raid or by being inside
        /// while open.
        /// </summary>
        public static string Banner;
        /// <summary>
        /// Prompt text rebuilt each frame by whichever interaction is in range.
        /// </summary>
        static string _hint;
        /// <summary>
        /// Whether the club geometry, shelter and build area exist; Update builds when the club is
        /// owned and this is false.
        /// </summary>
        static bool _built;
        /// <summary>
        /// Set by Load on the host or by the first usable snapshot on a guest; the host's Update
        /// does nothing until then.
        /// </summary>
        static bool _ready;
        /// <summary>
        /// Zero means the sale-notice timer hasn't started; after that it holds the time the notice
        /// fires.
        /// </summary>
        static float _saleNoteAt;
        /// <summary>
        /// Throttle for retrying the sale sign, every 2 seconds.
        /// </summary>
        static float _nextSign;
        /// <summary>
        /// Last seen opening state, so the opening and closing steps each run once per edge.
        /// </summary>
        static bool _openNow;
        static bool _peopleOut;
        /// <summary>
        /// Seconds the local player spent inside during opening hours tonight; more than 90 earns
        /// the night's VIP bonus in Close.
        /// </summary>
        static float _visitSeconds;
        /// <summary>
        /// A raid is planned for tonight.
        /// </summary>
        static bool _trouble;
        /// <summary>
        /// The raid was beaten off or never spawned, so Close charges no loss for it.
        /// </summary>
        static bool _troubleHandled;
        /// <summary>
        /// Minute of day the raid starts; -1 once it has started or when none is planned.
        /// </summary>
        static int _troubleAt = -1;
        /// <summary>
        /// Fighters spawned for the current raid; empty when no raid is running.
        /// </summary>
        static readonly List<Fighter> Raiders = new List<Fighter>();
        /// <summary>
        /// Matches the six indexes, 0 to 5, that the upgrade switches handle.
        /// </summary>
        public const int UpgradeCount = 6;
        /// <summary>
        /// Cut is the share kept from laundered cash, so 10,000 laundered returns 9,000.
        /// </summary>
        public const float Price = 75000f, Cut = 0.10f;

        public static string Hint => _hint;
        public static bool Owned => State.Owned;
        /// <summary>
        /// Owned upgrades, 0 to 6; each adds 0.8 popularity per night in Close.
        /// </summary>
        public static int Upgrades => (State.Sound ? 1 : 0) + (State.Lights ? 1 : 0)
            + (State.Vip ? 1 : 0) + (State.Office ? 1 : 0) + (State.Security ? 1 : 0)
            + (State.Terrace ? 1 : 0);

        /// <summary>
        /// Nightly terrace income: 0 without the terrace, 350 with it, and 800 when VIP service is
        /// also owned.
        /// </summary>
        public static float TerraceTake => !State.Terrace ? 0f
            : (State.Vip ? 350f + 450f : 350f);

        /// <summary>
        /// Limit on State.Pending for one night, not on each deposit.
        /// </summary>
        public static float LaunderCap => State.Office ? 25000f : 10000f;

        /// <summary>Opens at 9 PM, closes at 4 AM.</summary>
        public static bool OpenHours
        {
            // Minutes since midnight: 1260 is 9 PM and 240 is 4 AM, so the window wraps past
            // midnight and needs an OR rather than an AND.
            get { int m = World.Minute(); return m >= 1260 || m < 240; }
        }

        /// <summary>
        /// Resets first so no earlier session's objects or flags survive, then reads the saved
        /// JSON; empty data keeps the fresh State and unreadable data logs a warning and starts
        /// fresh. Only the host picks a lot here, because guests take the lot from the host's
        /// snapshot.
        /// </summary>
        public static void Load()
        {
            Reset();
            try
            {
                string raw = FortifyApi.GetData(SaveKey);
                if (!string.IsNullOrEmpty(raw))
                    State = JsonSerializer.Deserialize<ClubSave>(raw) ?? new ClubSave();
            }
            catch (Exception e)
            {
                NightCore.Log.Warning("Couldn't read the club's books (" + e.Message + ").");
                State = new ClubSave();
            }
            if (!FortifyApi.IsGuest) ChooseLot();
            _ready = true;
        }

        /// <summary>
        /// Serializes the whole State; a failure is logged instead of thrown so it never stops the
        /// game.
        /// </summary>
        public static void Save()
        {
            try { FortifyApi.SetData(SaveKey, JsonSerializer.Serialize(State)); }
            catch (Exception e) { NightCore.Log.Warning("Couldn't save the club: " + e.Message); }
        }

        /// <summary>
        /// Removes everything the club placed in the world (menus, crowd, raid, geometry, shelter,
        /// build area, sign, food truck) before clearing the flags. _resident goes back to true so
        /// the resident DJ plays by default.
        /// </summary>
        public static void Reset()
        {
            Menus.CloseAll();
            People.HideAll();
            EndTrouble();
            ClubBuild.Clear();
            FortifyApi.RemoveShelter("nightlife_club");
            FortifyApi.RemoveBuildArea("nightlife_club");
            if (_forSale != null) UnityEngine.Object.Destroy(_forSale);
            _forSale = null;
            // A failure releasing the truck is swallowed so the rest of the reset still runs.
            try { FortifyApi.ReleaseFoodTruck(TruckKey); } catch { }
            _built = false;
            _ready = false;
            _saleNoteAt = 0f;
            _openNow = false;
            _peopleOut = false;
            _resident = true;
            State = new ClubSave();
        }

        // === Ground: the whole club must sit on one flat slab ===
        // The ground is looked at across the whole footprint, not at one point.

        static float TerrainY(Vector3 at)
        {
            // Takes the highest surface among active terrains whose x/z bounds contain the point,
            // adding each terrain's own position height; NaN means no terrain covers it, and an
            // exception also leaves NaN.
            float best = float.NaN;
            try
            {
                var terrains = Terrain.activeTerrains;
                for (int i = 0; terrains != null && i < terrains.Length; i++)
                {
                    var t = terrains[i];
                    if (t == null || t.terrainData == null) continue;
                    Vector3 p = t.transform.position, s = t.terrainData.size;
                    if (at.x < p.x || at.x > p.x + s.x || at.z < p.z || at.z > p.z + s.z) continue;
                    float y = t.SampleHeight(at) + p.y;
                    if (float.IsNaN(best) || y > best) best = y;
                }
            }
            catch { }
            return best;
        }

        /// <summary>The ground under a world point: the highest real surface, ignoring things on the lot.</summary>
        internal static float Ground(Vector3 at)
        {
            // Casts a ray down from 60 m above through 120 m across all layers, ignoring triggers.
            // A hit is skipped if it lies over 1.5 m above terrain, belongs to the club, sits on a
            // rigidbody, or has a root whose name starts with either skipped prefix. The highest
            // remaining hit wins: terrain at 10 m with a road mesh at 10.3 m gives 10.3, while a
            // roof at 14 m is skipped. With no hits it uses the terrain, and with no terrain the
            // point's own y.
            float terrain = TerrainY(at);
            float mesh = float.NaN;
            try
            {
                var hits = Physics.RaycastAll(at + Vector3.up * 60f, Vector3.down, 120f, ~0,
                    QueryTriggerInteraction.Ignore);
                for (int i = 0; hits != null && i < hits.Length; i++)
                {
                    var h = hits[i];
                    if (!float.IsNaN(terrain) && h.point.y > terrain + 1.5f) continue; // an overhang, not the ground
                    if (ClubBuild.Root != null && h.collider != null
                        && h.collider.transform.IsChildOf(ClubBuild.Root)) continue;   // the club's own floor
                    try
                    {
                        if (h.collider == null || h.collider.attachedRigidbody != null) continue;
                        string top = h.collider.transform.root.name;
                        if (top.StartsWith("HTF_") || top.StartsWith("Afterglow")) continue;
                    }
                    catch { }
                    if (float.IsNaN(mesh) || h.point.y > mesh) mesh = h.point.y;
                }
            }
            catch { }
            if (!float.IsNaN(mesh)) return mesh;
            return float.IsNaN(terrain) ? at.y : terrain;
        }

        /// <summary>
        /// Tests the point in the club's local frame, so the box turns with the lot's yaw: 15 m
        /// either side, 12 m behind to 19 m in front, and 5 m below to 10 m above the floor. The
        /// front reach takes in the front clearing and the truck spots.
        /// </summary>
        public static bool OnLot(Vector3 p)
        {
            // Always false while unowned or before the club exists.
            if (!State.Owned || ClubBuild.Root == null) return false;
            Vector3 l = ClubBuild.Root.InverseTransformPoint(p);
            return Mathf.Abs(l.x) < 15f && l.z > -12f && l.z < 19f && l.y > -5f && l.y < 10f;
        }

        /// <summary>Where the club goes: the highest ground under its footprint (the flat floor is the highest point of the lot), and the lowest so the skirt can hide the downhill edge.</summary>
        static (float high, float low) Site()
        {
            // Samples a grid every 1.5 m from the footprint's corner (16 by 12 points), using
            // terrain height where terrain covers the point and full Ground elsewhere. It returns
            // the highest height plus 0.7 m as the floor and the raw lowest height; ground from
            // 4.0 to 5.2 m gives floor 5.9 and low 4.0.
            float high = float.MinValue, low = float.MaxValue;
            var rotation = Quaternion.Euler(0f, LotYaw, 0f);
            for (float lx = -11.5f; lx <= 11.51f; lx += 1.5f)
                for (float lz = -8.5f; lz <= 8.51f; lz += 1.5f)
                {
                    Vector3 wp = LotCentre + rotation * new Vector3(lx, 0f, lz);
                    float terrain = TerrainY(wp);
                    float y = float.IsNaN(terrain) ? Ground(wp) : terrain;
                    high = Mathf.Max(high, y);
                    low = Mathf.Min(low, y);
                }
            if (high == float.MinValue) { high = low = 0f; }
            return (high + 0.7f, low);
        }

        static void BuildClub()
        {
            // The floor sits at the site's raised high point, and drop is negative: how far the
            // skirt must reach down. For example, low 4.0 with floor 5.9 gives -1.9. Ground is
            // handed to the builder so it can sample the surface itself.
            var (floor, low) = Site();             // the club sits on its HIGHEST ground...
            float drop = low - floor;              // ...and the skirt drops to the LOWEST
            ClubBuild.Build(new Vector3(LotCentre.x, floor, LotCentre.z), LotYaw, drop,
                            p => Ground(p));
            // Clears trees in a 17 m circle on the lot and a 7 m circle 15 m in front along its
            // yaw.
            FortifyApi.AddTreeClearing("nightlife_club", LotCentre, 17f);
            FortifyApi.AddTreeClearing("nightlife_front", LotCentre
                + Quaternion.Euler(0f, LotYaw, 0f) * new Vector3(0f, 0f, 15f), 7f);
            FortifyApi.AddShelter("nightlife_club", p => Inside(p));
            // The build area checks ownership at the time of each query, so it stops accepting
            // points once the club is no longer owned.
            FortifyApi.AddBuildArea("nightlife_club", p => State.Owned && OnLot(p), ClubBuild.Root);
            if (FortifyApi.Linked)
                NightCore.Log.Msg("Club: you can place Fortify Your Base items inside your club and on the porch.");
            if (_forSale != null)
            {
                UnityEngine.Object.Destroy(_forSale);
                _forSale = null;
            }
            _built = true;
            // The log subtracts the 0.7 m again to print the real ground range under the
            // footprint.
            NightCore.Log.Msg($"Club: Afterglow is up at ({LotCentre.x:0}, {LotCentre.z:0}), floor {floor:0.0} m, ground {low:0.0}-{floor - 0.7f:0.0} m.");
        }

        // === The For Sale sign ===
        static GameObject _forSale;

        /// <summary>
        /// Builds the sign once, 11 m in front of the lot centre along its yaw and at ground height
        /// there: two posts, a board and a glowing band on each face.
        /// </summary>
        static void BuildForSale()
        {
            if (_forSale != null) return;
            Site();
            _forSale = new GameObject("Afterglow_ForSale");
            Vector3 gp = LotCentre + Quaternion.Euler(0f, LotYaw, 0f) * new Vector3(0f, 0f, 11f);
            gp.y = Ground(gp);
            _forSale.transform.SetPositionAndRotation(gp,
                Quaternion.Euler(0f, LotYaw, 0f));
            Material trim = FortifyApi.Mat("club_trim", new Color(0.12f, 0.10f, 0.14f), 0.6f, 0.6f);
            foreach (int side in new[] { -1, 1 })
                FortifyApi.Part(_forSale.transform, PrimitiveType.Cylinder,
                    new Vector3(side * 1.4f, 1.1f, 0f), new Vector3(0.10f, 1.1f, 0.10f), trim);
            FortifyApi.Part(_forSale.transform, PrimitiveType.Cube, new Vector3(0f, 2.4f, 0f),
                new Vector3(3.6f, 1.2f, 0.12f), FortifyApi.Mat("club_sign", new Color(0.92f, 0.90f, 0.86f), 0f, 0.4f));
            FortifyApi.Part(_forSale.transform, PrimitiveType.Cube, new Vector3(0f, 2.4f, 0.07f),
                new Vector3(3.3f, 0.35f, 0.02f), FortifyApi.Glow("club_sale_band", new Color(1f, 0.2f, 0.65f)));
            FortifyApi.Part(_forSale.transform, PrimitiveType.Cube, new Vector3(0f, 2.4f, -0.07f),
                new Vector3(3.3f, 0.35f, 0.02f), FortifyApi.Glow("club_sale_band", new Color(1f, 0.2f, 0.65f)));
        }

        /// <summary>
        /// Guests first copy the host's snapshot, while the host waits for Load and for save data.
        /// Prompt and banner are cleared every frame so only this frame's checks set them. The host
        /// shares its state before the rest so guests see changes quickly.
        /// </summary>
        public static void Update()
        {
            bool guest = FortifyApi.IsGuest;
            if (guest)
            {
                GuestSync();
            }
            else if (!_ready || !FortifyApi.DataReady) return;
            _hint = null;
            Banner = null;
            Player me = Player.Local;
            if (me == null) return;
            if (!guest) HostShare();

            // While unowned, a standing club is taken down (a guest reaches this when the snapshot
            // drops ownership), the sign is retried every 2 s, and standing within 4.5 m of it
            // shows the price prompt.
            if (!State.Owned)
            {
                if (_built)
                {
                    ClubBuild.Clear();
                    FortifyApi.RemoveShelter("nightlife_club");
                    FortifyApi.RemoveBuildArea("nightlife_club");
                    _built = false;
                }
                if (_forSale == null && Time.unscaledTime >= _nextSign)
                {
                    _nextSign = Time.unscaledTime + 2f;
                    BuildForSale();
                }
                // The pitch: the agent's listings never get it, so hand it over.
                if (!guest && !State.ToldForSale && _forSale != null)
                {
                    // The first frame with the sign up starts a 25 s delay; the notice then fires
                    // once, and ToldForSale, being saved, keeps it from repeating.
                    if (_saleNoteAt <= 0f) _saleNoteAt = Time.unscaledTime + 25f;
                    else if (Time.unscaledTime >= _saleNoteAt)
                    {
                        State.ToldForSale = true;
                        FortifyApi.Notify("Afterglow is for sale",
                            $"A nightclub, ${Price:N0}. It's not on the estate agent's list: buy it at the " +
                            $"For Sale sign {Current.Where}, or in the Afterglow app.");
                    }
                }
                if (_forSale != null && Vector3.Distance(me.transform.position, _forSale.transform.position) < 4.5f)
                {
                    // Bank and cash count together towards the price; Buy draws on the bank first.
                    float can = World.Bank + World.Cash;
                    if (guest) _hint = $"Afterglow nightclub: ${Price:N0}. The host can buy it for your crew.";
                    else
                        _hint = can >= Price
                            ? $"[{FortifyApi.UseKey}] Buy this lot and open Afterglow nightclub (${Price:N0})"
                            : $"Afterglow nightclub: ${Price:N0} to buy (you have ${can:N0})";
                    if (!guest && can >= Price && FortifyApi.KeyDown(FortifyApi.UseKey))
                        Buy();
                }
                // Nothing else runs for an unowned club.
                return;
            }

            if (!_built)
            {
                // Building takes this frame; the club starts running on the next one.
                BuildClub();
                return;
            }
            // The host applies DJ commands queued by guests.
            if (!guest) TakeRequests();

            float distance = Vector3.Distance(me.transform.position, ClubBuild.Root.position);
            bool near = distance < 90f;
            bool inside = Inside(me.transform.position);
            bool open = OpenHours;

            // Night starts: the resident DJ is back and the night's trouble is planned.
            if (open && !_openNow)
            {
                // Opening edge: the visit timer restarts, and on the host the resident DJ returns
                // and tonight's raid is rolled.
                _openNow = true;
                _visitSeconds = 0f;
                if (!guest) { _resident = true; PlanTrouble(); }
            }

            // Night ends: close up.
            if (!open && _openNow)
            {
                // Closing edge: guests only stop music and crowd, while the host's Close also
                // settles the night's money.
                _openNow = false;
                if (guest) { ClubMusic.Stop(); People.HideAll(); _peopleOut = false; }
                else Close();
            }

            // The crowd shows only while open and within 90 m. The next check re-places a crowd
            // that is already out when the DJ swap changed since placement, which adds or removes
            // the resident DJ.
            bool crowd = open && near;
            // Place the crew again when the resident DJ comes or goes.
            if (open && near && _peopleOut && _placedResident != _resident) PlacePeople();
            if (crowd && !_peopleOut)
            {
                PlacePeople();
                _peopleOut = true;
            }
            if (!crowd && _peopleOut)
            {
                People.HideAll();
                _peopleOut = false;
            }

            if (guest)
            {
                GuestMusic(open, near);
            }
            else
            {
                // The host starts a random track from the first four when the resident has the
                // decks and the player is near. After hours it stops only when the DJ menu is
                // closed, so a player at the decks keeps playing.
                if (open && _resident && !ClubMusic.Playing && near)
                    ClubMusic.Play(UnityEngine.Random.Range(0, 4));
                if (!open && _resident && ClubMusic.Playing && !Menus.Dj) ClubMusic.Stop();
            }
            if (open && inside) _visitSeconds += Time.deltaTime;

            // Lights animate while music plays or the club is open; fog needs music plus a player
            // inside or within 35 m.
            ClubBuild.Animate(State.LightMode, ClubMusic.Playing || open);
            ClubFog.Update(open && ClubMusic.Playing, inside || distance < 35f);
            ClubTerrace.Ensure(State.Terrace, p => Ground(p));
            TruckUpdate();
            // The host runs the raid itself; guests only show the host's count of standing raiders
            // when within 140 m.
            if (!guest) UpdateTrouble(me);
            else if (_sharedTrouble > 0 && Vector3.Distance(me.transform.position, ClubBuild.Root.position) < 140f)
                Banner = $"THE BENZIES ARE HITTING AFTERGLOW   {_sharedTrouble} left";
            Interact(me);
            // The inside banner gives way to a raid banner.
            if (inside && open && string.IsNullOrEmpty(Banner)) Banner = "AFTERGLOW   " + ClubMusic.Now;

            // The curfew stops people on the open road, not at your own door.
            int m = World.Minute();
            // From 9 PM to 5 AM on the lot, a notice shows once per night. Minutes before 5 AM
            // belong to the previous day's night, so 2 AM on day 8 counts as night 7, the same as
            // 11 PM on day 7.
            if (m >= 1260 || m < 300)
            {
                bool onLot = OnLot(me.transform.position);
                if (onLot)
                {
                    int night = World.Day() - (m < 300 ? 1 : 0);
                    if (_curfewNote != night)
                    {
                        _curfewNote = night;
                        FortifyApi.Notify("Afterglow",
                            "Your club, your rules: the curfew doesn't apply on the lot. Mind the streets on the way home.");
                    }
                }
            }
        }

        /// <summary>
        /// Key this club uses to claim, check and release the shared food truck.
        /// </summary>
        const string TruckKey = "nightlife";
        static float _nextTruck;

        /// <summary>The 1 AM crowd: a food truck pulls up outside until the kitchen shuts at 4.</summary>
        static readonly (Vector3 local, float yaw)[] TruckSpots =
        {
            (new Vector3(-8.6f, 0f, 15.2f), 0f),
            (new Vector3(8.6f, 0f, 15.2f), 180f),
            (new Vector3(-8.6f, 0f, 18.6f), 0f),
            (new Vector3(8.6f, 0f, 18.6f), 180f),
        };

        /// <summary>
        /// Checks every 5 s. The truck is wanted from minute 60 (1 AM) to 240 (4 AM) while the club
        /// stands, and TruckSpots are tried in order, flanking the front with two per side facing
        /// each other. If no spot accepts it, the next try waits 60 s. Outside the window, a parked
        /// truck is released.
        /// </summary>
        static void TruckUpdate()
        {
            if (Time.unscaledTime < _nextTruck) return;
            _nextTruck = Time.unscaledTime + 5f;
            int m = World.Minute();
            bool want = State.Owned && _built && ClubBuild.Root != null && m >= 60 && m < 240;
            bool parked = FortifyApi.FoodTruckParkedBy(TruckKey);
            if (want && !parked)
            {
                foreach (var spot in TruckSpots)
                    if (FortifyApi.ParkFoodTruck(TruckKey,
                            ClubBuild.W(spot.local), ClubBuild.Yaw(spot.yaw)))
                    {
                        NightCore.Log.Msg("Club: Hold The Fries pulled up outside Afterglow for the 1 AM crowd.");
                        return;
                    }
                _nextTruck = Time.unscaledTime + 60f; // the spot is taken: try again in a minute
            }
            else if (!want && parked) FortifyApi.ReleaseFoodTruck(TruckKey);
        }

        /// <summary>
        /// Idle parking runs every frame; per-person late updates run only once the club is built.
        /// </summary>
        public static void LateUpdate()
        {
            People.ParkIdle();
            if (_built) People.LateUpdate();
        }

        /// <summary>
        /// Interior box in the club's local frame: 12 m either side, 9 m front and back, 1 m below
        /// to 6 m above the floor. It lies inside the OnLot box.
        /// </summary>
        public static bool Inside(Vector3 p)
        {
            if (ClubBuild.Root == null) return false;
            Vector3 l = ClubBuild.Root.InverseTransformPoint(p);
            return Mathf.Abs(l.x) < 12f && Mathf.Abs(l.z) < 9f && l.y > -1f && l.y < 6f;
        }

        // === Buying it ===
        static void Buy()
        {
            // Takes the bank first, then cash for the rest: with 60,000 in the bank, 60,000 leaves
            // it and 15,000 comes from cash. Both callers have already checked that bank plus cash
            // covers the price. Any payment exception returns before ownership is set, which is
            // how BuyFromPhone detects a failure.
            float bank = World.Bank;
            try
            {
                if (bank >= Price)
                    Money.CreateOnlineTransaction("Afterglow nightclub", -Price, 1f, "Bought the lot and the club");
                else
                {
                    if (bank > 0f) Money.CreateOnlineTransaction("Afterglow nightclub", -bank, 1f, "Bought the lot and the club");
                    Money.ChangeCashBalance(-(Price - bank), true, true);
                }
            }
            catch (Exception e)
            {
                NightCore.Log.Warning("Club: payment failed (" + e.Message + ").");
                return;
            }
            // Builds at once instead of waiting for the next Update.
            State.Owned = true;
            if (_forSale != null)
            {
                UnityEngine.Object.Destroy(_forSale);
            }
            _forSale = null;
            BuildClub();
            FortifyApi.Notify("Afterglow is yours",
                "Doors open at 9 PM. Take over the decks, launder cash in the office safe, " +
                "upgrade it from the Afterglow app.");
            FortifyApi.LogEvent("Nightclub", "Afterglow", 0, "bought");
        }

        /// <summary>Bought from the Afterglow phone app.</summary>
        internal static string BuyFromPhone()
        {
            // Returns a message for the app in every case, checking guest, ownership, loading and
            // funds in that order.
            if (FortifyApi.IsGuest) return "Only the host can buy the club for your crew.";
            if (State.Owned) return "Afterglow is already yours.";
            if (!_ready || !FortifyApi.DataReady) return "Still loading. Try again in a moment.";
            float can = World.Bank + World.Cash;
            if (can < Price) return $"You need ${Price:N0} (you have ${can:N0}).";
            Buy();
            // Buy leaves ownership unset only when the payment threw.
            if (!State.Owned) return "The payment didn't go through. Check MelonLoader/Latest.log.";
            return "Bought! Afterglow is going up " + Current.Where + ".";
        }

        /// <summary>Knock the club down so that Update() puts it up again on the current lot.</summary>
        internal static void Rebuild()
        {
            // Same teardown as Reset, but it keeps State, the ready flag and the food truck.
            // Clearing _built makes Update build again on the current lot next tick if owned, or
            // put the sign back if not. Any failure of the final area reservation is ignored.
            Menus.CloseAll();
            People.HideAll();
            _peopleOut = false;
            EndTrouble();
            ClubBuild.Clear();
            FortifyApi.RemoveShelter("nightlife_club");
            FortifyApi.RemoveBuildArea("nightlife_club");
            if (_forSale != null) UnityEngine.Object.Destroy(_forSale);
            _forSale = null;
            _built = false; // Update() rebuilds on the next tick, if the lot is yours
            try { FortifyApi.ReserveArea("nightlife_club", LotCentre, 78f, 24f); } catch { }
        }

        /// <summary>Dev: shift the club to the next site (East side -> Downtown -> South end).</summary>
        public static void DevNextLot()
        {
            // Wraps around, so from South end (index 2) it goes back to East side (index 0); the
            // key goes into State so the move persists on Save.
            int i = Array.IndexOf(Lots, Current);
            Current = Lots[(i + 1) % Lots.Length];
            State.Lot = Current.Key;
            Rebuild();
            NightCore.Log.Msg($"Dev: Afterglow moved to {Current.Name} ({Current.Centre.x:0}, {Current.Centre.z:0}).");
        }

        /// <summary>Dev: own the club on the current lot without the sign and the bill.</summary>
        public static void DevOwn()
        {
            // Does nothing if the club is already owned.
            if (!State.Owned)
            {
                State.Owned = true;
                if (_forSale != null) UnityEngine.Object.Destroy(_forSale);
                _forSale = null;
                BuildClub();
                NightCore.Log.Msg("Dev: Afterglow given for free.");
            }
        }

        // === Crowds, DJing, bar, safe ===

        /// <summary>Puts the crew out: 3 to 8 dancers by popularity and upgrades, two bouncers, the bartender and the resident DJ.</summary>
        static void PlacePeople()
        {
            // Dancer count is 3 plus popularity/20 rounded, plus 1 each for sound and lights, kept
            // in 3 to 8 and limited by the dance spots. For example, popularity 40 with sound
            // gives 3+2+1 = 6. The DJ state used is recorded so Update can tell when to re-place.
            var workers = new List<(Role role, int slot, Vector3 at, float yaw)>();
            int dancers = Mathf.Clamp(3 + Mathf.RoundToInt(State.Popularity / 20f)
                + (State.Sound ? 1 : 0) + (State.Lights ? 1 : 0), 3, 8);
            for (int i = 0; i < dancers && i < ClubBuild.DanceSpots.Count; i++)
                workers.Add((Role.Dancer, i, ClubBuild.W(ClubBuild.DanceSpots[i].local), ClubBuild.Yaw(ClubBuild.DanceSpots[i].yaw)));
            // Two bouncers
            for (int i = 0; i < 2; i++)
                workers.Add((Role.Bouncer, i, ClubBuild.W(ClubBuild.BouncerSpots[i].local), ClubBuild.Yaw(ClubBuild.BouncerSpots[i].yaw)));
            // The bartender
            workers.Add((Role.Bartender, 0, ClubBuild.W(ClubBuild.BartenderSpot), ClubBuild.Yaw(90f)));
            if (_resident) workers.Add((Role.Dj, 0, ClubBuild.W(ClubBuild.DjNpcSpot), ClubBuild.Yaw(0f)));
            _placedResident = _resident;
            People.PlaceAll(workers);
        }

        /// <summary>
        /// Repeated calls do nothing; the crowd is re-placed only if it is out, so the resident DJ
        /// leaves the booth.
        /// </summary>
        public static void TakeOverDecks()
        {
            if (!_resident) return;
            _resident = false;
            if (_peopleOut) PlacePeople();
        }

        /// <summary>
        /// Mirror of TakeOverDecks: the resident DJ returns to the booth, re-placed only if the
        /// crowd is out.
        /// </summary>
        public static void GiveBackDecks()
        {
            if (_resident) return;
            _resident = true;
            if (_peopleOut) PlacePeople();
        }

        /// <summary>
        /// Stops music and crowd every time but pays at most once per day, guarded by LastNightDay;
        /// closing at 4 AM files the night under the day it ends on. Guests are (25 + 1.4 ×
        /// popularity) × 1.25 with sound × 1.15 with lights × a random 0.85 to 1.15. For example,
        /// popularity 50 with sound only at factor 1.0 gives 118.75, so 119 guests and 3,094 base
        /// take.
        /// </summary>
        static void Close()
        {
            ClubMusic.Stop();
            People.HideAll();
            _peopleOut = false;
            int night = World.Day();
            if (State.LastNightDay == night) return;
            State.LastNightDay = night;
            State.Nights++;
            bool vip = _visitSeconds > 90f;
            int guests = Mathf.RoundToInt((25f + State.Popularity * 1.4f)
                * (State.Sound ? 1.25f : 1f) * (State.Lights ? 1.15f : 1f) * UnityEngine.Random.Range(0.85f, 1.15f));
            // Each guest pays 26, plus 4 more each if the local player stayed over 90 s, plus VIP
            // and terrace income.
            float take = guests * 26f + (State.Vip ? 450f : 0f) + TerraceTake + (vip ? guests * 4f : 0f);

            string trouble = "";
            // An unhandled raid costs 40% of the take unless security was bought; a defended raid,
            // or one that never spawned, costs nothing.
            if (_trouble && !_troubleHandled)
            {
                if (State.Security) trouble = " Your security saw off the Benzies.";
                else { take *= 0.6f; trouble = " The Benzies shot the place up and scared off the crowd (security would have stopped them)."; }
            }
            // What was laundered tonight comes back clean, minus the cut.
            float washed = State.Pending * (1f - Cut);
            State.Laundered += State.Pending;
            State.Pending = 0f;
            // Popularity gains 3, plus 4 for a long visit and 0.8 per upgrade, minus 2 when above
            // 60, kept in 5 to 100. For example, 65 with 3 upgrades and no visit gives 65+3+2.4−2
            // = 68.4.
            State.Popularity = Mathf.Clamp(State.Popularity + 3f + (vip ? 4f : 0f)
                + Upgrades * 0.8f - (State.Popularity > 60f ? 2f : 0f), 5f, 100f);
            State.LastTake = take;
            State.LastGuests = guests;
            State.Earned += take;
            World.Pay("Afterglow: last night's take", take, $"{guests} guests");
            if (washed > 0f) World.Pay("Afterglow: laundered", washed, $"{Cut * 100:0}% cut taken");
            FortifyApi.Notify("Afterglow closed",
                $"{guests} guests, ${take:N0} taken{(washed > 0f ? $", ${washed:N0} came back clean" : "")}.{trouble}");
            // Raid flags are cleared for the next night.
            _trouble = false;
            _troubleHandled = false;
            _troubleAt = -1;
        }

        /// <summary>Launder cash at the office safe: it comes back when the club closes, less the cut.</summary>
        public static bool Launder(float amount)
        {
            // Clamps the amount to the remaining room and the cash on hand: cap 10,000 with 7,000
            // pending and 5,000 cash takes 3,000. Below 1 nothing happens and false is returned; a
            // failed cash change also returns false without touching Pending.
            float room = LaunderCap - State.Pending;
            amount = Mathf.Min(amount, Mathf.Min(room, World.Cash));
            if (amount < 1f) return false;
            try { Money.ChangeCashBalance(-amount, true, true); }
            catch { return false; }
            State.Pending += amount;
            return true;
        }

        // === Upgrades ===
        public static bool BuyUpgrade(int i)
        {
            // Upgrades are paid from the bank only; one already owned or unaffordable returns
            // false. Index order 0 to 5 is shared with UpgradeName, UpgradeCost, UpgradeInfo and
            // Has, so these switches must change together. The crowd is re-placed because sound
            // and lights change the dancer count.
            float c = UpgradeCost(i);
            if (Has(i) || World.Bank < c) return false;
            try { Money.CreateOnlineTransaction("Afterglow upgrade: " + UpgradeName(i), -c, 1f, SaveKey); }
            catch { return false; }
            switch (i)
            {
                case 0: State.Sound = true; break;
                case 1: State.Lights = true; break;
                case 2: State.Vip = true; break;
                case 3: State.Office = true; break;
                case 4: State.Security = true; break;
                case 5: State.Terrace = true; break;
            }
            FortifyApi.Notify("Afterglow upgraded", UpgradeName(i) + " installed.");
            if (_peopleOut) PlacePeople();
            return true;
        }

        /// <summary>
        /// Indexes outside 0 to 5 give an empty name, cost 0 and Has false.
        /// </summary>
        public static string UpgradeName(int i) => i switch
        {
            0 => "Sound system", 1 => "Light show", 2 => "VIP bottle service",
            3 => "Back office", 4 => "Security team", 5 => "Rooftop VIP terrace", _ => "",
        };

        public static string UpgradeInfo(int i) => i switch
        {
            0 => "Bigger speakers: +25% guests.",
            1 => "Lasers and movers: +15% guests.",
            2 => "+$450 a night from the VIP corner.",
            3 => "Launder up to $25,000 a night.",
            4 => "Bouncers handle the Benzies when you're not there.",
            5 => "Stairs up to a rooftop lounge: +$350 a night, +$800 with VIP bottle service.",
            _ => "",
        };

        public static float UpgradeCost(int i) => i switch
        {
            0 => 10000f, 1 => 8000f, 2 => 15000f,
            3 => 12000f, 4 => 6000f, 5 => 20000f, _ => 0f,
        };

        public static bool Has(int i) => i switch
        {
            0 => State.Sound, 1 => State.Lights, 2 => State.Vip,
            3 => State.Office, 4 => State.Security, 5 => State.Terrace, _ => false,
        };

        /// <summary>
        /// Close's guest formula without its random factor, so the real count lands within 15% of
        /// this, before rounding.
        /// </summary>
        public static int GuestsTonight()
            => Mathf.RoundToInt((25f + State.Popularity * 1.4f)
                * (State.Sound ? 1.25f : 1f) * (State.Lights ? 1.15f : 1f));

        // === Trouble ===
        static void PlanTrouble()
        {
            // No raids during the first two nights; after that, about a 14% chance per night. The
            // start is 60 to 299 minutes after the opening edge, wrapped at 1440: opening at 1260
            // plus 200 gives 1460, so minute 20 (12:20 AM).
            _trouble = false;
            _troubleAt = -1;
            _troubleHandled = false;
            if (State.Nights < 2 || UnityEngine.Random.value > 0.14f) return;
            _trouble = true;
            _troubleAt = (World.Minute() + UnityEngine.Random.Range(60, 300)) % 1440;
        }

        static void UpdateTrouble(Player me)
        {
            // The dev key schedules a raid for the current minute.
            if (FortifyApi.DevKeys && FortifyApi.KeyDown(KeyCode.Quote))
            {
                _trouble = true;
                _troubleAt = World.Minute();
            }
            if (_trouble && _troubleAt >= 0 && Raiders.Count == 0)
            {
                int m = World.Minute();
                // Due once its minute has come, also when that minute was before midnight.
                bool due = (m >= _troubleAt && m - _troubleAt < 600) || (_troubleAt > 1200 && m < 300);
                if (due && World.AnyPlayerWithin(ClubBuild.Root.position, 70f)) StartTrouble(me);
            }
            if (Raiders.Count == 0) return;

            // Counts standing raiders, keeps their aim tuned, and every 40th frame sends idle ones
            // at the nearest player.
            int up = 0;
            foreach (var f in Raiders)
            {
                if (!f.Up) continue;
                up++;
                f.TuneGun(0.55f);
                if (!f.Fighting && Time.frameCount % 40 == 0) f.Attack(World.NearestPlayer(f.Position));
            }
            Banner = $"THE BENZIES ARE HITTING AFTERGLOW   {up} left";
            // All down means the raid was defended: popularity +5 up to 100, and it is marked
            // handled so Close charges nothing. If instead every player is down or none is within
            // 140 m, the raiders are removed unhandled, and Close takes the loss unless security
            // is owned.
            if (up == 0)
            {
                FortifyApi.Notify("Afterglow defended", "You saw off the Benzies. The crowd loved it.");
                State.Popularity = Mathf.Min(100f, State.Popularity + 5f);
                FortifyApi.LogEvent("Club raid", "Afterglow", Raiders.Count, "defended");
                _troubleHandled = true;
                EndTrouble();
            }
            else if (World.AllPlayersDown() || !World.AnyPlayerWithin(ClubBuild.Root.position, 140f))
            {
                FortifyApi.LogEvent("Club raid", "Afterglow", Raiders.Count, "the Benzies shot it up");
                EndTrouble();
            }
        }

        static void StartTrouble(Player me)
        {
            // Clearing the start minute first keeps the raid from starting twice. Up to three
            // raiders come from the pool, each placed 22 to 32 m around the door or else 25 m to
            // its side. An exception skips only that raider, and if none spawn the raid counts as
            // handled.
            _troubleAt = -1;
            var pool = Cartel.Instance?.GoonPool;
            int spawned = 0;
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    if (pool == null || pool.AvailableGoonCount <= 0) break;
                    Vector3 at;
                    if (!World.RingPoint(ClubBuild.W(ClubBuild.DoorOut), 22f, 32f, out at))
                        at = ClubBuild.W(ClubBuild.DoorOut) + Vector3.right * 25f;
                    var goon = pool.SpawnGoon(at);
                    if (goon == null) continue;
                    var f = new Fighter(goon) { Weapon = Fighter.RandomGun(i == 2) };
                    f.Revive();
                    f.TuneGun(0.55f);
                    f.Attack(World.NearestPlayer(at));
                    Raiders.Add(f);
                    spawned++;
                }
                catch { }
            }
            if (spawned == 0)
            {
                _troubleHandled = true;
                return;
            }
            FortifyApi.Notify("Trouble at Afterglow",
                $"{spawned} Benzies rolled up on the club. Get them off your doorstep!");
        }

        static void EndTrouble()
        {
            // Every raider stands down and any still up is despawned; the list is then empty,
            // which UpdateTrouble reads as no raid.
            foreach (var f in Raiders)
            {
                f.StandDown();
                if (f.Up) f.Despawn();
            }
            Raiders.Clear();
        }

        // === Multiplayer: the host sets the club up and shares the state, everyone else runs the party ===
        const string ShareKey = "club";
        /// <summary>
        /// Channel guests send DJ commands on; the host drains it each frame through TakeRequests.
        /// </summary>
        const string RequestKey = "club_dj";

        /// <summary>Whether the resident DJ has the decks.</summary>
        static bool _resident = true;
        /// <summary>
        /// DJ state at the last PlacePeople, compared with _resident to know when the crowd needs
        /// re-placing.
        /// </summary>
        static bool _placedResident;

        /// <summary>
        /// Last snapshot sent; an identical one is not sent again.
        /// </summary>
        static string _lastShared;
        static float _nextShare;
        static float _nextRead;
        /// <summary>
        /// Host's track index, or -1 while the host plays nothing.
        /// </summary>
        static int _sharedTrack = -1;
        /// <summary>
        /// Host's count of standing raiders, shown in the guest's banner.
        /// </summary>
        static int _sharedTrouble;

        /// <summary>
        /// Night number already told about the curfew; -1 before the first.
        /// </summary>
        static int _curfewNote = -1;

        /// <summary>
        /// Every 0.5 s, joins a snapshot with pipes; its field order is what GuestSync reads by
        /// index (0 owned through 15 track name, 16 terrace, 17 lot key). Pipes in the track name
        /// become slashes so splitting keeps the field count. Popularity and money are sent as
        /// rounded whole numbers.
        /// </summary>
        static void HostShare()
        {
            if (Time.unscaledTime < _nextShare) return;
            _nextShare = Time.unscaledTime + 0.5f;
            int raiders = 0;
            foreach (var f in Raiders)
                if (f.Up) raiders++;
            string s = string.Join("|",
                State.Owned ? 1 : 0, State.Sound ? 1 : 0, State.Lights ? 1 : 0,
                State.Vip ? 1 : 0, State.Office ? 1 : 0, State.Security ? 1 : 0, State.LightMode,
                ClubMusic.Playing ? ClubMusic.Track : -1, _resident ? 1 : 0,
                Mathf.RoundToInt(State.Popularity), raiders, State.LastGuests,
                Mathf.RoundToInt(State.LastTake), State.Nights, Mathf.RoundToInt(State.Earned),
                (ClubMusic.Playing ? ClubMusic.TrackName(ClubMusic.Track) : "").Replace("|", "/"),
                State.Terrace ? 1 : 0, Current.Key);
            if (s == _lastShared) return;
            _lastShared = s;
            FortifyApi.ShareState(ShareKey, s);
        }

        static string _sharedTrackName = "";

        /// <summary>
        /// Reads every 0.5 s and ignores snapshots with fewer than 16 fields; an unparseable field
        /// reads as 0. Fields 16 and 17 are optional, defaulting to terrace off and the Downtown
        /// lot. A lot change triggers Rebuild so the club moves to match the host.
        /// </summary>
        static void GuestSync()
        {
            if (Time.unscaledTime < _nextRead) return;
            _nextRead = Time.unscaledTime + 0.5f;
            string raw = FortifyApi.SharedState(ShareKey);
            if (string.IsNullOrEmpty(raw)) return;
            var p = raw.Split('|');
            int I(int i) => !int.TryParse(p[i], out int v) ? 0 : v;
            if (p.Length < 16) return;
            State.Owned = I(0) == 1;
            State.Sound = I(1) == 1;
            State.Lights = I(2) == 1;
            State.Vip = I(3) == 1;
            State.Office = I(4) == 1;
            State.Security = I(5) == 1;
            State.LightMode = I(6);
            _sharedTrack = I(7);
            _resident = I(8) == 1;
            State.Popularity = I(9);
            _sharedTrouble = I(10);
            State.LastGuests = I(11);
            State.LastTake = I(12);
            State.Nights = I(13);
            State.Earned = I(14);
            _sharedTrackName = p[15];
            State.Terrace = p.Length > 16 && I(16) == 1;
            var lot = LotByKey(p.Length > 17 ? p[17] : "Downtown") ?? Lots[0];
            if (lot != Current) { Current = lot; Rebuild(); }
            _ready = true;
        }

        static void GuestMusic(bool open, bool near)
        {
            // Indexes below 4 are used as sent; higher ones are matched by name among this
            // client's tracks from 4 up. If no name matches, the index wraps into the first four,
            // so 6 gives 2. A negative index or being far away stops the music; otherwise a track
            // starts only when it differs.
            int i = _sharedTrack;
            if (i >= 4) // tracks past the first four are matched by name
            {
                i = -2;
                for (int t = 4; t < ClubMusic.Count; t++)
                    if (ClubMusic.TrackName(t) == _sharedTrackName) { i = t; break; }
                if (i == -2) i = _sharedTrack % 4;
            }
            if (i < 0 || !near)
            {
                if (ClubMusic.Playing) ClubMusic.Stop();
                return;
            }
            if (!ClubMusic.Playing || ClubMusic.Track != i) ClubMusic.Play(i);
        }

        static void TakeRequests()
        {
            // Each queued guest command goes through the same path as the host's own.
            foreach (string r in FortifyApi.TakeRequests(RequestKey)) ApplyDj(r);
        }

        static void ApplyDj(string r)
        {
            // "stop" silences the music and takes the decks from the resident, "res" hands them
            // back and plays a random track from the first four, "t:N" takes over and plays N, and
            // "l:N" sets the light mode kept in 0 to 2. Anything else changes nothing, but the
            // share timer still resets, so a snapshot goes out next frame.
            if (string.IsNullOrEmpty(r)) return;
            if (r == "stop") { ClubMusic.Stop(); TakeOverDecks(); }
            else if (r == "res") { GiveBackDecks(); ClubMusic.Play(UnityEngine.Random.Range(0, 4)); }
            else if (r.StartsWith("t:") && int.TryParse(r[2..], out int t))
            {
                TakeOverDecks();
                ClubMusic.Play(t);
            }
            else if (r.StartsWith("l:") && int.TryParse(r[2..], out int l))
                State.LightMode = Mathf.Clamp(l, 0, 2);
            _nextShare = 0f;
        }

        /// <summary>DJ controls go through the host in multiplayer.</summary>
        public static void Dj(string request)
        {
            // Guests send the command to the host; the host applies it directly.
            if (FortifyApi.IsGuest) { FortifyApi.SendRequest(RequestKey, request); return; }
            ApplyDj(request);
        }

        /// <summary>
        /// Guests compare with the host's raw shared index, before any name matching; the host
        /// compares with its own playing track.
        /// </summary>
        public static bool SharedTrackIs(int i)
            => FortifyApi.IsGuest ? _sharedTrack == i : (ClubMusic.Playing && ClubMusic.Track == i);

        static void Interact(Player me)
        {
            // No prompts while a menu is open. Distances ignore height. The DJ booth takes
            // priority (2.2 m from a point 1.4 m in front of it), then the safe, then the bar,
            // which also needs the player within 5 m of the club's centre line front to back.
            if (Menus.Open) return;
            Vector3 p = me.transform.position;
            float Flat(Vector3 local) { Vector3 w = ClubBuild.W(local); w.y = p.y; return Vector3.Distance(p, w); }

            float dj = Flat(ClubBuild.DjSpot + new Vector3(0f, 0f, 1.4f));
            float bar = Flat(ClubBuild.BarSpot);
            float safe = Flat(ClubBuild.SafeSpot);
            KeyCode key = FortifyApi.UseKey;
            if (dj < 2.2f)
            {
                _hint = $"[{key}] DJ booth ({ClubMusic.Now})";
                if (FortifyApi.KeyDown(key)) { Menus.OpenDj(); return; }
            }
            else if (safe < 2.3f)
            {
                // Guests get the explanation but no menu.
                if (FortifyApi.IsGuest) { _hint = "Office safe: only the host can open it (it pays into the host's bank)."; return; }
                _hint = $"[{key}] Office safe: launder cash (${State.Pending:N0} / ${LaunderCap:N0} tonight)";
                if (FortifyApi.KeyDown(key)) { Menus.OpenSafe(); return; }
            }
            else if (bar < 1.9f && Mathf.Abs(ClubBuild.Root.InverseTransformPoint(p).z) < 5f)
            {
                _hint = $"[{key}] Order a drink ($15)";
                if (FortifyApi.KeyDown(key)) Drink(me);
            }
        }

        /// <summary>A drink at the bar: a little money for the moment, health back.</summary>
        static void Drink(Player me)
        {
            // Needs 15 cash; the charge and the heal each run in their own try so a failure in one
            // doesn't block the other, and the message names a random drink.
            if (World.Cash < 15f) { FortifyApi.Notify("Afterglow bar", "You need $15 cash."); return; }
            try { Money.ChangeCashBalance(-15f, true, true); } catch { }
            try { me.Health.RecoverHealth(15f); } catch { }
            string[] drinks = { "a neon margarita", "a whiskey sour", "an Afterglow spritz", "a cold beer", "a blue lagoon" };
            FortifyApi.Notify("Afterglow bar", "Lena slides you " + drinks[UnityEngine.Random.Range(0, drinks.Length)] + ". On the house... almost.");
        }
    }
}
