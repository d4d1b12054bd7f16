/*
 * Builds and refreshes the club's phone screen. OnCreatedUI builds a panel with a status text, six
 * upgrade rows and a buy-club button; if building throws, it falls back to a screen that shows
 * only the not-running message. Fill reads NightCore and Club to set the texts and choose which
 * widgets show. It runs after building, after each button press, and from the static Tick, which
 * reaches the screen through the instance stored in OnCreated. Until the club is owned, the buy
 * button and its message show and the rows are hidden; once it is owned, the reverse holds.
 */
using System;
using S1API.PhoneApp;
using S1API.UI;
using S1API.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FortifyNightlife;

public sealed class ClubApp : PhoneApp
{
    /// <summary>
    /// _instance is set in OnCreated and read by Tick, so Tick does nothing until an app has been
    /// created; _nextFill is the earliest unscaled time at which Tick may refresh again.
    /// </summary>
    private static Sprite _icon; private static ClubApp _instance; private static float _nextFill;
    private UnityEngine.UI.Text _status;
    private const string NotRunning = "Afterglow isn't running.\n\nNightlife needs S1API (Bars fork) 3.2.3 or newer. Check MelonLoader/Latest.log for what went wrong.";
    private UnityEngine.UI.Text _buyText; private UnityEngine.UI.Text _buyMsg; private GameObject _buyGo; private string _buyNote;
    /// <summary>
    /// One entry per upgrade row: its name text, button label, button image and the upgrade index
    /// passed to Club.
    /// </summary>
    private readonly System.Collections.Generic.List<(UnityEngine.UI.Text name, UnityEngine.UI.Text btn, UnityEngine.UI.Image bg, int idx)> _rows = new();
    protected override string AppName => "FortifyNightlife_Afterglow";
    protected override string AppTitle => "Afterglow";
    protected override string IconLabel => "Afterglow";
    protected override string IconFileName => "FortifyNightlife_Afterglow.png";
    /// <summary>
    /// The icon is drawn once on first use and then reused from the static field.
    /// </summary>
    protected override Sprite IconSprite => _icon ??= MakeIcon();
    protected override void OnCreated() { base.OnCreated(); _instance = this; }
    // refreshes the screen at most once a second
    internal static void Tick()
    {
        // Unscaled time keeps the refresh going while game time is paused or scaled; a call at
        // 10.2 s sets the next refresh to 11.2 s, and calls before then return at once.
        if (_instance == null || Time.unscaledTime < _nextFill) return;
        _nextFill = Time.unscaledTime + 1f;
        try { _instance.Fill(); } catch { }
    }

    protected override void OnCreatedUI(GameObject container)
    {
        // If Build throws partway, the fallback clears whatever it had made; every failure here is
        // swallowed so creating the app never throws.
        try { Build(container); }
        catch (Exception e) { try { NightCore.Log?.Warning("Afterglow app: couldn't build its screen (" + e.Message + ")."); } catch { } try { Fallback(container); } catch { } }
    }

    // the fallback screen: only the not-running message
    private void Fallback(GameObject container)
    {
        for (var i = container.transform.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(container.transform.GetChild(i).gameObject);
        // With _status null, FillInner returns at once, and with _rows empty the row loops touch
        // nothing.
        _rows.Clear(); _status = null; _buyText = null; _buyGo = null;
        var panel = UIFactory.Panel("ClubPanel", container.transform, new Color(0.06f, 0.03f, 0.08f));
        var t = UIFactory.Text("Status", NotRunning, panel.transform, 16, TextAnchor.UpperCenter);
        t.horizontalOverflow = HorizontalWrapMode.Wrap;
        Place(t.rectTransform, -30f, 300f);
    }

    private void Build(GameObject container)
    {
        var panel = UIFactory.Panel("ClubPanel", container.transform, new Color(0.06f, 0.03f, 0.08f));
        var title = UIFactory.Text("Title", "AFTERGLOW", panel.transform, 28, TextAnchor.UpperCenter, FontStyle.Bold);
        title.color = new Color(1f, 0.4f, 0.8f);
        Place(title.rectTransform, -8f, 40f);
        _status = UIFactory.Text("Status", "", panel.transform, 15, TextAnchor.UpperCenter);
        _status.horizontalOverflow = HorizontalWrapMode.Wrap; _status.supportRichText = true;
        Place(_status.rectTransform, -50f, 110f);

        // upgrade rows: name and what it does, with a buy button
        _rows.Clear();
        // Row i sits 168 + 60·i down from the top, with 56 high rows and 4 gaps, so the sixth row
        // (i = 5) starts at 468.
        for (var i = 0; i < Club.UpgradeCount; i++)
        {
            var row = new GameObject("Up" + i);
            row.transform.SetParent(panel.transform, false);
            var rrt = row.AddComponent<RectTransform>();
            rrt.anchorMin = new Vector2(0f, 1f); rrt.anchorMax = new Vector2(1f, 1f);
            rrt.pivot = new Vector2(0.5f, 1f);
            // With stretched anchors, −24 makes the row 24 narrower than the panel, 12 in from
            // each side.
            rrt.sizeDelta = new Vector2(-24f, 56f);
            rrt.anchoredPosition = new Vector2(0f, -168f - i * 60f);
            var bgImage = row.AddComponent<Image>();
            bgImage.color = new Color(0.14f, 0.08f, 0.16f);
            var name = UIFactory.Text("Text", "", row.transform, 15, TextAnchor.MiddleLeft);
            name.supportRichText = true; name.horizontalOverflow = HorizontalWrapMode.Wrap;
            var nrt = name.rectTransform;
            nrt.anchorMin = Vector2.zero; nrt.anchorMax = Vector2.one;
            // The 110 right inset keeps the text clear of the 94-wide button placed 8 from the
            // right edge.
            nrt.offsetMin = new Vector2(10f, 2f); nrt.offsetMax = new Vector2(-110f, -2f);
            var (btnObj, btn, btnText) = UIFactory.ButtonWithLabel("Buy", "", row.transform,
                new Color(0.7f, 0.15f, 0.5f), 94f, 36f);
            var brt = btnObj.GetComponent<RectTransform>();
            brt.anchorMin = new Vector2(1f, .5f); brt.anchorMax = new Vector2(1f, .5f);
            brt.pivot = new Vector2(1f, .5f); brt.anchoredPosition = new Vector2(-8f, 0f);
            // Each closure captures its own copy; capturing i would give every button the value 6
            // after the loop.
            var idx = i;
            // Fill runs straight away so a purchase shows without waiting for the next Tick.
            EventHelper.AddListener(() => { if (Club.Owned) Club.BuyUpgrade(idx); Fill(); }, btn.onClick);
            // The third item is the button's own image, so FillInner's colour tints the button,
            // not the row background.
            _rows.Add((name, btnText, btnObj.GetComponent<Image>(), idx));
        }

        // buying the place from the phone
        var (buyGo, buyBtn, buyLabel) = UIFactory.ButtonWithLabel("BuyClub", "Buy Afterglow",
            panel.transform, new Color(0.85f, 0.2f, 0.6f), 260f, 44f);
        var bgrt = buyGo.GetComponent<RectTransform>();
        bgrt.anchorMin = new Vector2(0.5f, 1f); bgrt.anchorMax = new Vector2(0.5f, 1f);
        // The buy button overlaps the first row's space; this works because owning the club hides
        // one and shows the other.
        bgrt.pivot = new Vector2(0.5f, 1f); bgrt.anchoredPosition = new Vector2(0f, -150f);
        _buyGo = buyGo; _buyText = buyLabel;
        _buyMsg = UIFactory.Text("BuyMsg", "", panel.transform, 14, TextAnchor.UpperCenter);
        _buyMsg.horizontalOverflow = HorizontalWrapMode.Wrap;
        // The button spans 150 to 194 down, so the message starts just below it at 202.
        Place(_buyMsg.rectTransform, -202f, 60f);
        EventHelper.AddListener(() =>
        {
            // The returned note, or the exception text, stays under the button on every later Fill
            // until the next press.
            try { _buyNote = Club.BuyFromPhone(); }
            catch (Exception ex) { _buyNote = "Couldn't buy: " + ex.Message; }
            Fill();
        }, buyBtn.onClick);

        Fill();
    }

    /// <summary>
    /// Stretches rt across the top with 10 inset on each side; with a top pivot, y is the distance
    /// down from the panel's top.
    /// </summary>
    private static void Place(RectTransform rt, float y, float h)
    {
        rt.anchorMin = new Vector2(0f, 1f); rt.anchorMax = new Vector2(1f, 1f);
        rt.pivot = new Vector2(0.5f, 1f); rt.sizeDelta = new Vector2(-20f, h);
        rt.anchoredPosition = new Vector2(0f, y);
    }

    /// <summary>
    /// Limits Fill's warnings to one per 60 seconds, because Fill can fail on every Tick.
    /// </summary>
    private static float _nextFillWarn;

    private void Fill()
    {
        try { FillInner(); }
        catch (Exception ex)
        {
            if (_status != null) _status.text = NotRunning;
            if (Time.unscaledTime > _nextFillWarn)
            { _nextFillWarn = Time.unscaledTime + 60f; try { NightCore.Log?.Warning("Afterglow app: " + ex.Message); } catch { } }
        }
    }

    private void FillInner()
    {
        if (_status == null) return;
        // owned is false whenever NightCore isn't ok, so Club.Owned is never read then.
        var ok = NightCore.Ok;
        var owned = ok && Club.Owned;
        if (_buyGo != null) _buyGo.SetActive(ok && !owned);
        // N0 prints the price with group separators, such as 75,000 under a comma culture.
        if (_buyText != null && ok) _buyText.text = $"Buy for ${Club.Price:N0}";
        if (_buyMsg != null) { _buyMsg.gameObject.SetActive(ok && !owned); _buyMsg.text = _buyNote ?? ""; }
        foreach (var r in _rows)
            if (r.name != null)
                r.name.transform.parent.gameObject.SetActive(owned);
        // Returning here keeps Club.State and the upgrade data unread while NightCore isn't ok.
        if (!ok)
        {
            _status.text = NotRunning;
            return;
        }
        var st = Club.State;
        if (!owned) _status.text = $"Afterglow nightclub is for sale: <b>${Club.Price:N0}</b>.\nNot through the estate agent: buy it here, or at the For Sale sign {Club.Current.Where} (press {NightCore.Key()}).";
        else _status.text = $"{(Club.OpenHours ? "<color=#7CFC9A><b>OPEN</b></color> until 4 AM" : "Closed. Doors open at 9 PM")}   -   Now playing: {ClubMusic.Now}\n"
            + $"Popularity {st.Popularity:0}/100   -   about {Club.GuestsTonight()} guests a night\n"
            + $"Last night: {st.LastGuests} guests, ${st.LastTake:N0}   -   {st.Nights} nights, ${st.Earned:N0} total\n"
            + $"Safe: ${st.Pending:N0} of ${Club.LaunderCap:N0} waiting to come back clean";
        foreach (var r in _rows)
        {
            var has = Club.Has(r.idx);
            r.name.text = $"<b>{Club.UpgradeName(r.idx)}</b>  <size=13>${Club.UpgradeCost(r.idx):N0}</size>\n<size=13>{Club.UpgradeInfo(r.idx)}</size>";
            r.btn.text = has ? "Owned" : "Buy";
            // Green for an owned upgrade, pink when it can be bought, and grey while the club
            // itself is unowned.
            if (r.bg != null) r.bg.color = has ? new Color(.2f, .5f, .3f)
                : (Club.Owned ? new Color(0.7f, 0.15f, 0.5f) : new Color(0.3f, 0.3f, 0.32f));
        }
    }

    /// <summary>
    /// Paints a 128×128 texture with a vertical gradient, a checkered ball centred at (64, 70.4)
    /// with radius 38, and a ring from 38 to 41.
    /// </summary>
    private static Sprite MakeIcon()
    {
        var px = new Color32[128 * 128];
        for (var y = 0; y < 128; y++)
        for (var x = 0; x < 128; x++)
        {
            float v = y / 128f;
            Color c = Color.Lerp(new Color(0.08f, 0.02f, 0.15f), new Color(0.5f, 0.05f, 0.35f), v);
            float dx = x - 64, dy = y - 70.4f;
            float d = Mathf.Sqrt(dx * dx + dy * dy);
            if (d < 38f) // disco ball
            {
                // Nine-pixel cells alternate by the parity of their column plus row; for example,
                // x = 40 and y = 50 give 4 + 5 = 9, which is odd, so that pixel gets the darker
                // blue.
                c = (((int)(x / 9f) + (int)(y / 9f)) % 2 == 0) ? new Color(0.92f, 0.92f, 1f) : new Color(0.6f, 0.65f, 0.85f);
                // Texture rows count up from the bottom, so dy > 10 with dx < −10 puts the pink
                // highlight on the ball's upper left.
                if (dx < -10f && dy > 10f) c = new Color(1f, 0.6f, 0.9f);
            }
            if (d >= 38f && d < 41f) c = new Color(1f, 0.3f, 0.75f);
            px[y * 128 + x] = c;
        }
        var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
        // Apply uploads the pixels, and the hide flag stops unused-asset unloading from freeing a
        // texture that is held only by a static field.
        tex.SetPixels32(px); tex.Apply(); tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
        var spr = Sprite.Create(tex, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f), 100f);
        spr.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return spr;
    }
}
