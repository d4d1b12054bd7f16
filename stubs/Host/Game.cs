// Stand-in for the game's own classes (Il2CppScheduleOne.*): not the game. A small world with a
// clock, players, NPC components, saving and loading, notifications, a lobby, the curfew and
// instanced trees, kept in plain state so the mod can run on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace Il2CppScheduleOne.DevUtilities
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T _i;
        public static T Instance
        {
            get { if (!_i) { var g = new GameObject(typeof(T).Name); DontDestroyOnLoad(g); _i = g.AddComponent<T>(); } return _i; }
            set => _i = value;
        }
    }
    public class PlayerSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T _i;
        public static T Instance { get => _i ? _i : _i = FindObjectOfType<T>(); set => _i = value; }
    }
}

namespace Il2CppScheduleOne.GameTime
{
    /// <summary>The one game clock: HHMM plus elapsed days, a game minute per real second.</summary>
    public static class GameClock
    {
        public static int Day, Minute = 720;
        static float _carry;
        public static int Hhmm => Minute / 60 * 100 + Minute % 60;
        public static void Set(int day, int hhmm) { Day = day; Minute = hhmm / 100 * 60 + hhmm % 100; _carry = 0; }
        public static void Advance(float seconds)
        {
            _carry += seconds;
            while (_carry >= 1f) { _carry -= 1f; if (++Minute >= 1440) { Minute = 0; Day++; } }
        }
    }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class PlayerHealth : MonoBehaviour
    {
        public float CurrentHealth = 100f;
        public bool IsAlive => CurrentHealth > 0f;
        public void RecoverHealth(float h) => CurrentHealth = Math.Min(100f, CurrentHealth + h);
        public void TakeDamage(float d) => CurrentHealth = Math.Max(0f, CurrentHealth - d);
    }
    public class Player : MonoBehaviour
    {
        public static Player Local;
        public static Il2CppSystem.Collections.Generic.List<Player> PlayerList = new Il2CppSystem.Collections.Generic.List<Player>();
        public PlayerHealth Health => GetComponent<PlayerHealth>();
        public bool IsArrested;
        /// <summary>For the host runner: the local player with its movement and camera.</summary>
        public static Player Spawn(Vector3 at)
        {
            var g = new GameObject("Player_Local");
            g.transform.position = at;
            g.AddComponent<PlayerHealth>();
            Local = g.AddComponent<Player>();
            PlayerList.Clear(); PlayerList.Add(Local);
            DevUtilities.PlayerSingleton<PlayerMovement>.Instance = g.AddComponent<PlayerMovement>();
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.transform.SetParent(g.transform, false);
            cam.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            cam.AddComponent<Camera>();
            DevUtilities.PlayerSingleton<PlayerCamera>.Instance = cam.AddComponent<PlayerCamera>();
            return Local;
        }
    }
    public class PlayerMovement : MonoBehaviour
    {
        public bool canMove = true;
        public void Teleport(Vector3 p, bool keepVelocity = false) => transform.position = p;
    }
    public class PlayerCamera : MonoBehaviour
    {
        public bool canLook = true;
        public void SetCanLook(bool c) => canLook = c;
    }
}

namespace Il2CppScheduleOne.AvatarFramework
{
    public class AvatarEquippable : MonoBehaviour { public string AssetPath; }
    public class Avatar : MonoBehaviour { public AvatarEquippable CurrentEquippable; }
}

namespace Il2CppScheduleOne.AvatarFramework.Equipping
{
    public class AvatarRangedWeapon : AvatarEquippable
    {
        public float AimTime_Min = 1f, AimTime_Max = 2f, HitChance_MinRange = 0.8f, HitChance_MaxRange = 0.4f, Damage = 30f;
        public bool CanShootWhileMoving, RepositionAfterHit;
        public int MaxMovingShotsBeforeReposition = 1, MaxStationaryShotsBeforeReposition = 5;
    }
}

namespace Il2CppScheduleOne.Combat
{
    /// <summary>Holds the target and weapon; fights are settled by whoever damages whom.</summary>
    public class CombatBehaviour : MonoBehaviour
    {
        public bool Active, Enabled;
        public float GiveUpRange = 20f, DefaultSearchTime = 10f;
        public int GiveUpAfterSuccessfulHits = 10;
        public GameObject Target;
        public void SetWeapon(string path)
        {
            var av = GetComponent<AvatarFramework.Avatar>();
            if (av == null) return;
            var w = av.gameObject.AddComponent<AvatarFramework.Equipping.AvatarRangedWeapon>();
            w.AssetPath = path;
            av.CurrentEquippable = w;
        }
        public void Attack(GameObject target) { Target = target; Active = Enabled = true; }
        public void Disable() { Target = null; Active = Enabled = false; }
    }
}

namespace Il2CppScheduleOne.NPCs
{
    public class NPCHealth : MonoBehaviour
    {
        public float Health = 100f, MaxHealth = 100f;
        public bool IsDead, IsKnockedOut;
        public void TakeDamage(float d) { Health = Math.Max(0f, Health - d); if (Health <= 0f) IsKnockedOut = true; }
        public void Revive() { Health = MaxHealth; IsDead = IsKnockedOut = false; }
    }
    public class NPCBehaviour : MonoBehaviour { public Combat.CombatBehaviour CombatBehaviour => GetComponent<Combat.CombatBehaviour>(); }
    public class NPCMovement : MonoBehaviour
    {
        public NavMeshAgent _agent => GetComponent<NavMeshAgent>();
        public bool SetDestination(Vector3 p) => _agent.SetDestination(p);
        public void Warp(Vector3 p) => _agent.Warp(p);
    }
    /// <summary>The game's NPC component: health, behaviour, avatar, movement, visibility.</summary>
    public class NPC : MonoBehaviour
    {
        public bool isVisible = true;
        public NPCHealth Health => GetComponent<NPCHealth>();
        public NPCBehaviour Behaviour => GetComponent<NPCBehaviour>();
        public AvatarFramework.Avatar Avatar => GetComponent<AvatarFramework.Avatar>();
        public NPCMovement Movement => GetComponent<NPCMovement>();
        public void SetVisible(bool v, bool network = false)
        {
            isVisible = v;
            foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = v;
        }
        /// <summary>For the stand-in S1API: an NPC body with its parts, a plain capsule.</summary>
        public static NPC Create(string name, Vector3 at)
        {
            var g = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            g.name = name;
            g.transform.position = at;
            g.AddComponent<NavMeshAgent>();
            g.AddComponent<NPCMovement>();
            g.AddComponent<NPCHealth>();
            g.AddComponent<Combat.CombatBehaviour>();
            g.AddComponent<NPCBehaviour>();
            g.AddComponent<AvatarFramework.Avatar>();
            return g.AddComponent<NPC>();
        }
    }
}

namespace Il2CppScheduleOne.Map
{
    public class FoliageRustleSound : MonoBehaviour { }
}

namespace Il2CppScheduleOne.Instancing
{
    /// <summary>One batch of instanced objects: instance i stands at pixel i of PositionData plus PositionOffset.</summary>
    public class InstanceObjectData : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public string Id; public Texture2D PositionData; public Vector3 PositionOffset; public int InstanceCount;
    }
    public class InstancingManager : DevUtilities.Singleton<InstancingManager>
    {
        public Il2CppSystem.Collections.Generic.List<InstanceObjectData> BackedInstanceObjects = new Il2CppSystem.Collections.Generic.List<InstanceObjectData>();
        /// <summary>The textures instancing draws from, taken when it is enabled.</summary>
        public System.Collections.Generic.List<Texture2D> Drawing = new();
        public void DisableInstancing() => Drawing.Clear();
        public void EnableInstancing() => Drawing = BackedInstanceObjects.ConvertAll(d => d.PositionData);
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public class LoadManager : DevUtilities.Singleton<LoadManager>
    {
        public UnityEvent onLoadComplete = new UnityEvent(), onPreSceneChange = new UnityEvent();
        public string LoadedGameFolderPath = "";
        public bool IsGameLoaded;
        public void LoadGame(string folder)
        {
            Directory.CreateDirectory(folder);
            LoadedGameFolderPath = folder;
            IsGameLoaded = true;
            onLoadComplete.Invoke();
        }
        public void ExitToMenu()
        {
            onPreSceneChange.Invoke();
            IsGameLoaded = false;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
        }
    }
    public class SaveManager : DevUtilities.Singleton<SaveManager>
    {
        public UnityEvent onSaveStart = new UnityEvent(), onSaveComplete = new UnityEvent();
        public void Save() { onSaveStart.Invoke(); onSaveComplete.Invoke(); }
    }
}

namespace Il2CppScheduleOne.UI
{
    public class NotificationsManager : DevUtilities.Singleton<NotificationsManager>
    {
        public readonly List<(string title, string text)> Sent = new List<(string, string)>();
        /// <summary>
        /// The stub only records title and subtitle and prints them to the console. Icon, duration
        /// and playSound are ignored and nothing appears on screen, unlike the game's manager,
        /// which shows the notification in its interface.
        /// </summary>
        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true)
        {
            Sent.Add((title, subtitle));
            Console.WriteLine($"[Notification] {title}: {subtitle}");
        }
    }
}

namespace Il2CppScheduleOne.Networking
{
    /// <summary>
    /// The lobby: its data and messages live in a shared folder, so a host run and a guest run
    /// started side by side see each other.
    /// </summary>
    public class Lobby : DevUtilities.Singleton<Lobby>
    {
        string _dir;
        int _sent;
        public bool IsInLobby => _dir != null;
        public bool IsHost { get; private set; }
        public void Join(string folder, bool host)
        {
            _dir = folder; IsHost = host;
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            Directory.CreateDirectory(Path.Combine(folder, "to-host"));
            Directory.CreateDirectory(Path.Combine(folder, "to-guest"));
        }
        public void Leave() { _dir = null; IsHost = false; }
        public void SetLobbyData(string key, string value) { if (IsHost) File.WriteAllText(Path.Combine(_dir, "data", key), value); }
        public string GetLobbyData(string key)
        {
            var p = _dir == null ? null : Path.Combine(_dir, "data", key);
            return p != null && File.Exists(p) ? File.ReadAllText(p) : "";
        }
        public void SendMessage(string text)
        {
            if (_dir == null) return;
            var name = $"{DateTime.UtcNow.Ticks:D20}-{Environment.ProcessId}-{_sent++:D6}.msg";
            File.WriteAllText(Path.Combine(_dir, IsHost ? "to-guest" : "to-host", name), text);
        }
        public List<string> ReceiveMessages()
        {
            var got = new List<string>();
            if (_dir == null) return got;
            foreach (var f in Directory.GetFiles(Path.Combine(_dir, IsHost ? "to-host" : "to-guest"), "*.msg").OrderBy(f => f))
            {
                got.Add(File.ReadAllText(f));
                File.Delete(f);
            }
            return got;
        }
    }
}

namespace Il2CppScheduleOne.Law
{
    public static class CurfewManager
    {
        /// <summary>Curfew runs from 9 PM to 5 AM.</summary>
        public static bool IsCurrentlyActive => GameTime.GameClock.Minute >= 1260 || GameTime.GameClock.Minute < 300;
        /// <summary>What the police ask of a player out at night.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsViolatingCurfew(PlayerScripts.Player p) => IsCurrentlyActive && p != null;
    }
}
