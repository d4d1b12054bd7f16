// Stand-in for S1API, the modding API over the game: not S1API. Wrappers over the stand-in game
// (Game.cs): money, the clock, NPCs built from their prefab description, cartel goons, phone apps
// and their UI, kept in plain state so the mod can run on them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameNpc = Il2CppScheduleOne.NPCs.NPC;

namespace S1API.Money
{
    public static class Money
    {
        public static float Cash, Online;
        public static readonly List<(string name, float amount, string note)> Transactions = new List<(string, float, string)>();
        public static float GetCashBalance() => Cash;
        public static float GetOnlineBalance() => Online;
        public static void ChangeCashBalance(float amount, bool visualizeChange = true, bool playCashSound = false)
        {
            if (Cash + amount < 0f) throw new InvalidOperationException("not enough cash");
            Cash += amount;
        }
        public static void CreateOnlineTransaction(string name, float unitAmount, float quantity, string note)
        {
            float a = unitAmount * quantity;
            if (Online + a < 0f) throw new InvalidOperationException("not enough in the bank");
            Online += a;
            Transactions.Add((name, a, note));
        }
    }
}

namespace S1API.GameTime
{
    public static class TimeManager
    {
        public static int CurrentTime => Il2CppScheduleOne.GameTime.GameClock.Hhmm;
        public static int ElapsedDays => Il2CppScheduleOne.GameTime.GameClock.Day;
        public static bool IsNight => Il2CppScheduleOne.GameTime.GameClock.Minute >= 1080 || Il2CppScheduleOne.GameTime.GameClock.Minute < 360;
        public static void SetTime(int hhmm) => Il2CppScheduleOne.GameTime.GameClock.Set(ElapsedDays, hhmm);
        public static int GetMinutesFrom24HourTime(int hhmm) => hhmm / 100 * 60 + hhmm % 100;
    }
}

namespace S1API.Utils
{
    public static class EventHelper { public static void AddListener(Action a, UnityEvent e) => e.AddListener(() => a()); }
}

namespace S1API.Map
{
    /// <summary>Named places of the town; nothing here the mod asks for yet.</summary>
    internal static class Places { }
}

namespace S1API.Entities.Interfaces
{
    public interface IEntity { GameObject gameObject { get; } Vector3 Position { get; set; } float Scale { get; set; } }
}

namespace S1API.Entities.Appearances
{
    public static class FaceLayerFields { public sealed class Face { } }
    public static class BodyLayerFields { public sealed class Shirts { } public sealed class Pants { } }
    public static class AccessoryFields { public sealed class Feet { } public sealed class Head { } }
    public static class CustomizationFields { public sealed class HairStyle { } }
}

namespace S1API.Entities.Schedule
{
    public sealed class PlanBuilder
    {
        public readonly List<Vector3> Walks = new List<Vector3>();
        public PlanBuilder WalkTo(Vector3 p) { Walks.Add(p); return this; }
    }
}

namespace S1API.Entities
{
    using S1API.Entities.Schedule;

    /// <summary>An avatar description: settings plus the layers put on, by field type.</summary>
    public class AvatarAppearance
    {
        public float Gender, Height = 1f, Weight = 0.5f;
        public Color32 SkinColor; public string HairPath; public Color HairColor;
        public readonly Dictionary<Type, (string path, Color color)> Layers = new Dictionary<Type, (string, Color)>();
        public bool Built;
        public AvatarAppearance WithFaceLayer<T>(string path, Color c) { Layers[typeof(T)] = (path, c); return this; }
        public AvatarAppearance WithBodyLayer<T>(string path, Color c) => WithFaceLayer<T>(path, c);
        public AvatarAppearance WithAccessoryLayer<T>(string path, Color c) => WithFaceLayer<T>(path, c);
        public AvatarAppearance Set<T>(string path) => WithFaceLayer<T>(path, Color.white);
        public void Build() => Built = true;
    }

    public sealed class NPCPrefabBuilder
    {
        public string Id, First, Last; public Vector3 Spawn;
        public readonly AvatarAppearance Defaults = new AvatarAppearance();
        public readonly PlanBuilder Plan = new PlanBuilder();
        public NPCPrefabBuilder WithIdentity(string id, string first, string last) { Id = id; First = first; Last = last; return this; }
        public NPCPrefabBuilder WithSpawnPosition(Vector3 p) { Spawn = p; return this; }
        public NPCPrefabBuilder WithAppearanceDefaults(Action<AvatarAppearance> a) { a(Defaults); return this; }
        public NPCPrefabBuilder WithSchedule(Action<PlanBuilder> a) { a(Plan); return this; }
    }

    public sealed class NPCSchedule
    {
        public bool IsEnabled = true;
        public void Enable() => IsEnabled = true;
        public void Disable() => IsEnabled = false;
    }

    public sealed class NPCMovementWrapper
    {
        readonly GameNpc _n;
        internal NPCMovementWrapper(GameNpc n) { _n = n; }
        public void Warp(Vector3 p) => _n.Movement.Warp(p);
        public void SetDestination(Vector3 p) => _n.Movement.SetDestination(p);
    }

    public sealed class NPCCombat
    {
        readonly GameNpc _n;
        internal NPCCombat(GameNpc n) { _n = n; }
        public void SetAndAttackTarget(Interfaces.IEntity e) => _n.Behaviour.CombatBehaviour.Attack(e.gameObject);
    }

    /// <summary>A mod's NPC: described by ConfigurePrefab, spawned on the game's NPC body.</summary>
    public abstract class NPC
    {
        static readonly List<NPC> Created = new List<NPC>();
        GameNpc _body;
        public GameObject gameObject => _body ? _body.gameObject : null;
        public string ID { get; private set; }
        public virtual bool IsPhysical => false;
        public NPCSchedule Schedule { get; } = new NPCSchedule();
        public AvatarAppearance Appearance { get; private set; }
        public NPCMovementWrapper Movement { get; private set; }
        public NPCCombat CombatBehaviour { get; private set; }
        public bool IsConscious => _body && _body.Health.Health > 0f;
        public void Revive() => _body.Health.Revive();
        protected virtual void ConfigurePrefab(NPCPrefabBuilder builder) { }
        protected virtual void OnCreated() { }

        /// <summary>For the host runner: spawns every NPC type of a mod's assembly, as S1API does at load.</summary>
        public static void CreateAll(Assembly asm)
        {
            Created.Clear();
            foreach (var t in asm.GetTypes().Where(t => typeof(NPC).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var n = (NPC)Activator.CreateInstance(t, true);
                var b = new NPCPrefabBuilder();
                n.ConfigurePrefab(b);
                n.ID = b.Id;
                n._body = GameNpc.Create(b.Id, b.Spawn);
                n.Appearance = b.Defaults;
                n.Movement = new NPCMovementWrapper(n._body);
                n.CombatBehaviour = new NPCCombat(n._body);
                Created.Add(n);
                n.OnCreated();
            }
        }
        public static IReadOnlyList<NPC> All => Created;
    }
}

namespace S1API.Cartel
{
    public sealed class CartelGoon
    {
        readonly GameNpc _n;
        internal CartelGoon(GameNpc n) { _n = n; }
        public GameObject GameObject => _n ? _n.gameObject : null;
        public bool IsSpawned => _n && _n.gameObject.activeSelf;
        public bool IsConscious => IsSpawned && _n.Health.Health > 0f;
        public Vector3 Position => _n.transform.position;
        public void WarpTo(Vector3 p) => _n.Movement.Warp(p);
        public void Attack(Entities.Interfaces.IEntity e) => _n.Behaviour.CombatBehaviour.Attack(e.gameObject);
        public void Despawn() { _n.Behaviour.CombatBehaviour.Disable(); _n.gameObject.SetActive(false); }
    }

    public sealed class GoonPool
    {
        readonly List<CartelGoon> _all = new List<CartelGoon>();
        public int Size = 6;
        public int AvailableGoonCount => Size - _all.Count(g => g.IsSpawned);
        public IEnumerable<CartelGoon> Spawned => _all.Where(g => g.IsSpawned);
        public CartelGoon SpawnGoon(Vector3 at)
        {
            if (AvailableGoonCount <= 0) return null;
            var g = new CartelGoon(GameNpc.Create("CartelGoon", at));
            _all.Add(g);
            return g;
        }
    }

    public sealed class Cartel
    {
        public static Cartel Instance { get; } = new Cartel();
        public GoonPool GoonPool { get; } = new GoonPool();
    }
}

namespace S1API.PhoneApp
{
    /// <summary>A mod's phone app: the phone creates it at load and builds its screen when opened.</summary>
    public abstract class PhoneApp
    {
        static readonly List<PhoneApp> Apps = new List<PhoneApp>();
        public GameObject Container { get; private set; }
        protected abstract string AppName { get; }
        protected abstract string AppTitle { get; }
        protected abstract string IconLabel { get; }
        protected abstract string IconFileName { get; }
        protected virtual Sprite IconSprite => null;
        public string Title => AppTitle;
        public Sprite Icon => IconSprite;
        protected virtual void OnCreated() { }
        protected abstract void OnCreatedUI(GameObject container);

        /// <summary>For the host runner: creates every phone app of a mod's assembly, as S1API does.</summary>
        public static void CreateAll(Assembly asm)
        {
            Apps.Clear();
            foreach (var t in asm.GetTypes().Where(t => typeof(PhoneApp).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var a = (PhoneApp)Activator.CreateInstance(t, true);
                Apps.Add(a);
                a.OnCreated();
            }
        }
        public static IReadOnlyList<PhoneApp> All => Apps;
        /// <summary>Opens the app: its screen is built the first time.</summary>
        public void Open()
        {
            if (Container) return;
            Container = new GameObject(AppName);
            Container.AddComponent<RectTransform>();
            OnCreatedUI(Container);
        }
        /// <summary>The texts and button labels showing on the screen, in order.</summary>
        public IEnumerable<Text> Texts() => Container.GetComponentsInChildren<Text>();
        /// <summary>Clicks the showing button whose label contains the text; false when there is none.</summary>
        public bool Tap(string label)
        {
            var b = Container.GetComponentsInChildren<Button>().FirstOrDefault(x =>
                x.interactable && x.GetComponentInChildren<Text>()?.text.IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0);
            b?.onClick.Invoke();
            return b != null;
        }
    }
}

namespace S1API.UI
{
    public static class UIFactory
    {
        static GameObject Ui(string name, Transform parent)
        {
            var g = new GameObject(name);
            g.AddComponent<RectTransform>();
            g.transform.SetParent(parent, false);
            return g;
        }
        /// <summary>
        /// The min, max and fullAnchor arguments are ignored here and the panel keeps a default
        /// RectTransform, whereas S1API sets the panel's anchors from them.
        /// </summary>
        public static GameObject Panel(string name, Transform parent, Color bg, Vector2? min = null, Vector2? max = null, bool fullAnchor = false)
        {
            var g = Ui(name, parent);
            g.AddComponent<Image>().color = bg;
            return g;
        }
        public static Text Text(string name, string content, Transform parent, int size = 14, TextAnchor anchor = TextAnchor.UpperLeft, FontStyle style = FontStyle.Normal)
        {
            var t = Ui(name, parent).AddComponent<Text>();
            t.text = content; t.fontSize = size; t.alignment = anchor; t.fontStyle = style;
            return t;
        }
        /// <summary>
        /// The width and height are ignored here, so the button has no set size, whereas S1API
        /// sizes the button from them.
        /// </summary>
        public static (GameObject, Button, Text) ButtonWithLabel(string name, string label, Transform parent, Color bg, float width, float height)
        {
            var g = Ui(name, parent);
            g.AddComponent<Image>().color = bg;
            var b = g.AddComponent<Button>();
            return (g, b, Text(name + "Label", label, g.transform, 16, TextAnchor.MiddleCenter));
        }
    }
}
