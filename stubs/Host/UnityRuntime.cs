// Stand-in for UnityEngine's runtime services (Time, Input, Screen, GUI, audio, scenes, events, UI, Input System mouse, navmesh), driven by the host runner.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }
    public enum CursorLockMode { None, Locked, Confined }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    /// Clock driven by the runner: Step(dt) is one frame.
    public static class Time
    {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime, realtimeSinceStartup;
        public static int frameCount;
        internal static readonly List<(Object o, float at)> Doomed = new();
        public static void Step(float dt)
        {
            frameCount++;
            deltaTime = unscaledDeltaTime = dt;
            time += dt; unscaledTime += dt; realtimeSinceStartup += dt;
            AudioSource.Advance(dt);
            foreach (var d in Doomed.ToArray()) if (d.at <= time) { Doomed.Remove(d); Object.Destroy(d.o); }
        }
        public static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f; frameCount = 0; Doomed.Clear(); }
    }

    /// Keys and mouse buttons (Mouse0 + n) set by the runner; "down"/"up" last until EndFrame.
    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new(), Down = new(), Up = new(), Clicked = new();
        public static Vector3 mousePosition;
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => Up.Contains(k);
        public static bool GetMouseButton(int b) => Held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => Down.Contains(KeyCode.Mouse0 + b);
        public static void Press(KeyCode k) { Held.Add(k); Down.Add(k); }
        public static void Hold(KeyCode k) => Held.Add(k);
        public static void Release(KeyCode k) { if (Held.Remove(k)) Up.Add(k); }
        // Button down this frame at that screen position (origin bottom-left), released at EndFrame.
        public static void Click(int button, Vector2 screenPos) { mousePosition = screenPos; Press(KeyCode.Mouse0 + button); Clicked.Add(KeyCode.Mouse0 + button); }
        public static void EndFrame()
        {
            Down.Clear(); Up.Clear();
            foreach (var k in Clicked) Release(k);
            Clicked.Clear();
        }
        public static void Reset() { Held.Clear(); Down.Clear(); Up.Clear(); Clicked.Clear(); mousePosition = default; }
    }

    public static class Screen { public static int width = 1920, height = 1080; }
    public static class Cursor { public static CursorLockMode lockState; public static bool visible = true; }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
    public sealed class GUIStyleState { public Texture2D background; public Color textColor = Color.black; }
    public sealed class GUIStyle
    {
        public GUIStyleState normal = new();
        public RectOffset border = new(), padding = new(), margin = new();
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool wordWrap;
        public GUIStyle() { }
        public GUIStyle(GUIStyle o)
        {
            normal = new GUIStyleState { background = o.normal.background, textColor = o.normal.textColor };
            border = o.border; padding = o.padding; margin = o.margin;
            fontSize = o.fontSize; alignment = o.alignment; fontStyle = o.fontStyle; wordWrap = o.wordWrap;
        }
    }
    public sealed class GUISkin
    {
        public GUIStyle label = new() { normal = { textColor = Color.white }, wordWrap = true };
        public GUIStyle box = new() { normal = { textColor = Color.white }, alignment = TextAnchor.UpperCenter };
    }

    /// Immediate-mode GUI: every call is recorded in Drawn (the runner clears it before each OnGUI pass).
    public static class GUI
    {
        public sealed class Drawing { public string Kind, Text; public Rect Rect; public GUIStyle Style; public Color Color; }
        public static readonly List<Drawing> Drawn = new();
        public static Color color = Color.white;
        public static GUISkin skin = new();
        static void Rec(string kind, Rect r, string text, GUIStyle s) => Drawn.Add(new Drawing { Kind = kind, Rect = r, Text = text, Style = s, Color = color });
        public static void Label(Rect r, string text) => Rec("Label", r, text, skin.label);
        public static void Label(Rect r, string text, GUIStyle s) => Rec("Label", r, text, s);
        public static void Box(Rect r, string text) => Rec("Box", r, text, skin.box);
    }

    public sealed class AudioClip : Object
    {
        float[] _d;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _d = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offsetSamples) { int o = offsetSamples * channels; Array.Copy(data, 0, _d, o, Math.Max(0, Math.Min(data.Length, _d.Length - o))); return true; }
        public bool GetData(float[] data, int offsetSamples) { int o = offsetSamples * channels; Array.Copy(_d, o, data, 0, Math.Max(0, Math.Min(data.Length, _d.Length - o))); return true; }
    }

    /// Plays nothing: while playing, time runs with Time.Step, wrapping when looping, stopping at the end otherwise.
    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> Playing = new();
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying => this && Playing.Contains(this);
        public void Play() { if (clip && !Playing.Contains(this)) Playing.Add(this); }
        public void Stop() { Playing.Remove(this); time = 0f; }
        public void Pause() => Playing.Remove(this);
        internal static void Advance(float dt)
        {
            foreach (var s in Playing.ToArray())
            {
                if (!s || !s.clip) { Playing.Remove(s); continue; }
                float len = s.clip.length;
                s.time += dt;
                if (s.time < len) continue;
                if (s.loop && len > 0f) s.time %= len; else s.Stop();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; public int buildIndex; }

    public static class SceneManager
    {
        static readonly List<string> Seen = new();
        static Scene _active = new() { name = "", buildIndex = -1 };
        public static Scene GetActiveScene() => _active;
        /// Destroys every root object not kept by DontDestroyOnLoad; build indices follow first-load order.
        public static void LoadScene(string name)
        {
            foreach (var g in GameObject.World.ToArray()) if (g && g.transform.parent == null && !g.Keep) Object.Destroy(g);
            if (!Seen.Contains(name)) Seen.Add(name);
            _active = new Scene { name = name, buildIndex = Seen.IndexOf(name) };
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> _l = new();
        public void AddListener(UnityAction a) => _l.Add(a);
        public void RemoveListener(UnityAction a) => _l.Remove(a);
        public void Invoke() { foreach (var a in _l.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _l = new();
        public void AddListener(UnityAction<T0> a) => _l.Add(a);
        public void RemoveListener(UnityAction<T0> a) => _l.Remove(a);
        public void Invoke(T0 arg) { foreach (var a in _l.ToArray()) a(arg); }
    }
}

namespace UnityEngine.UI
{
    public enum HorizontalWrapMode { Wrap, Overflow }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
    }
    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public bool supportRichText { get; set; } = true;
    }
    public class Image : Graphic { }
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new();
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class Mouse
    {
        public static Mouse current { get; } = new();
        public Controls.Vector2Control position { get; } = new();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class Vector2Control { public Vector2 ReadValue() => Input.mousePosition; }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit { public Vector3 position; public float distance; public bool hit; }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        // The stand-in navmesh is the surface of the active terrains.
        public static bool SamplePosition(Vector3 p, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            foreach (var t in Terrain.activeTerrains)
            {
                Vector3 o = t.transform.position, s = t.terrainData != null ? t.terrainData.size : Vector3.zero;
                if (p.x < o.x || p.x > o.x + s.x || p.z < o.z || p.z > o.z + s.z) continue;
                var q = new Vector3(p.x, t.SampleHeight(p) + o.y, p.z);
                float d = Mathf.Abs(q.y - p.y);
                if (d <= maxDistance && (!hit.hit || d < hit.distance)) hit = new NavMeshHit { position = q, distance = d, hit = true };
            }
            return hit.hit;
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public Vector3 destination { get; set; }
        public bool SetDestination(Vector3 target) { destination = target; return true; }
        public bool Warp(Vector3 p) { transform.position = p; return true; }
    }
}
