// Stand-in for MelonLoader's loader and the game's frame loop: not MelonLoader. It loads the
// built mod, finds its MelonMod from [assembly: MelonInfo], hands it its logger, Harmony instance
// and preferences, calls OnInitializeMelon, the Main scene's calls, then each frame OnUpdate,
// OnLateUpdate and OnGUI while it steps the stand-in game.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelonHost
{
    public static class Host
    {
        public const float Dt = 1f / 30f;
        public static MelonMod Mod;
        public static Assembly ModAssembly;
        /// <summary>Where the player stands when a game starts: the town square.</summary>
        public static readonly Vector3 Square = new Vector3(60f, 0f, 0f);

        /// <summary>Loads the mod once per process, as MelonLoader does at start, from Mods/ unless given.</summary>
        public static MelonMod Load(Assembly mod = null)
        {
            if (Mod != null) return Mod;
            ModAssembly = mod ?? Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Mods", "FortifyNightlife.dll"));
            var info = ModAssembly.GetCustomAttribute<MelonInfoAttribute>();
            Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            Mod.Info = info;
            Mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            Mod.HarmonyInstance = new HarmonyLib.Harmony(ModAssembly.FullName);
            MelonLogger.Msg($"Loaded {info.Name} {info.Version} by {info.Author}");
            Mod.OnInitializeMelon();
            return Mod;
        }

        /// <summary>
        /// Starts (or restarts) a game: the Main scene on flat terrain, the local player on the square, the
        /// town's trees, the mod's NPCs and phone apps, the lobby when there is one, then the save.
        /// </summary>
        public static void StartGame(string save, bool guest = false, string lobby = null)
        {
            if (Singleton<LoadManager>.Instance.IsGameLoaded) Singleton<LoadManager>.Instance.ExitToMenu();
            SceneManager.LoadScene("Main");
            var ground = new GameObject("Terrain").AddComponent<Terrain>();
            ground.transform.position = new Vector3(-500f, 0f, -500f);
            ground.terrainData = new TerrainData();
            Player.Spawn(Square);
            Trees();
            S1API.Entities.NPC.CreateAll(ModAssembly);
            S1API.PhoneApp.PhoneApp.CreateAll(ModAssembly);
            Singleton<Lobby>.Instance.Leave();
            if (lobby != null) Singleton<Lobby>.Instance.Join(lobby, !guest);
            Mod.OnSceneWasLoaded(1, "Main");
            Mod.OnSceneWasInitialized(1, "Main");
            Singleton<LoadManager>.Instance.LoadGame(save);
        }

        /// <summary>One instanced batch of trees: a row across the east lot and the square.</summary>
        static void Trees()
        {
            var at = new[] { new Vector3(112f, 0f, -51f), new Vector3(120f, 0f, -45f), new Vector3(112f, 0f, -36f), new Vector3(60f, 0f, 20f) };
            var tex = new Texture2D(at.Length, 1);
            tex.SetPixels(at.Select(p => new Color(p.x, p.y, p.z)).ToArray());
            var im = Singleton<InstancingManager>.Instance;
            im.BackedInstanceObjects.Clear();
            im.BackedInstanceObjects.Add(new InstanceObjectData { Id = "Tree_Oak", PositionData = tex, InstanceCount = at.Length });
            im.EnableInstancing();
        }

        /// <summary>One frame: time and the game clock, NPC movement, then the mod's frame calls.</summary>
        public static void Frame()
        {
            Time.Step(Dt);
            Il2CppScheduleOne.GameTime.GameClock.Advance(Dt);
            UnityEngine.AI.NavMeshAgent.StepAll(Dt);
            Mod.OnUpdate();
            Mod.OnLateUpdate();
            GUI.Drawn.Clear();
            Mod.OnGUI();
            Input.EndFrame();
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>The drawn label whose text contains s, for clicking by name.</summary>
        public static GUI.Drawing? Drawn(string s) =>
            GUI.Drawn.Where(d => !string.IsNullOrEmpty(d.Text) && d.Text.Contains(s, StringComparison.OrdinalIgnoreCase)).Cast<GUI.Drawing?>().LastOrDefault();

        /// <summary>A left click at GUI coordinates (origin top-left), seen by the next frame's OnGUI.</summary>
        public static void Click(float x, float y) => Input.Click(0, new Vector2(x, Screen.height - y));
    }
}
