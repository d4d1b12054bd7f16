/*
 * Starts the add-on and drives it every frame. Boot registers with FortifyApi, creates the
 * club-location preference, reserves the plot, and attaches the club's load, save and reset
 * handlers to the API's save-cycle events. The static _ok flag is set only once Boot gets that
 * far, and it gates the per-frame hooks: while it is false, OnUpdate and OnLateUpdate do nothing
 * and OnGUI can only show a start-up warning. Tick updates the club, menus and ClubApp and polls
 * the Left Alt developer shortcuts, and Draw puts up the banner, hint and menus.
 */
using System;

using FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using S1API.GameTime;

using UnityEngine;

[assembly: MelonInfo(typeof(FortifyNightlife.NightCore), "Nightlife", "1.3.0", "FortifyNightlife")]
[assembly: MelonGame("TVGS", "Schedule I")]

namespace FortifyNightlife;

public sealed class NightCore : MelonMod
{
    internal static MelonLogger.Instance Log;
    internal static MelonPreferences_Entry<string> LotPref;
    /// <summary>
    /// Stays false until Boot has attached its handlers, and an exception from Boot leaves it false
    /// for the whole session.
    /// </summary>
    static bool _ok;
    static float _warnUntil;
    internal static bool Ok => _ok;
    // the binding for the Use input channel, which Fortify rebinds in game.
    internal static string Key() { try { return FortifyApi.UseKey.ToString(); } catch { return "E"; } }
    public override void OnInitializeMelon()
    {
        Log = LoggerInstance;
        try { Boot(); }
        catch (Exception e) { _ok = false; Log.Error("Nightlife couldn't start: " + e.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
    }
    public override void OnSceneWasInitialized(int buildIndex, string sceneName)
    {
        // _warnUntil starts at zero, so no warning shows before this point. After a failed start,
        // each initialisation of the Main scene shows the warning for 45 seconds of unscaled time,
        // which also runs out while the game is paused.
        if (!_ok && sceneName == "Main") _warnUntil = Time.unscaledTime + 45f;
    }

    void Boot()
    {
        FortifyApi.Init(this, "FortifyNightlife", "Nightlife", "club_");
        // Where the club stands is a single preference rather than a manifest flag:
        // MelonLoader manifests have no optional dependencies, and building the
        // club on top of somebody's venue would be worse than not being loaded.
        var cat = MelonPreferences.GetCategory("FortifyNightlife") ?? MelonPreferences.CreateCategory("FortifyNightlife", "Nightlife");
        LotPref = cat.CreateEntry("ClubLocation", "Auto", "Club location",
            "Where Afterglow stands: Auto, East, Downtown or South. Auto puts it on the east side lot, and keeps a club you bought before 1.3 on its original downtown lot. Pick another one if a different mod has a building on the same spot. If you move a club you own, things you placed inside it with Fortify Your Base stay where they were.");
        FortifyApi.SetNotifyIcon("cash");
        // Uses only the preference, before any save has loaded. Reserve repeats the reservation
        // after each load, using Club.LotCentre.
        ReserveEarly();
        FortifyApi.AfterLoad += Club.Load;
        // Added after Club.Load, so when handlers run in the order they were added, Reserve reads
        // the lot centre of the save just loaded.
        FortifyApi.AfterLoad += Reserve;
        FortifyApi.BeforeSave += Club.Save;
        FortifyApi.Unloaded += Club.Reset;
        // Set before the curfew patch, so a failing patch only logs a warning and the add-on keeps
        // running.
        _ok = true;
        try { ClubCurfew.Patch(HarmonyInstance); }
        catch (Exception e) { Log.Warning("Curfew patch: " + e.Message); }
        Log.Msg("Nightlife loaded. Afterglow nightclub is for sale south-east of the town square (not through the estate agent). Works on its own; with Fortify Your Base and Turf Wars installed too, you get the full experience.");
    }

    static void ReserveEarly()
    {
        // Failures are swallowed so Boot still reaches _ok = true. If LotByKey returned null for
        // Downtown, reading .Centre would throw and only the second reservation would be lost.
        try
        {
            // A value that LotByKey resolves reserves that lot alone; otherwise both Lots[0] and
            // the Downtown lot are reserved.
            var lot = Club.LotByKey(LotPref?.Value);
            if (lot != null) FortifyApi.ReserveArea("nightlife_club", lot.Centre, 78f, 24f);
            else
            {
                FortifyApi.ReserveArea("nightlife_club", Club.Lots[0].Centre, 78f, 24f);
                // keep the downtown lot clear once the club has moved, so a manual
                // move can always find its way back
                FortifyApi.ReserveArea("nightlife_club_downtown", Club.LotByKey("Downtown").Centre, 78f, 0f);
            }
        }
        catch { }
    }
    static void Reserve()
    {
        try { FortifyApi.ReserveArea("nightlife_club", Club.LotCentre, 78f, 24f); } catch { }
    }

    public override void OnUpdate() { if (_ok) Tick(); }
    static void Tick()
    {
        if (!FortifyApi.InGame) return;
        FortifyApi.Frame();
        // The three updates share one try, so a throw in Club.Update skips the menus and ClubApp
        // for that frame. It is logged only when the frame number is a multiple of 600, which
        // limits an exception repeated every frame to about one line per 600 frames.
        try { Club.Update(); Menus.Update(); ClubApp.Tick(); } catch (Exception e) { if (Time.frameCount % 600 == 0) Log.Warning("Club: " + e.Message); }
        // Every shortcut needs DevKeys on and Left Alt held, plus one of 9, 5, 0, 8, Y, comma,
        // period or 7. None of them fire outside a game, because Tick returns before reaching
        // them.
        if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt) && FortifyApi.KeyDown(KeyCode.Alpha9)) DevGo();
        if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt) && FortifyApi.KeyDown(KeyCode.Alpha5)) Club.DevNextLot();
        if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt) && FortifyApi.KeyDown(KeyCode.Alpha0)) Club.DevOwn();
        if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt) && FortifyApi.KeyDown(KeyCode.Alpha8)) DevTerrace(false);
        if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt) && FortifyApi.KeyDown(KeyCode.Y)) DevTerrace(true);
        if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt) && FortifyApi.KeyDown(KeyCode.Comma)) DevNextView();
        // With _view back at -1, the next comma press starts again at the first view.
        if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt) && FortifyApi.KeyDown(KeyCode.Period)) { _view = -1; FortifyApi.DevViewEnd(); }
        if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt) && FortifyApi.KeyDown(KeyCode.Alpha7))
        {
            try { TimeManager.SetTime(100); Log.Msg("Dev: time set to 1:00 AM."); }
            catch (Exception e) { Log.Warning("Dev time: " + e.Message); }
        }
    }
    public override void OnLateUpdate() { if (!_ok) return; try { Club.LateUpdate(); } catch { } }

    public override void OnGUI() { if (_ok) Draw(); else if (Time.unscaledTime < _warnUntil) { try { Rect r = new Rect(Screen.width * 0.5f - 330f, 60f, 660f, 54f); GUI.color = new Color(1f, 0.55f, 0.75f); GUI.Box(r, "Nightlife couldn't start.\nIt needs S1API (Bars fork) 3.2.3 or newer. Details are in MelonLoader/Latest.log."); GUI.color = Color.white; } catch { } } }

    /// <summary>
    /// Because Draw is kept out of line, its references to the add-on's types are not part of
    /// OnGUI's own body, so OnGUI's warning branch does not depend on them.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void Draw()
    {
        if (!FortifyApi.InGame) return;
        try
        {
            // The banner strip appears only while Club.Banner has text. The hint hides while a
            // menu is open, but Menus.Draw runs on every GUI call.
            if (!string.IsNullOrEmpty(Club.Banner))
            {
                Rect r = new Rect(Screen.width * 0.5f - 300f, 86f, 600f, 30f);
                FortifyApi.UiFill(r, new Color(0.25f, 0.03f, 0.2f, 0.75f));
                FortifyApi.UiText(r, Club.Banner, 16, Color.white, TextAnchor.MiddleCenter, true);
            }
            if (!Menus.Open) FortifyApi.Hint(Club.Hint);
            Menus.Draw();
        }
        catch { }
    }

    // A rooftop terrace for the doors already owned, without another purchase.
    static void DevTerrace(bool roof)
    {
        try
        {
            if (ClubBuild.Root == null) return;
            // Terrace and Vip are granted together only when Terrace was false, so an already
            // owned terrace leaves Vip untouched. Ensure below runs on every press.
            if (!Club.State.Terrace)
            {
                Club.State.Terrace = true;
                Club.State.Vip = true;
                Log.Msg("Dev: rooftop terrace given for free.");
            }
            ClubTerrace.Ensure(true, Club.Ground);
            var mv = PlayerSingleton<PlayerMovement>.Instance;
            Vector3 to = roof ? ClubBuild.W(new Vector3(0f, 6.6f, 6f)) : ClubBuild.W(ClubTerrace.Foot + new Vector3(0f, 0.3f, 0f));
            mv.Teleport(to, true);
            // Walking up has to face the terrace, not the gable wall.
            try { var pl = Player.Local; if (pl != null && !roof) pl.transform.rotation = Quaternion.Euler(0f, ClubBuild.Yaw(180f), 0f); }
            catch { }
        }
        catch (Exception e) { Log.Warning("Dev terrace: " + e.Message); }
    }
    // Canned camera angles for screenshots, one per press. -1 hands the camera
    // back.
    static int _view = -1;
    /// <summary>
    /// Each entry is a camera position, a point to look at, and a note for the log; both points
    /// pass through ClubBuild.W before reaching DevView.
    /// </summary>
    static readonly (Vector3 pos, Vector3 at, string note)[] Views = new[]
    {
        (new Vector3(21f, 3.5f, 13f), new Vector3(12.5f, 3f, 1.5f), "the stairs and the VIP sign"),
        (new Vector3(-11f, 10.5f, -8.5f), new Vector3(2f, 6.5f, 5f), "the roof deck"),
        (new Vector3(11f, 10f, 12f), new Vector3(-2f, 6.6f, 0f), "the roof from the front corner"),
        (new Vector3(6f, 2.2f, 6.5f), new Vector3(0f, 0.6f, -3f), "the dance floor and the fog"),
        (new Vector3(2f, 5f, 28f), new Vector3(-6f, 1f, 15f), "out front, where the food truck parks"),
    };
    static void DevNextView()
    {
        if (ClubBuild.Root == null) return;
        // Starting from -1, the first press shows view 1 of 5, and the sixth press wraps back to
        // view 1.
        _view = (_view + 1) % Views.Length;
        var v = Views[_view];
        FortifyApi.DevView(ClubBuild.W(v.pos), ClubBuild.W(v.at));
        Log.Msg($"Dev view {_view + 1}/{Views.Length}: {v.note}.");
    }
    static void DevGo()
    {
        try
        {
            var mv = PlayerSingleton<PlayerMovement>.Instance;
            if (ClubBuild.Root != null) { mv.Teleport(ClubBuild.W(new Vector3(0f, 0.3f, 7f)), true); return; }
            // Without a built club, the target is 16 m from the lot centre along LotYaw (a yaw of
            // 90 gives an offset of (16, 0, 0)), snapped to the nav-mesh within 8 m. If sampling
            // fails, NavPoint returns the unsnapped point and the teleport still goes there.
            World.NavPoint(Club.LotCentre + Quaternion.Euler(0f, Club.LotYaw, 0f) * new Vector3(0f, 0f, 16f), 8f, out var nav);
            mv.Teleport(nav + Vector3.up * 0.3f, true);
        }
        catch { }
    }
}
