// Stand-in for UnityEngine's object model (Object, GameObject, Component, Transform, rendering, colliders, terrain, textures): keeps state, draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    [Flags] public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }
    public enum TextureFormat { RGBA32 = 4, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, ARGBFloat = 11 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum Space { World, Self }

    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        internal bool Dead;
        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.Dead;
        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b) { bool an = !a, bn = !b; return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        internal virtual void Kill() => Dead = true;
        /// <summary>
        /// Destruction takes effect at once here, so the object already tests as null on the next
        /// line. Unity delays it until after the current Update loop.
        /// </summary>
        public static void Destroy(Object o) { if (o) o.Kill(); }
        public static void Destroy(Object o, float t) => Time.Doomed.Add((o, Time.time + t));
        public static void DestroyImmediate(Object o) => Destroy(o);
        public static void DontDestroyOnLoad(Object o) { var g = o as GameObject ?? (o as Component)?.gameObject; if (g) g.transform.root.gameObject.Keep = true; }
        public static T FindObjectOfType<T>() where T : Object { var a = FindObjectsOfType<T>(); return a.Length > 0 ? a[0] : null; }
        /// <summary>
        /// Only components are collected here, so asking for GameObject gives an empty array, while
        /// Unity returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var l = new List<T>();
            foreach (var g in GameObject.World)
                if (g.activeInHierarchy) foreach (var c in g.Comps) if (c is T t) l.Add(t);
            return l.ToArray();
        }
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> World = new();
        internal readonly List<Component> Comps = new();
        internal bool Keep;
        static Material _default;
        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Comps.Add(transform);
            World.Add(this);
            foreach (var t in components) AddComponent(t);
        }
        public void SetActive(bool on) => activeSelf = on;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform) || t == typeof(RectTransform) && transform is RectTransform) return transform;
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            if (c is RectTransform rt)
            {
                // A RectTransform takes the place of the plain Transform.
                rt.Take(transform);
                Comps[Comps.IndexOf(transform)] = rt;
                transform = rt;
                return rt;
            }
            Comps.Add(c);
            return c;
        }
        public T GetComponent<T>() { foreach (var c in Comps) if (c is T t) return t; return default; }
        public T GetComponentInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(l, includeInactive, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(l, includeInactive, false); return l.ToArray(); }
        void Collect<T>(List<T> l, bool all, bool one)
        {
            if (!all && !activeInHierarchy) return;
            foreach (var c in Comps) if (c is T t) { l.Add(t); if (one) return; }
            foreach (var k in transform.Kids) { k.gameObject.Collect(l, all, one); if (one && l.Count > 0) return; }
        }
        /// <summary>
        /// A name containing '/' is compared as a whole here, while Unity follows it as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => World.Find(g => g.name == name && g.activeInHierarchy);
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            // The primitive's mesh is named but has no vertices or triangles, unlike Unity, which
            // builds real geometry for each primitive.
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            g.AddComponent<MeshRenderer>().sharedMaterial = _default ??= new Material(Shader.Find("Standard")) { name = "Default-Material" };
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) g.AddComponent<CapsuleCollider>();
            else g.AddComponent<MeshCollider>();
            return g;
        }
        internal override void Kill()
        {
            Dead = true;
            foreach (var k in transform.Kids.ToArray()) k.gameObject.Kill();
            foreach (var c in Comps) c.Dead = true;
            transform.parent?.Kids.Remove(transform);
            World.Remove(this);
        }
        /// For the host runner: a scene change destroys every GameObject not kept across loads
        /// (all of them when asked) and forgets the main camera.
        public static void ResetWorld(bool all = false)
        {
            foreach (var g in World.ToArray()) if (g && (all || !g.transform.root.gameObject.Keep)) g.Kill();
            Camera.main = null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        internal override void Kill()
        {
            if (this is Transform) return;   // Unity refuses to destroy a Transform
            Dead = true;
            gameObject.Comps.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> Kids = new();
        Transform _p;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => _p; set => SetParent(value); }
        internal void Take(Transform o)
        {
            localPosition = o.localPosition; localRotation = o.localRotation; localScale = o.localScale; _p = o._p;
            if (_p != null) _p.Kids[_p.Kids.IndexOf(o)] = this;
            Kids.AddRange(o.Kids);
            foreach (var k in Kids) k._p = this;
            o.Dead = true;
        }
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            _p?.Kids.Remove(this);
            _p = p;
            p?.Kids.Add(this);
            if (!worldPositionStays) return;
            position = wp; rotation = wr;
            var ps = p != null ? p.lossyScale : Vector3.one;
            localScale = new Vector3(ws.x / ps.x, ws.y / ps.y, ws.z / ps.z);
        }
        public Vector3 position { get => _p == null ? localPosition : _p.TransformPoint(localPosition); set => localPosition = _p == null ? value : _p.InverseTransformPoint(value); }
        public Quaternion rotation { get => _p == null ? localRotation : _p.rotation * localRotation; set => localRotation = _p == null ? value : Quaternion.Inverse(_p.rotation) * value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _p == null ? localScale : Vector3.Scale(_p.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Transform root => _p == null ? this : _p.root;
        public int childCount => Kids.Count;
        public Transform GetChild(int i) => Kids[i];
        public bool IsChildOf(Transform p) => this == p || _p != null && _p.IsChildOf(p);
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Vector3 TransformPoint(Vector3 p) { var v = localPosition + localRotation * Vector3.Scale(localScale, p); return _p == null ? v : _p.TransformPoint(v); }
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            var v = Quaternion.Inverse(localRotation) * ((_p == null ? w : _p.InverseTransformPoint(w)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position);
        public void Rotate(Vector3 euler, Space space = Space.Self)
        {
            if (space == Space.Self) localRotation *= Quaternion.Euler(euler);
            else rotation = Quaternion.Euler(euler) * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        // Child by name, or a path "a/b" of names.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var n in path.Split('/')) { t = t.Kids.Find(k => k.name == n); if (t == null) return null; }
            return t;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y)); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y));
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y); }
        }
    }

    public sealed class Camera : Behaviour
    {
        static Camera _main;
        public float fieldOfView { get; set; } = 60f;
        // The camera set here, else the first enabled one tagged MainCamera.
        public static Camera main
        {
            get
            {
                if (_main) return _main;
                foreach (var g in GameObject.World)
                    if (g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
            // Unity's Camera.main has no setter. Here a camera set this way is returned while it
            // is alive, ahead of any tagged camera, until ResetWorld clears it.
            set => _main = value;
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> All = new();
        /// <summary>
        /// An unknown name creates and caches a new shader here, where Unity returns null.
        /// </summary>
        public static Shader Find(string name) { if (!All.TryGetValue(name, out var s)) All[name] = s = new Shader { name = name }; return s; }
    }

    public class Material : Object
    {
        Dictionary<string, object> P = new();
        HashSet<string> K = new();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Material(Shader s) { shader = s; name = s?.name ?? ""; P["_Color"] = Color.white; }
        public Material(Material m) { shader = m.shader; name = m.name; P = new(m.P); K = new(m.K); renderQueue = m.renderQueue; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => P.TryGetValue("_MainTex", out var t) ? (Texture)t : null; set => P["_MainTex"] = value; }
        public void SetColor(string n, Color c) => P[n] = c;
        public Color GetColor(string n) => P.TryGetValue(n, out var c) ? (Color)c : default;
        public void SetFloat(string n, float f) => P[n] = f;
        public float GetFloat(string n) => P.TryGetValue(n, out var f) ? (float)f : 0f;
        public void EnableKeyword(string k) => K.Add(k);
        public void DisableKeyword(string k) => K.Remove(k);
        public bool IsKeywordEnabled(string k) => K.Contains(k);
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> P = new();
        public void SetColor(string n, Color c) => P[n] = c;
        public Color GetColor(string n) => P.TryGetValue(n, out var c) ? (Color)c : default;
        public void SetFloat(string n, float f) => P[n] = f;
        public float GetFloat(string n) => P.TryGetValue(n, out var f) ? (float)f : 0f;
        public void Clear() => P.Clear();
    }

    public class Renderer : Component
    {
        bool _own;
        Dictionary<string, object> _block = new();
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        // First access gives this renderer its own copy, as Unity does.
        public Material material
        {
            // The copy keeps the shared material's name, while Unity's copy has " (Instance)"
            // appended to it.
            get { if (!_own && sharedMaterial) { sharedMaterial = new Material(sharedMaterial); _own = true; } return sharedMaterial; }
            set { sharedMaterial = value; _own = true; }
        }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public void SetPropertyBlock(MaterialPropertyBlock b) => _block = new(b.P);
        public void GetPropertyBlock(MaterialPropertyBlock b) => b.P = new(_block);
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Reading mesh returns the shared mesh itself here. Unity instead gives the filter its own
        /// copy on first access, as it does with Renderer.material.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public sealed class Mesh : Object
    {
        public IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        // Nothing is drawn, so normals and bounds are left as given.
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class Texture : Object
    {
        internal Color[] Px;
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; }
        public Texture2D(int w, int h) : this(w, h, TextureFormat.RGBA32, true) { }
        public Texture2D(int w, int h, TextureFormat f, bool mipChain, bool linear = false) { width = w; height = h; format = f; Px = new Color[w * h]; }
        public void SetPixels32(Color32[] c) { for (int i = 0; i < c.Length && i < Px.Length; i++) Px[i] = c[i]; }
        public void SetPixels(Color[] c) => Array.Copy(c, Px, Math.Min(c.Length, Px.Length));
        public Color[] GetPixels() => (Color[])Px.Clone();
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        // Copies from RenderTexture.active, row 0 at the bottom.
        public void ReadPixels(Rect src, int dx, int dy)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            for (int y = 0; y < (int)src.height; y++)
                for (int x = 0; x < (int)src.width; x++)
                {
                    int sx = (int)src.x + x, sy = (int)src.y + y, tx = dx + x, ty = dy + y;
                    if (sx < rt.width && sy < rt.height && tx < width && ty < height) Px[ty * width + tx] = rt.Px[sy * rt.width + sx];
                }
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int w, int h, int depth, RenderTextureFormat f, RenderTextureReadWrite rw) => new() { width = w, height = h, Px = new Color[w * h] };
        public static void ReleaseTemporary(RenderTexture rt) => Destroy(rt);
    }

    public static class Graphics
    {
        /// <summary>
        /// Pixels are copied by index with no scaling, so when the widths differ the rows land out
        /// of line. Unity scales the source to fill the destination.
        /// </summary>
        public static void Blit(Texture src, RenderTexture dst) => Array.Copy(src.Px, dst.Px, Math.Min(src.Px.Length, dst.Px.Length));
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float pixelsPerUnit) => new() { texture = t, rect = r, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody { get { for (var t = transform; t != null; t = t.parent) if (t.GetComponent<Rigidbody>() is Rigidbody r) return r; return null; } }
    }
    public sealed class BoxCollider : Collider { public Vector3 center { get; set; } public Vector3 size { get; set; } = Vector3.one; }
    public sealed class SphereCollider : Collider { public Vector3 center { get; set; } public float radius { get; set; } = 0.5f; }
    public sealed class CapsuleCollider : Collider { public Vector3 center { get; set; } public float radius { get; set; } = 0.5f; public float height { get; set; } = 2f; }
    public sealed class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }
    public sealed class Rigidbody : Component { public bool isKinematic { get; set; } }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        // Rays are tested against enabled BoxColliders only (slab test in the box's own space).
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 dir, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            dir = dir.normalized;
            foreach (var g in GameObject.World)
            {
                if (!g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
                foreach (var c in g.Comps)
                {
                    if (c is not BoxCollider b || !b.enabled || b.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                    Vector3 o = g.transform.InverseTransformPoint(origin) - b.center, d = g.transform.InverseTransformPoint(origin + dir) - (o + b.center);
                    float t0 = 0f, t1 = maxDistance;
                    for (int i = 0; i < 3 && t0 <= t1; i++)
                    {
                        float h = b.size[i] * 0.5f;
                        if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < -h || o[i] > h) t1 = -1f; continue; }
                        float a = (-h - o[i]) / d[i], e = (h - o[i]) / d[i];
                        t0 = Mathf.Max(t0, Mathf.Min(a, e)); t1 = Mathf.Min(t1, Mathf.Max(a, e));
                    }
                    // A ray that starts inside a box hits it at distance 0 here, while Unity does
                    // not report colliders that contain the ray's origin.
                    if (t0 <= t1) hits.Add(new RaycastHit { point = origin + dir * t0, distance = t0, collider = b });
                }
            }
            return hits.ToArray();
        }
    }

    public sealed class TerrainData : Object { public Vector3 size { get; set; } = new(1000f, 600f, 1000f); }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public static Terrain[] activeTerrains => Array.FindAll(FindObjectsOfType<Terrain>(), t => t.enabled);
        // Flat stand-in terrain: the surface is at the terrain's own height.
        public float SampleHeight(Vector3 p) => 0f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
}
