/*
 * The family's shared helper API: save-cycle events from the game's load/save/leave signals,
 * per-save data in "<save folder>/<id>.json", input, drawing through Ui, menus, notifications,
 * lobby state and requests, areas registered for the other mods, the shared food truck, and
 * cached materials and primitive parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using S1API.GameTime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace FybCommon
{
    /// <summary>
    /// Holds one mod's state in static fields. Init must run first: it sets the id that names the
    /// preferences category, the save file and the lobby keys, and it wires the load, leave and
    /// save signals.
    /// </summary>
    internal static class FortifyApi
    {
        /// <summary>
        /// The per-save JSON has two parts: a string map and a list of event lines.
        /// System.Text.Json fills it through the public properties.
        /// </summary>
        private sealed class SaveFile
        {
            public Dictionary<string, string> Data { get; set; } = new();
            public List<string> Events { get; set; } = new();
        }

        private static MelonMod _mod;
        private static string _id = "", _prefix = "";
        private static MelonPreferences_Entry<bool> _dev;
        private static MelonPreferences_Entry<KeyCode> _use;
        private static SaveFile _save = new();

        /// <summary>
        /// AfterLoad fires once the data has been read and DataReady is true. BeforeSave fires
        /// before the write, so handlers can still SetData. Unloaded fires while the old data is
        /// still present.
        /// </summary>
        public static event Action AfterLoad, BeforeSave, Unloaded;
        public static bool DataReady { get; private set; }

        public static void Init(MelonMod mod, string id, string title, string prefix)
        {
            _mod = mod; _id = id; _prefix = prefix;
            var cat = MelonPreferences.GetCategory(id) ?? MelonPreferences.CreateCategory(id, title);
            _dev = cat.CreateEntry("DevKeys", false, "Developer keys");
            _use = cat.CreateEntry("UseKey", KeyCode.E, "Use key");
            var load = Singleton<LoadManager>.Instance;
            load.onLoadComplete.AddListener((UnityAction)Loaded);
            load.onPreSceneChange.AddListener((UnityAction)Leaving);
            Singleton<SaveManager>.Instance.onSaveStart.AddListener((UnityAction)Saving);
        }

        private static string SavePath()
        {
            // With no loaded game folder this gives null, and both loading and saving then skip
            // the file.
            string dir = Singleton<LoadManager>.Instance.LoadedGameFolderPath;
            return string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, _id + ".json");
        }

        private static void Loaded()
        {
            // Resetting before the read means a failed or missing file leaves empty data, never
            // the previous save's data.
            _save = new();
            try
            {
                string path = SavePath();
                if (path != null && File.Exists(path))
                    _save = JsonSerializer.Deserialize<SaveFile>(File.ReadAllText(path)) ?? new SaveFile();
            }
            catch (Exception e) { Log("Couldn't read the save data: " + e.Message); }
            // DataReady becomes true even after a failed read, so the next save writes the current
            // data over that file.
            DataReady = true;
            AfterLoad?.Invoke();
        }

        private static void Leaving()
        {
            Unloaded?.Invoke();
            DataReady = false;
            // Data is cleared only after the Unloaded handlers have run.
            _save = new();
            TreeCut.Reset();
        }

        private static void Saving()
        {
            BeforeSave?.Invoke();
            try
            {
                string path = SavePath();
                // A save before any load or after leaving writes nothing, because DataReady is
                // false then.
                if (path != null && DataReady) File.WriteAllText(path, JsonSerializer.Serialize(_save));
            }
            catch (Exception e) { Log("Couldn't write the save data: " + e.Message); }
        }

        public static bool InGame => SceneManager.GetActiveScene().name == "Main" && Player.Local != null;

        // trees, pins, kept-drawn NPCs and an open menu's hold
        public static void Frame()
        {
            TreeCut.Update();
            // Each frame puts every pinned object back at its recorded position, undoing any
            // movement since.
            foreach (var p in _pins)
                if (p.Key != null) p.Key.transform.position = p.Value;
            // Destroyed NPCs and those whose isVisible is false drop out first. The rest are
            // forced active with all child renderers on, every frame.
            _drawn.RemoveAll(n => n == null || !n.isVisible);
            foreach (var n in _drawn)
            {
                if (!n.gameObject.activeSelf) n.gameObject.SetActive(true);
                foreach (var r in n.GetComponentsInChildren<Renderer>()) r.enabled = true;
            }
            // While any menu is open, the hold is applied again every frame, overriding anything
            // that re-locked the cursor or restored movement in between.
            if (_menus.Count > 0) Hold(true);
        }

        /// <summary>
        /// Unknown keys give null. Values live only in memory until the next save writes them.
        /// </summary>
        public static string GetData(string key) => _save.Data.TryGetValue(key, out var v) ? v : null;
        public static void SetData(string key, string value) => _save.Data[key] = value;

        public static void LogEvent(string kind, string name, int count, string outcome)
        {
            // The time is padded to four digits, so 930 becomes "0930". A line reads like "Day 3
            // 0930: kind name (2) outcome".
            string line = $"Day {TimeManager.ElapsedDays} {TimeManager.CurrentTime:0000}: {kind} {name} ({count}) {outcome}";
            _save.Events.Add(line);
            Log(line);
        }

        public static void Log(string s)
        {
            if (_mod != null) _mod.LoggerInstance.Msg(s);
            else MelonLogger.Msg(s);
        }

        // === Input ===
        public static KeyCode UseKey => _use != null ? _use.Value : KeyCode.E;
        public static bool DevKeys => _dev != null && _dev.Value;
        public static bool KeyHeld(KeyCode k) => Input.GetKey(k);
        public static bool KeyDown(KeyCode k) => Input.GetKeyDown(k);

        // === Screen ===
        private static int _captured = -1;

        // Ui.Capture once per frame, before the frame's first drawing
        private static bool Capture()
        {
            // Whichever Ui call comes first in a frame triggers the single Ui.Capture. It returns
            // true so UiButton can chain it with &&.
            if (_captured != Time.frameCount) { _captured = Time.frameCount; Ui.Capture(); }
            return true;
        }

        public static void UiFill(Rect r, Color c) { Capture(); Ui.Fill(r, c); }
        public static void UiFrame(Rect r, Color c, float t = 2f) { Capture(); Ui.Frame(r, c, t); }
        public static void UiText(Rect r, string s, int size, Color c, TextAnchor a = TextAnchor.MiddleCenter,
                                  bool bold = true) { Capture(); Ui.Text(r, s, size, c, a, bold); }
        public static bool UiButton(Rect r, string label, bool enabled = true, bool selected = false, int size = 17)
            => Capture() && Ui.Button(r, label, enabled, selected, size);

        // the interact hint in a box at the bottom centre
        public static void Hint(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            // The box is 60 px plus 9 px per character, capped at screen width less 40. "Press E"
            // gives 123 px.
            float w = Mathf.Min(Screen.width - 40f, 60f + text.Length * 9f);
            var r = new Rect((Screen.width - w) * 0.5f, Screen.height - 150f, w, 44f);
            UiFill(r, new Color(0f, 0f, 0f, 0.7f));
            UiFrame(r, new Color(1f, 1f, 1f, 0.3f));
            UiText(r, text, 17, Color.white);
        }

        private static readonly HashSet<string> _menus = new();

        /// <summary>
        /// Only the first open menu applies the hold, and only closing the last one releases it.
        /// Opening the same id twice counts once, and closing an id that is not open does nothing.
        /// </summary>
        public static void OpenMenu(string id) { if (_menus.Add(id) && _menus.Count == 1) Hold(true); }
        public static void CloseMenu(string id) { if (_menus.Remove(id) && _menus.Count == 0) Hold(false); }

        // true frees the cursor and stops the player moving and looking; false gives them back
        private static void Hold(bool on)
        {
            // Releasing always leaves the cursor locked and hidden, whatever it was before the
            // hold.
            Cursor.lockState = on ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = on;
            // Movement and looking are changed only when those player singletons exist.
            var mv = PlayerSingleton<PlayerMovement>.Instance;
            if (mv != null) mv.canMove = !on;
            var cam = PlayerSingleton<PlayerCamera>.Instance;
            if (cam != null) cam.SetCanLook(!on);
        }

        private static Sprite _icon;

        public static void SetNotifyIcon(string name)
        {
            // The icon is a 2×2 sprite from a new texture, and only its name comes from the
            // argument. Notify before this call passes a null icon.
            var t = new Texture2D(2, 2);
            _icon = Sprite.Create(t, new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f), 100f);
            _icon.name = name;
        }

        public static void Notify(string title, string text) =>
            Singleton<NotificationsManager>.Instance.SendNotification(title, text, _icon);

        private static bool _camSaved;
        private static Vector3 _camPos;
        private static Quaternion _camRot;

        public static void DevView(Vector3 pos, Vector3 at)
        {
            var cam = Camera.main;
            if (cam == null) return;
            var t = cam.transform;
            // Only the first call saves the camera's local pose, so repeated DevView calls still
            // restore the pose from before the first one.
            if (!_camSaved) { _camPos = t.localPosition; _camRot = t.localRotation; _camSaved = true; }
            t.position = pos;
            t.LookAt(at);
        }

        public static void DevViewEnd()
        {
            // Without an earlier DevView this does nothing. If the camera is gone, the saved pose
            // is dropped.
            if (!_camSaved) return;
            _camSaved = false;
            var cam = Camera.main;
            if (cam != null) { cam.transform.localPosition = _camPos; cam.transform.localRotation = _camRot; }
        }

        // === Multiplayer ===
        private static Lobby Lobby => Singleton<Lobby>.Instance;
        /// <summary>
        /// Playing outside a lobby counts as host, so host-only paths run in single player.
        /// </summary>
        public static bool IsHost => !Lobby.IsInLobby || Lobby.IsHost;
        public static bool IsGuest => Lobby.IsInLobby && !Lobby.IsHost;

        /// <summary>
        /// Keys are stored as "&lt;id&gt;.&lt;key&gt;". On a guest this call does nothing.
        /// </summary>
        public static void ShareState(string key, string value) { if (IsHost) Lobby.SetLobbyData(_id + "." + key, value); }
        public static string SharedState(string key) => Lobby.GetLobbyData(_id + "." + key);
        /// <summary>
        /// Messages are sent as "&lt;id&gt;.&lt;key&gt;\n&lt;value&gt;", and TakeRequests matches
        /// on that prefix up to the newline.
        /// </summary>
        public static void SendRequest(string key, string value) => Lobby.SendMessage(_id + "." + key + "\n" + value);

        // this mod's messages wait here until their key is asked for; each comes out once
        private static readonly List<string> _inbox = new();

        /// <summary>
        /// Every call drains the lobby's incoming messages. This mod's messages for other keys wait
        /// in _inbox for a later call, and messages without this mod's prefix are not kept. With id
        /// "fyb", taking key "order" turns "fyb.order\nburger" into "burger". The newline in head
        /// keeps "order" from matching "orders".
        /// </summary>
        public static List<string> TakeRequests(string key)
        {
            foreach (var m in Lobby.ReceiveMessages())
                if (m.StartsWith(_id + ".")) _inbox.Add(m);
            string head = _id + "." + key + "\n";
            var got = _inbox.FindAll(m => m.StartsWith(head)).ConvertAll(m => m.Substring(head.Length));
            _inbox.RemoveAll(m => m.StartsWith(head));
            return got;
        }

        /// <summary>
        /// True when an assembly named FortifyYourBase is loaded in this AppDomain.
        /// </summary>
        public static bool Linked =>
            Array.Exists(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "FortifyYourBase");

        // === Areas and world ===

        // a root object the mods share by name, kept across scenes
        private static Transform SharedRoot(string name)
        {
            // The root is looked up by name among active objects. When missing, it is created and
            // kept across scene loads, so every mod using the same name shares it.
            var go = GameObject.Find(name);
            if (go == null)
            {
                go = new GameObject(name);
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            return go.transform;
        }

        // a child named id at the centre, scaled (radius, margin, radius)
        public static void ReserveArea(string id, Vector3 centre, float radius, float margin)
        {
            var root = SharedRoot("FYB_ReservedAreas");
            var t = root.Find(id);
            if (t == null) { t = new GameObject(id).transform; t.SetParent(root, false); }
            t.position = centre;
            // The scale stores the radius in x and z and the margin in y for readers of this root.
            // Reserving an id again moves and rescales the same child.
            t.localScale = new Vector3(radius, margin, radius);
        }

        private static Dictionary<string, T> Registry<T>(string name)
        {
            // Keeping the dictionary in AppDomain data lets separately loaded mods share one
            // registry per name. If the slot holds some other type, it is replaced with a new
            // empty dictionary.
            if (AppDomain.CurrentDomain.GetData(name) is not Dictionary<string, T> d)
                AppDomain.CurrentDomain.SetData(name, d = new Dictionary<string, T>());
            return d;
        }

        /// <summary>
        /// Adding with an id already present replaces the earlier test.
        /// </summary>
        public static void AddShelter(string id, Func<Vector3, bool> inside) => Registry<Func<Vector3, bool>>("FYB.Shelters")[id] = inside;
        public static void RemoveShelter(string id) => Registry<Func<Vector3, bool>>("FYB.Shelters").Remove(id);
        public static void AddBuildArea(string id, Func<Vector3, bool> inside, Transform root) =>
            Registry<(Func<Vector3, bool>, Transform)>("FYB.BuildAreas")[id] = (inside, root);
        public static void RemoveBuildArea(string id) => Registry<(Func<Vector3, bool>, Transform)>("FYB.BuildAreas").Remove(id);
        public static void AddTreeClearing(string id, Vector3 centre, float radius) => TreeCut.Add(id, centre, radius);

        // the one truck, first child of the shared root, named "FoodTruck:" + the key that parked
        // it, hidden while nobody has
        private static GameObject Truck()
        {
            var root = SharedRoot("FYB_FoodTruck");
            // Child 0 is returned whichever mod built it, so only the first caller builds the
            // truck.
            if (root.childCount > 0) return root.GetChild(0).gameObject;
            var t = new GameObject("FoodTruck:").transform;
            t.SetParent(root, false);
            var body = Mat("truck_body", new Color(0.9f, 0.85f, 0.2f), 0.3f, 0.5f);
            // Only the body and cab keep colliders. The hatch and tyres pass collide as false.
            Part(t, PrimitiveType.Cube, new Vector3(0f, 1.7f, -0.6f), new Vector3(2.3f, 2.4f, 4.4f), body, null, true);
            Part(t, PrimitiveType.Cube, new Vector3(0f, 1.3f, 2.3f), new Vector3(2.2f, 1.6f, 1.6f), body, null, true);
            Part(t, PrimitiveType.Cube, new Vector3(1.16f, 2f, -0.6f), new Vector3(0.02f, 0.9f, 2.4f), Glow("truck_hatch", new Color(1f, 0.8f, 0.4f)));
            for (int i = 0; i < 4; i++)
                Part(t, PrimitiveType.Cylinder, new Vector3(i % 2 * 2f - 1f, 0.45f, i / 2 * 4.2f - 2f), new Vector3(0.9f, 0.15f, 0.9f),
                     Mat("truck_tyre", Color.black, 0f, 0.2f), new Vector3(0f, 0f, 90f));
            t.gameObject.SetActive(false);
            return t.gameObject;
        }

        public static bool FoodTruckParkedBy(string key) => Truck() is var t && t.activeSelf && t.name == "FoodTruck:" + key;

        public static bool ParkFoodTruck(string key, Vector3 pos, float yaw)
        {
            var t = Truck();
            // Another key's parked truck blocks this call, while the same key may move its own
            // truck.
            if (t.activeSelf && t.name != "FoodTruck:" + key) return false;
            t.name = "FoodTruck:" + key;
            t.transform.SetPositionAndRotation(pos, Quaternion.Euler(0f, yaw, 0f));
            t.SetActive(true);
            return true;
        }

        public static void ReleaseFoodTruck(string key)
        {
            // Only the key that parked the truck can hide it. Other keys do nothing.
            if (FoodTruckParkedBy(key)) Truck().SetActive(false);
        }

        // === Building ===
        private static readonly Dictionary<string, Material> _mats = new();

        public static Material Mat(string name, Color c, float metallic, float smoothness) => Make(name, c, metallic, smoothness, null);
        public static Material Glow(string name, Color c) => Emissive(name, c, c, 1f);
        public static Material Emissive(string name, Color c, Color emission, float intensity) => Make(name, c, 0f, 0.5f, emission * intensity);

        private static Material Make(string name, Color c, float metallic, float smoothness, Color? glow)
        {
            // Materials are cached by name, so the first call's colour and settings win for that
            // name. A destroyed material is rebuilt on the next call.
            if (_mats.TryGetValue(name, out var m) && m != null) return m;
            m = new Material(Shader.Find("Standard")) { name = name, color = c };
            m.SetFloat("_Metallic", metallic);
            m.SetFloat("_Glossiness", smoothness);
            if (glow.HasValue)
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", glow.Value);
            }
            return _mats[name] = m;
        }

        public static GameObject Part(Transform parent, PrimitiveType type, Vector3 localPos, Vector3 scale, Material material,
                                      Vector3? euler = null, bool collide = false, string name = null)
        {
            var go = GameObject.CreatePrimitive(type);
            // Without a name, the part is named after the prefix given to Init followed by the
            // primitive type.
            go.name = name ?? _prefix + type;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localRotation = Quaternion.Euler(euler ?? Vector3.zero);
            go.transform.localScale = scale;
            // sharedMaterial lets parts share the cached material, so changing it, as ClubFog does
            // with its fog colour, changes every part that uses it.
            go.GetComponent<Renderer>().sharedMaterial = material;
            // The collider is removed unless collide is set. Destroy takes effect at the end of
            // the frame.
            if (!collide) UnityEngine.Object.Destroy(go.GetComponent<Collider>());
            return go;
        }

        private static readonly Dictionary<GameObject, Vector3> _pins = new();

        // held where it stands now, every Frame, until unpinned
        public static void Pin(GameObject go, bool on)
        {
            if (go == null) return;
            // Pinning again with on records the object's current position anew.
            if (on) _pins[go] = go.transform.position;
            else _pins.Remove(go);
        }

        private static readonly List<Il2CppScheduleOne.NPCs.NPC> _drawn = new();

        // kept active with its renderers on while shown; once hidden it drops out
        public static void KeepDrawn(Il2CppScheduleOne.NPCs.NPC npc)
        {
            // Adding an NPC that is already kept does nothing.
            if (npc != null && !_drawn.Contains(npc)) _drawn.Add(npc);
        }
    }
}
