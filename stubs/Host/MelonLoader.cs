// Stand-in for MelonLoader's mod API (MelonMod, attributes, logger, preferences, environment):
// not MelonLoader. The host runner in stubs/MelonHost does the loader's part.
using System;
using System.Collections.Generic;
using System.IO;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; } public string Name { get; } public string Version { get; } public string Author { get; }
        public MelonInfoAttribute(Type type, string name, string version, string author) { SystemType = type; Name = name; Version = version; Author = author; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MelonGameAttribute : Attribute
    {
        public string Developer { get; } public string Name { get; }
        public MelonGameAttribute(string developer = null, string name = null) { Developer = developer; Name = name; }
    }

    public abstract class MelonMod
    {
        public MelonInfoAttribute Info { get; set; }
        public MelonLogger.Instance LoggerInstance { get; set; }
        public HarmonyLib.Harmony HarmonyInstance { get; set; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        /// <summary>Every line written, for the tests; it also goes to the console.</summary>
        public static readonly List<string> Lines = new List<string>();
        static void Write(string line) { Lines.Add(line); Console.WriteLine(line); }
        public static void Msg(string s) => Write(s);
        public static void Warning(string s) => Write("[Warning] " + s);
        public static void Error(string s) => Write("[Error] " + s);

        public class Instance
        {
            readonly string _name;
            public Instance(string name) { _name = name; }
            public void Msg(string s) => Write($"[{_name}] {s}");
            public void Warning(string s) => Write($"[{_name}] [Warning] {s}");
            public void Error(string s) => Write($"[{_name}] [Error] {s}");
        }
    }

    public static class MelonEnvironment
    {
        /// <summary>
        /// Set once from the process's current directory when the class is first used. MelonLoader
        /// points it at the UserData folder beside the game, so a host started from another folder
        /// gets a different path.
        /// </summary>
        public static string UserDataDirectory = Path.Combine(Environment.CurrentDirectory, "UserData");
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier, DisplayName, Description;
        public abstract void Parse(string text);
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        public T DefaultValue { get; set; }
        public override void Parse(string text) =>
            Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T)));
    }

    public sealed class MelonPreferences_Category
    {
        public string Identifier, DisplayName;
        internal readonly Dictionary<string, MelonPreferences_Entry> Entries = new Dictionary<string, MelonPreferences_Entry>();
        /// <summary>A value set before the entry exists (the user's file) wins over the default.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string id, T defaultValue, string displayName = null, string description = null)
        {
            if (Entries.TryGetValue(id, out var old) && old is MelonPreferences_Entry<T> same) return same;
            var e = new MelonPreferences_Entry<T> { Identifier = id, DisplayName = displayName, Description = description, Value = defaultValue, DefaultValue = defaultValue };
            if (MelonPreferences.Pending.Remove(Identifier + "." + id, out var text)) e.Parse(text);
            Entries[id] = e;
            return e;
        }
        public MelonPreferences_Entry<T> GetEntry<T>(string id) => Entries.TryGetValue(id, out var e) ? e as MelonPreferences_Entry<T> : null;
    }

    /// <summary>
    /// Categories and entries live only in memory: no file is read or saved. MelonLoader loads them
    /// from MelonPreferences.cfg in UserData and writes them back there. A user's values therefore
    /// reach this stub only through Set.
    /// </summary>
    public static class MelonPreferences
    {
        static readonly Dictionary<string, MelonPreferences_Category> Categories = new Dictionary<string, MelonPreferences_Category>();
        internal static readonly Dictionary<string, string> Pending = new Dictionary<string, string>();
        public static MelonPreferences_Category CreateCategory(string id, string displayName = null)
        {
            if (!Categories.TryGetValue(id, out var c)) Categories[id] = c = new MelonPreferences_Category { Identifier = id, DisplayName = displayName ?? id };
            return c;
        }
        public static MelonPreferences_Category GetCategory(string id) => Categories.TryGetValue(id, out var c) ? c : null;
        public static MelonPreferences_Entry<T> GetEntry<T>(string category, string id) => GetCategory(category)?.GetEntry<T>(id);
        /// <summary>For the host runner: a user's setting, e.g. ("FortifyNightlife", "ClubLocation", "South").</summary>
        public static void Set(string category, string id, string text)
        {
            if (GetCategory(category)?.Entries.TryGetValue(id, out var e) == true) e.Parse(text);
            else Pending[category + "." + id] = text;
        }
    }
}
