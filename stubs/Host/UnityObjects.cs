// Stand-in for UnityEngine's object model (Object, GameObject, Component, Transform and the
// components the mod adds): not Unity. It keeps a real scene tree with poses and components;
// rendering, physics and lighting only store what they are given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, DontUnloadUnusedAsset = 32, HideAndDontSave = 61 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object
    {
        internal bool _destroyed;
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        public static implicit operator bool(Object o) => !IsNull(o);
        static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        protected virtual void OnDestroyed() { }
        public static void Destroy(Object o) { if (IsNull(o)) return; o._destroyed = true; o.OnDestroyed(); }
        public static void Destroy(Object o, float t) => Destroy(o);
        public static void DestroyImmediate(Object o) => Destroy(o);
        public static void DontDestroyOnLoad(Object o) { var g = o as GameObject ?? (o as Component)?.gameObject; if (g != null) g.Persistent = true; }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<T>().Where(c => c).ToArray();
        public static T Instantiate<T>(T o) where T : Object => o;
        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        internal bool Persistent;
        bool _active = true;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            All.Add(this);
            AddComponent(typeof(Transform));
            foreach (var t in types) AddComponent(t);
        }
        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool v) => _active = v;
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            c._go = this;
            Components.Add(c);
            c.Awake();
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => Components.Where(c => c).OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => Components.FirstOrDefault(c => c && t.IsInstanceOfType(c));
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool inactive = false) =>
            transform.Walk().Where(t => inactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.Components).Where(c => c).OfType<T>().ToArray();
        public static GameObject Find(string name) => All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            g.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: g.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: g.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: g.AddComponent<BoxCollider>(); break;
                default: g.AddComponent<MeshCollider>(); break;
            }
            return g;
        }
        protected override void OnDestroyed()
        {
            All.Remove(this);
            foreach (var c in Components) c._destroyed = true;
            foreach (var t in transform.Children.ToArray()) Destroy(t.gameObject);
            transform.SetParent(null);
        }
        /// <summary>For the host runner: a scene change destroys everything not kept across loads.</summary>
        public static void ResetWorld(bool all = false) { foreach (var g in All.ToArray()) if (all || !g.Persistent) Destroy(g); }
    }

    public class Component : Object
    {
        internal GameObject _go;
        internal virtual void Awake() { }
        public GameObject gameObject => _go;
        public Transform transform => _go.transform;
        public new string name { get => _go.name; set => _go.name = value; }
        public string tag { get => _go.tag; set => _go.tag = value; }
        public T GetComponent<T>() => _go.GetComponent<T>();
        public T GetComponentInChildren<T>() => _go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool inactive = false) => _go.GetComponentsInChildren<T>(inactive);
        public T AddComponent<T>() where T : Component => _go.AddComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && _go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, System.Collections.IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int i) => Children[i];
        public System.Collections.IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
        internal IEnumerable<Transform> Walk() => new[] { this }.Concat(Children.SelectMany(c => c.Walk()));
        public Transform Find(string n)
        {
            var parts = n.Split('/');
            var t = this;
            foreach (var p in parts) { t = t.Children.FirstOrDefault(c => c.name == p); if (t == null) return null; }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }
        public void SetParent(Transform p, bool worldStays = true)
        {
            Vector3 pos = position, sc = lossyScale; Quaternion rot = rotation;
            _parent?.Children.Remove(this);
            _parent = p;
            p?.Children.Add(this);
            if (worldStays)
            {
                position = pos; rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(sc.x / ps.x, sc.y / ps.y, sc.z / ps.z);
            }
        }
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r) { localPosition = p; localRotation = r; }
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(rotation) * (p - position); var s = lossyScale;
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public void LookAt(Vector3 p) => rotation = Quaternion.LookRotation(p - position);
        public void LookAt(Transform t) => LookAt(t.position);
        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);
        public void Rotate(Vector3 e) => Rotate(e.x, e.y, e.z);
        public void Translate(Vector3 d) => position += d;
        public void SetAsLastSibling() { if (_parent == null) return; _parent.Children.Remove(this); _parent.Children.Add(this); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition, offsetMin, offsetMax;
    }
}
