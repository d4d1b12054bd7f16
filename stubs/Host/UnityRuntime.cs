// Stand-in for the rest of UnityEngine the mod touches (time, input, screen, cursor, camera,
// scenes, IMGUI, rendering, audio, physics, terrain, navmesh, uGUI, events, Input System): not
// Unity. Time and Input are driven from outside; draws are recorded; the rest stores what it's given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time, deltaTime = 1f / 30f, unscaledTime, unscaledDeltaTime = 1f / 30f, realtimeSinceStartup, timeScale = 1f;
        public static int frameCount;
        /// <summary>Objects given to Destroy(o, t), gone once their time comes.</summary>
        internal static readonly List<(Object o, float at)> Doomed = new List<(Object, float)>();
        /// <summary>For the host runner: one frame of dt seconds, playing audio included.</summary>
        public static void Step(float dt)
        {
            deltaTime = unscaledDeltaTime = dt;
            time += dt; unscaledTime += dt; realtimeSinceStartup += dt; frameCount++;
            AudioSource.Advance(dt);
            foreach (var d in Doomed.ToArray()) if (time >= d.at) { Doomed.Remove(d); Object.Destroy(d.o); }
        }
    }

    public enum KeyCode
    {
        None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Equals = 61,
        LeftBracket = 91, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>(), Up = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => Up.Contains(k);
        public static bool GetMouseButton(int b) => Held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => Down.Contains(KeyCode.Mouse0 + b);
        /// <summary>Driver: k goes down this frame and stays held until released.</summary>
        public static void Press(KeyCode k) { Down.Add(k); Held.Add(k); }
        public static void Hold(KeyCode k) => Held.Add(k);
        public static void Release(KeyCode k) { if (Held.Remove(k)) Up.Add(k); }
        /// <summary>Driver: a mouse click this frame at a screen position (origin bottom-left).</summary>
        public static void Click(int button, Vector2 screen) { mousePosition = screen; Down.Add(KeyCode.Mouse0 + button); Up.Add(KeyCode.Mouse0 + button); }
        public static void EndFrame() { Down.Clear(); Up.Clear(); }
        public static void Reset() { EndFrame(); Held.Clear(); }
    }

    public static class Screen { public static int width = 1920, height = 1080; }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor { public static CursorLockMode lockState = CursorLockMode.Locked; public static bool visible; }
    public static class Application { public static bool isPlaying = true; public static string persistentDataPath = "."; }
    public static class Debug { public static void Log(object o) => Console.WriteLine(o); }
    public static class Resources { public static void UnloadUnusedAssets() { } }

    // === IMGUI: every draw is recorded for the host runner's "gui" command and the tests ===
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public class RectOffset { public int left, right, top, bottom; public RectOffset() { } public RectOffset(int l, int r, int t, int b) { left = l; right = r; top = t; bottom = b; } }
    public class GUIStyleState { public Texture2D background; public Color textColor = Color.white; }
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public RectOffset border = new RectOffset(), padding = new RectOffset(), margin = new RectOffset();
        public int fontSize; public FontStyle fontStyle; public TextAnchor alignment; public bool wordWrap, richText; public TextClipping clipping;
        public GUIStyle() { }
        /// <summary>
        /// Unity's copy constructor copies every setting of the style. Here only font size, font
        /// style, alignment, word wrap and the normal text color carry over, while backgrounds,
        /// offsets, rich text, clipping and the hover and active states start fresh.
        /// </summary>
        public GUIStyle(GUIStyle o) { fontSize = o.fontSize; fontStyle = o.fontStyle; alignment = o.alignment; wordWrap = o.wordWrap; normal.textColor = o.normal.textColor; }
    }
    public class GUISkin { public GUIStyle label = new GUIStyle(), box = new GUIStyle(), button = new GUIStyle(); }
    public static class GUI
    {
        public struct Drawing { public string Kind; public Rect Rect; public string Text; public Color Color; public override string ToString() => $"{Kind} {Rect}: {Text}"; }
        public static readonly List<Drawing> Drawn = new List<Drawing>();
        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static int depth;
        public static void Label(Rect r, string text, GUIStyle s = null) => Drawn.Add(new Drawing { Kind = "Label", Rect = r, Text = text, Color = s?.normal.background != null ? s.normal.background.GetPixels()[0] : s?.normal.textColor ?? color });
        public static void Box(Rect r, string text) => Drawn.Add(new Drawing { Kind = "Box", Rect = r, Text = text, Color = color });
    }

    // === Audio: clips hold their samples; a playing source's time advances with Time.Step ===
    public class AudioClip : Object
    {
        float[] _data;
        public int samples, channels, frequency;
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        public bool SetData(float[] d, int offset) { Array.Copy(d, 0, _data, offset * channels, Math.Min(d.Length, _data.Length - offset * channels)); return true; }
        public bool GetData(float[] d, int offset) { Array.Copy(_data, offset * channels, d, 0, Math.Min(d.Length, _data.Length - offset * channels)); return true; }
    }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> Playing = new List<AudioSource>();
        public AudioClip clip; public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, time, dopplerLevel = 1f, spread;
        public bool loop, playOnAwake = true, mute; public int priority = 128; public AudioRolloffMode rolloffMode;
        public bool isPlaying => Playing.Contains(this);
        public void Play() { time = 0f; if (!isPlaying) Playing.Add(this); }
        public void Stop() { Playing.Remove(this); time = 0f; }
        public void Pause() => Playing.Remove(this);
        internal static void Advance(float dt)
        {
            foreach (var s in Playing.ToArray())
            {
                if (!s || s.clip == null || s.clip.length <= 0f) { Playing.Remove(s); continue; }
                s.time += dt * s.pitch;
                if (s.time >= s.clip.length) { if (s.loop) s.time %= s.clip.length; else s.Stop(); }
            }
        }
    }

}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; public int buildIndex; public bool isLoaded => name != null; }
    public static class SceneManager
    {
        static Scene _active = new Scene { name = "Menu", buildIndex = 0 };
        public static Scene GetActiveScene() => _active;
        /// <summary>Driver: makes the scene active; objects not kept across loads go.</summary>
        public static void LoadScene(string name) { GameObject.ResetWorld(); _active = new Scene { name = name, buildIndex = name == "Main" ? 1 : 0 }; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T a);
    public class UnityEvent
    {
        readonly List<UnityAction> _l = new List<UnityAction>();
        public void AddListener(UnityAction a) => _l.Add(a);
        public void RemoveListener(UnityAction a) => _l.Remove(a);
        public void RemoveAllListeners() => _l.Clear();
        public void Invoke() { foreach (var a in _l.ToArray()) a(); }
    }
    public class UnityEvent<T>
    {
        readonly List<UnityAction<T>> _l = new List<UnityAction<T>>();
        public void AddListener(UnityAction<T> a) => _l.Add(a);
        public void RemoveListener(UnityAction<T> a) => _l.Remove(a);
        public void Invoke(T v) { foreach (var a in _l.ToArray()) a(v); }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit { public Vector3 position; public bool hit; }
    /// <summary>The whole flat world counts as walkable here.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>
        /// hit.hit is set to true even when the call returns false because p lies more than range
        /// above or below y = 0, whereas in Unity hit.hit matches the result. For p = (3, 2, 5) and
        /// range 1 the call returns false, with position (3, 0, 5).
        /// </summary>
        public static bool SamplePosition(Vector3 p, out NavMeshHit hit, float range, int mask) { hit = new NavMeshHit { position = new Vector3(p.x, 0f, p.z), hit = true }; return Math.Abs(p.y) <= range; }
    }
    /// <summary>Walks straight to its destination at its speed, stepped by the host runner.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance, radius = 0.5f, angularSpeed = 120f, acceleration = 8f;
        public bool isStopped, updateRotation = true, updatePosition = true, autoBraking = true;
        public Vector3 destination { get; set; }
        public bool hasPath { get; private set; }
        public bool isOnNavMesh => enabled;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, destination) : 0f;
        public Vector3 velocity { get; set; }
        public bool SetDestination(Vector3 d) { destination = d; hasPath = true; return true; }
        public void ResetPath() => hasPath = false;
        public bool Warp(Vector3 p) { transform.position = p; hasPath = false; return true; }
        public static void StepAll(float dt)
        {
            foreach (var a in Object.FindObjectsOfType<NavMeshAgent>())
            {
                if (!a.enabled || !a.hasPath || a.isStopped) continue;
                var p = a.transform.position;
                var n = Vector3.MoveTowards(p, a.destination, a.speed * dt);
                if (a.updateRotation && (n - p).sqrMagnitude > 1e-6f) a.transform.rotation = Quaternion.LookRotation(new Vector3(n.x - p.x, 0f, n.z - p.z));
                // velocity is left as it was set, unlike Unity's agent, whose velocity follows its
                // movement.
                a.transform.position = n;
                if (Vector3.Distance(n, a.destination) <= Math.Max(a.stoppingDistance, 0.05f)) a.hasPath = false;
            }
        }
    }
    public class NavMeshObstacle : Behaviour { public bool carving; public Vector3 size, center; }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; public bool raycastTarget = true; public RectTransform rectTransform => transform as RectTransform; }
    public class Image : Graphic { public Sprite sprite; }
    public class Text : Graphic { public string text = ""; public int fontSize = 14; public TextAnchor alignment; public FontStyle fontStyle; public HorizontalWrapMode horizontalOverflow; public bool supportRichText; }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public class Button : Behaviour { public Events.UnityEvent onClick = new Events.UnityEvent(); public bool interactable = true; }
    public class LayoutElement : Behaviour { public float minHeight, preferredHeight, minWidth, preferredWidth, flexibleHeight, flexibleWidth; }
}

namespace UnityEngine.InputSystem
{
    public class Vector2Control { public Vector2 ReadValue() => Input.mousePosition; }
    public class Mouse { public static Mouse current => new Mouse(); public Vector2Control position = new Vector2Control(); }
}
