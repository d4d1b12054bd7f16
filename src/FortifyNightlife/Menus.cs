/*
 * Holds the state and drawing for two mutually exclusive menus, the DJ booth and the office safe.
 * Opening records the time and calls FortifyApi.OpenMenu with one shared UI id, and is ignored
 * while either menu is already open; CloseAll clears both flags and closes that id. Update closes
 * an open menu on Escape or the use key, and Draw renders whichever flag is set, checking the DJ
 * flag first. Buttons pass actions to Club as short command strings, or straight to ClubMusic and
 * Club.Launder.
 */
namespace FortifyNightlife;

using FybCommon;
using UnityEngine;

internal static class Menus
{
    public static bool Dj        { get; private set; }
    public static bool Safe      { get; private set; }
    public static bool Open      => Dj || Safe;

    public static void OpenDj()   { if (!Open) { Dj = true;   _openedAt = Time.unscaledTime; FortifyApi.OpenMenu(Ui); } }
    public static void OpenSafe() { if (!Open) { Safe = true; _openedAt = Time.unscaledTime; FortifyApi.OpenMenu(Ui); } }
    public static void CloseAll() { if (Open) { Dj = false; Safe = false; FortifyApi.CloseMenu(Ui); } }

    private const string Ui = "FortifyNightlife_Menu";
    /// <summary>
    /// Time.unscaledTime ignores timeScale, so the grace period in Update still runs out while game
    /// time is slowed or stopped.
    /// </summary>
    private static float _openedAt;
    /// <summary>
    /// The page survives closing and reopening, and it is clamped against the current page count on
    /// every draw.
    /// </summary>
    private static int _page;

    public static void Update()
    {
        // Key presses in the first 0.3 seconds after opening are ignored, so a press in that
        // window does not close the menu.
        if (!Open || Time.unscaledTime - _openedAt <= 0.3f) return;
        if (FortifyApi.KeyDown(KeyCode.Escape) || FortifyApi.KeyDown(FortifyApi.UseKey)) CloseAll();
    }

    public static void Draw()
    {
        if (Dj) { DrawDj(); return; }
        if (Safe) DrawSafe();
    }

    private static Rect Box(float w, float h) => new(Screen.width * 0.5f - w * 0.5f, Screen.height * 0.5f - h * 0.5f, w, h);

    private static void DrawDj()
    {
        var r = Box(620, 560);
        FortifyApi.UiFill(r, new Color(0.05f, 0.03f, 0.08f, 0.96f));
        FortifyApi.UiFrame(r, new Color(1f, 0.25f, 0.7f), 3f);
        FortifyApi.UiText(new Rect(r.x, r.y + 10, r.width, 40), "AFTERGLOW  DJ BOOTH", 26, new Color(1f, 0.4f, 0.8f), TextAnchor.MiddleCenter, true);
        FortifyApi.UiText(new Rect(r.x, r.y + 48, r.width, 26), "Now playing: " + ClubMusic.Now, 16, Color.white, TextAnchor.MiddleCenter, true);

        // The track list, one page at a time.
        int per    = 7;
        // Guests get only the first four tracks; everyone else sees the full ClubMusic list.
        int count = FortifyApi.IsGuest ? 4 : ClubMusic.Count;
        // Ceiling division with at least one page: 10 tracks give (10 + 6) / 7 = 2 pages, and 0
        // tracks still give 1.
        int pages = Mathf.Max(1, (count + per - 1) / per);
        _page     = Mathf.Clamp(_page, 0, pages - 1);
        float y = r.y + 84, x0 = r.x + 30;
        // On the second page of 10 tracks (_page 1), the loop runs i = 7 to 9.
        for (int i = _page * per; i < Mathf.Min(count, (_page + 1) * per); i++)
        {
            var name = (ClubMusic.IsYours(i) ? "Your song: " : "") + ClubMusic.TrackName(i);
            // The row is highlighted when Club.SharedTrackIs(i), and a click sends the command t:
            // followed by the index.
            if (FortifyApi.UiButton(new Rect(x0, y, r.width - 60, 40), name, true, Club.SharedTrackIs(i), size: 16)) Club.Dj("t:" + i);
            y += 46;
        }
        if (pages > 1)
        {
            if (FortifyApi.UiButton(new Rect(x0, y, 120, 34), "< Back", _page > 0, size: 17)) _page--;
            FortifyApi.UiText(new Rect(x0 + 120, y, r.width - 300, 34), $"Page {_page + 1} of {pages}", 15, Color.white, TextAnchor.MiddleCenter, true);
            if (FortifyApi.UiButton(new Rect(r.xMax - 150, y, 120, 34), "More >", _page < pages - 1, size: 17)) _page++;
        }
        // Four playback actions, laid out in quarters.
        var gap    = 10f;
        // The width left after the 30-unit side margins and three gaps is split four ways: (620 -
        // 60 - 30) / 4 = 132.5.
        var each   = (r.width - 60 - gap * 3) / 4f;
        var cy = r.yMax - 110;
        if (FortifyApi.UiButton(new Rect(x0,             cy, each, 40), "Stop", size: 17)) Club.Dj("stop");
        if (FortifyApi.UiButton(new Rect(x0 + each + gap, cy, each, 40), "Vol -", size: 17)) ClubMusic.SetVolume(ClubMusic.Volume - 0.1f);
        if (FortifyApi.UiButton(new Rect(x0 + (each + gap) * 2, cy, each, 40), "Vol +", size: 17)) ClubMusic.SetVolume(ClubMusic.Volume + 0.1f);
        if (FortifyApi.UiButton(new Rect(x0 + (each + gap) * 3, cy, each, 40), "Resident DJ", size: 17)) Club.Dj("res");

        // Light mode
        var lights = new[] { "Party lights", "Strobe", "Chill" };
        // Each light button gets a third of the inner width less 8 and shows as selected when
        // Club.State.LightMode equals its index; a click sends l: followed by the index.
        for (int i = 0; i < 3; i++)
            if (FortifyApi.UiButton(new Rect(x0 + i * ((r.width - 60) / 3), cy + 50, (r.width - 60) / 3 - 8, 36), lights[i], true, Club.State.LightMode == i, size: 15)) Club.Dj("l:" + i);

        FortifyApi.UiText(new Rect(r.x, r.yMax - 22, r.width, 20), $"Volume {Mathf.RoundToInt(ClubMusic.Volume * 100)}%    [{FortifyApi.UseKey}] or [Esc] to step away", 13, new Color(0.8f, 0.75f, 0.85f), TextAnchor.MiddleCenter, true);
    }

    private static void DrawSafe()
    {
        var r = Box(520, 330);
        FortifyApi.UiFill(r, new Color(0.06f, 0.06f, 0.07f, 0.96f));
        FortifyApi.UiFrame(r, new Color(0.85f, 0.65f, 0.25f), 3f);
        FortifyApi.UiText(new Rect(r.x, r.y + 10, r.width, 36), "OFFICE SAFE", 24, new Color(0.95f, 0.78f, 0.35f), TextAnchor.MiddleCenter, true);

        var s = Club.State;
        FortifyApi.UiText(new Rect(r.x + 20, r.y + 50, r.width - 40, 60),
            $"Cash in here tonight comes back into your bank, clean, when the club closes at 4 AM ({Club.Cut * 100:0}% cut).\n" +
            $"In the safe: ${s.Pending:N0} of ${Club.LaunderCap:N0}.   Your cash: ${World.Cash:N0}",
            15, Color.white, TextAnchor.MiddleCenter, true);

        // With w = (520 - 60) / 3, about 153.3, the offsets 20, 30 + w and 40 + 2w leave 10-unit
        // gaps between the three buttons.
        float y = r.y + 130, w = (r.width - 60) / 3;
        if (FortifyApi.UiButton(new Rect(r.x + 20,             y, w, 46), "Put in $1,000", size: 17)) Club.Launder(1000);
        if (FortifyApi.UiButton(new Rect(r.x + 30 + w,         y, w, 46), "Put in $5,000", size: 17)) Club.Launder(5000);
        // Put in all passes float.MaxValue as the amount rather than a computed sum.
        if (FortifyApi.UiButton(new Rect(r.x + 40 + w * 2,     y, w, 46), "Put in all", size: 17))    Club.Launder(float.MaxValue);

        FortifyApi.UiText(new Rect(r.x, y + 60, r.width, 40), $"Laundered so far: ${s.Laundered:N0}", 15, new Color(0.8f, 0.8f, 0.8f), TextAnchor.MiddleCenter, true);

        if (FortifyApi.UiButton(new Rect(r.x + r.width * 0.5f - 80, r.yMax - 56, 160, 40), "Close", size: 17)) CloseAll();
    }
}
