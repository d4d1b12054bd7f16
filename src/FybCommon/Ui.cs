/*
 * Immediate-mode GUI helpers built on cached state. Capture runs first in each OnGUI pass and
 * stores the mouse in GUI coordinates plus a pending click. Hover and Click read that cache, and
 * Click consumes the click. Fill draws flat colour through cached styles with 2x2 textures, Frame
 * draws four Fill strips, and Text reuses one label style per size, anchor, bold and wrap. Button
 * layers Fill, Frame and Text, then asks Click.
 */
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace FybCommon
{
    /// <summary>
    /// Mouse state is read once per frame, up front in OnGUI, then everything asks
    /// the cached answer.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// GUI coordinates, origin top-left.
        /// </summary>
        private static Vector2 _mouse;
        private static bool _click;
        /// <summary>
        /// Frame of the latest press.
        /// </summary>
        private static int _clickFrame = -1;

        /// <summary>
        /// Once per frame, first thing, before anything's drawn. If the legacy Input
        /// class throws, the Input System's mouse is read instead.
        /// </summary>
        public static void Capture()
        {
            var p = default(Vector2);
            bool got = false;
            // On failure, the Input System mouse is tried; if both fail, the position stays zero.
            try { p = Input.mousePosition; got = true; } catch { }
            if (!got)
            {
                try
                {
                    var m = UnityEngine.InputSystem.Mouse.current;
                    if (m != null) p = m.position.ReadValue();
                }
                catch { }
            }
            // Screen input has its origin bottom-left and GUI top-left, hence the flip.
            _mouse = new Vector2(p.x, Screen.height - p.y);
            // An unconsumed press stays pending one extra frame. Example: pressed at frame 100, it
            // stays set through frame 101 and is cleared by Capture in frame 102. A later pass in the
            // frame of the press does not set it again once a Click has consumed it.
            if (Keys.MouseDown(0) && _clickFrame != Time.frameCount)
            {
                _click = true;
                _clickFrame = Time.frameCount;
            }
            else if (_click && Time.frameCount - _clickFrame > 1)
            {
                _click = false;
            }
        }

        public static bool Hover(Rect r) => r.Contains(_mouse);

        public static bool Click(Rect r)
        {
            if (!_click || !r.Contains(_mouse)) return false;
            _click = false;                // one consumer, this frame
            return true;
        }

        // Solid-coloured GUIStyles, one per distinct colour, drawn as an empty label.
        // Callers come and go, so this can't grow forever: over the cap it's reset
        // (the old textures are destroyed so nothing leaks).
        private static readonly Dictionary<int, GUIStyle> Solid = new Dictionary<int, GUIStyle>();
        /// <summary>
        /// Each channel is clamped and rounded to a byte, and the bytes are packed into the key.
        /// Example: (0.5, 0, 0, 1) gives r8 = (int)(127.5 + 0.5) = 128, and colours that round
        /// alike share one style.
        /// </summary>
        private static GUIStyle SolidStyle(Color c)
        {
            int r8 = (int)(Math.Clamp(c.r, 0f, 1f) * 255f + 0.5f);
            int g8 = (int)(Math.Clamp(c.g, 0f, 1f) * 255f + 0.5f);
            int b8 = (int)(Math.Clamp(c.b, 0f, 1f) * 255f + 0.5f);
            int a8 = (int)(Math.Clamp(c.a, 0f, 1f) * 255f + 0.5f);
            int key = (r8 << 24) | (g8 << 16) | (b8 << 8) | a8;
            if (Solid.TryGetValue(key, out var cached) && cached != null &&
                cached.normal.background != null)
                return cached;             // reused if possible
            // Once more than 600 styles exist, every texture is destroyed and the cache starts
            // over.
            if (Solid.Count > 600)
            {
                foreach (var old in Solid.Values)
                    if (old != null && old.normal.background != null)
                        UnityEngine.Object.Destroy(old.normal.background);
                Solid.Clear();                 // rebuilt for the live UI
            }
            // DontUnloadUnusedAsset keeps Resources.UnloadUnusedAssets from unloading a texture
            // still held in the cache.
            var t = new Texture2D(2, 2, TextureFormat.RGBA32, false) { hideFlags = HideFlags.DontUnloadUnusedAsset };
            var p = new Il2CppStructArray<Color32>(4);
            var px = new Color32((byte)r8, (byte)g8, (byte)b8, (byte)a8);
            p[0] = px; p[1] = px; p[2] = px; p[3] = px;
            t.SetPixels32(p);
            t.Apply();
            var s = new GUIStyle
            {
                normal = { background = t },
                border = new RectOffset(0, 0, 0, 0),
                padding = new RectOffset(0, 0, 0, 0),
                margin = new RectOffset(0, 0, 0, 0),
            };
            Solid[key] = s;
            return s;
        }

        public static void Fill(Rect r, Color c)
        {
            // Alpha at or below 0.003 draws nothing and creates no style.
            if (c.a <= 0.003f) return;
            GUI.Label(r, "", SolidStyle(c));
        }

        /// <summary>
        /// Four strips of thickness t inside r; the corners are painted twice.
        /// </summary>
        public static void Frame(Rect r, Color c, float t = 2f)
        {
            Fill(new Rect(r.x, r.y, r.width, t), c);
            Fill(new Rect(r.x, r.yMax - t, r.width, t), c);
            Fill(new Rect(r.x, r.y, t, r.height), c);
            Fill(new Rect(r.xMax - t, r.y, t, r.height), c);
        }

        private static readonly Dictionary<int, GUIStyle> Styles = new Dictionary<int, GUIStyle>();

        public static void Text(Rect r, string s, int size, Color c,
                                TextAnchor a = TextAnchor.MiddleCenter, bool bold = true,
                                bool wrap = true)
        {
            // TextAnchor values run 0–8, so anchor, bold and wrap together stay below 64 and sizes
            // never collide. Example: size 17, MiddleCenter (4), bold, wrap gives 1088 + 16 + 2 +
            // 1 = 1107.
            int key = size * 64 + (int)a * 4 + (bold ? 2 : 0) + (wrap ? 1 : 0);
            if (!Styles.TryGetValue(key, out var style) || style == null)
            {
                // own copy of the label style per size/anchor/bold/wrap; GUI.skin.label stays untouched
                style = new GUIStyle(GUI.skin.label)
                {
                    fontSize = size,
                    alignment = a,
                    fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
                    wordWrap = wrap,
                };
                Styles[key] = style;
            }
            // The colour is set on every call because one style serves every caller with the same
            // key.
            style.normal.textColor = c;
            GUI.Label(r, s ?? "", style);
        }

        /// true exactly on the frame it's clicked
        public static bool Button(Rect r, string label, bool enabled = true,
                                  bool selected = false, int size = 17)
        {
            // A disabled button ignores hover, and the return line keeps it from consuming clicks.
            bool over = enabled && Hover(r);
            Fill(r, !enabled ? new Color(0.18f, 0.18f, 0.20f, 0.9f) :
                    selected ? new Color(0.85f, 0.65f, 0.20f, 0.97f) :
                    over    ? new Color(0.36f, 0.32f, 0.46f, 0.97f) :
                               new Color(0.24f, 0.22f, 0.30f, 0.95f));
            Frame(r, enabled ? new Color(1f, 1f, 1f, over ? 0.55f : 0.25f)
                             : new Color(1f, 1f, 1f, 0.08f));
            Text(r, label, size, !enabled ? new Color(0.5f, 0.5f, 0.55f) :
                                  selected ? Color.black : Color.white);
            return enabled && Click(r);
        }
    }
}
