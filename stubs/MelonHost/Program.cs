// Stand-in for MelonLoader's console and the game's controls: not MelonLoader. Starts the mod on
// the stand-in game and reads one command a line from stdin (see README.md).
using System;
using System.IO;
using System.Linq;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using S1API.Money;
using UnityEngine;

namespace MelonHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string save = Path.Combine(Path.GetTempPath(), "nightlife-save"), lobby = null;
            bool guest = false;
            for (int i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--save": save = args[++i]; break;
                    case "--lobby": lobby = args[++i]; break;
                    case "--guest": guest = true; break;
                    case "--pref": { var kv = args[++i].Split('=', 2); var ce = kv[0].Split('.', 2); MelonPreferences.Set(ce[0], ce[1], kv[1]); break; }
                    default: Console.Error.WriteLine("usage: MelonHost [--save DIR] [--lobby DIR [--guest]] [--pref Category.Entry=Value]"); return 2;
                }
            if (guest && lobby == null) { Console.Error.WriteLine("--guest needs --lobby DIR"); return 2; }
            Host.Load();
            Money.Online = 100000f; Money.Cash = 5000f;
            GameClock.Set(1, 1200);
            Host.StartGame(save, guest, lobby);
            Host.Frames(3);
            Console.WriteLine($"Game started as {(guest ? "guest" : "host")}, save {save}. Type 'help' for commands.");
            string line;
            var shown = new System.Collections.Generic.List<string>();
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "quit" || line == "exit") break;
                try { Run(line, save, guest, lobby); }
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
                // What came up on screen since the last command: hints, banners, menus.
                var now = GUI.Drawn.Select(d => d.Text).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList();
                foreach (var t in now.Except(shown)) Console.WriteLine("  screen: " + t.Replace("\n", " / "));
                shown = now;
            }
            return 0;
        }

        static void Run(string line, string save, bool guest, string lobby)
        {
            var a = line.Split(' ', 2);
            string arg = a.Length > 1 ? a[1].Trim() : "";
            float F(int i) => float.Parse(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries)[i], System.Globalization.CultureInfo.InvariantCulture);
            var me = Player.Local;
            switch (a[0])
            {
                case "frames": Host.Frames(arg == "" ? 1 : (int)F(0)); break;
                case "wait": Host.Frames((int)(F(0) / Host.Dt)); break;
                case "time": GameClock.Set(GameClock.Day, (int)F(0)); Host.Frame(); break;
                case "day": GameClock.Set((int)F(0), GameClock.Hhmm); Host.Frame(); break;
                case "clock": Console.WriteLine($"Day {GameClock.Day}, {GameClock.Hhmm:D4}"); break;
                case "goto": me.transform.position = new Vector3(F(0), F(1), F(2)); Host.Frame(); break;
                case "where": Console.WriteLine($"Player at {me.transform.position}"); break;
                case "key": Input.Press(Key(arg)); Host.Frame(); Input.Release(Key(arg)); break;
                case "hold": Input.Hold(Key(arg)); break;
                case "release": Input.Release(Key(arg)); break;
                case "click":
                    if (float.TryParse(arg.Split(' ')[0], out _)) Host.Click(F(0), F(1));
                    else { var d = Host.Drawn(arg) ?? throw new Exception("nothing drawn reads " + arg); Host.Click(d.Rect.center.x, d.Rect.center.y); }
                    Host.Frame(); break;
                case "money": Console.WriteLine($"Cash ${Money.Cash:N0}, bank ${Money.Online:N0}"); break;
                case "cash": Money.Cash = F(0); break;
                case "bank": Money.Online = F(0); break;
                case "phone": Phone().Open(); Host.Frame(); foreach (var t in Phone().Texts().Where(t => t.gameObject.activeInHierarchy)) Console.WriteLine($"  [{t.name}] {t.text}"); break;
                case "tap": Console.WriteLine(Phone().Tap(arg) ? "tapped " + arg : "! no button " + arg); Host.Frame(); break;
                case "save": Singleton<SaveManager>.Instance.Save(); Console.WriteLine("Saved."); break;
                case "load": Host.StartGame(save, guest, lobby); Host.Frames(3); Console.WriteLine("Loaded."); break;
                case "leave": Singleton<LoadManager>.Instance.ExitToMenu(); Console.WriteLine("Back at the menu ('load' to go on)."); break;
                case "gui": foreach (var d in GUI.Drawn.Where(d => !string.IsNullOrEmpty(d.Text))) Console.WriteLine("  " + d); break;
                case "curfew": Console.WriteLine(Il2CppScheduleOne.Law.CurfewManager.IsViolatingCurfew(me) ? "The police stop you: curfew." : "No curfew trouble here."); break;
                case "fight":
                    foreach (var g in S1API.Cartel.Cartel.Instance.GoonPool.Spawned.ToList()) g.GameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>().Health.TakeDamage(1000f);
                    Host.Frame(); break;
                case "help": Console.WriteLine("frames N | wait SECONDS | time HHMM | day N | clock | goto X Y Z | where | key K | hold K | release K | click X Y | click TEXT | money | cash N | bank N | phone | tap LABEL | save | load | leave | gui | curfew | fight | quit"); break;
                default: Console.WriteLine("! unknown command, try 'help'"); break;
            }
        }

        static KeyCode Key(string k) => k.Length == 1 && char.IsDigit(k[0]) ? KeyCode.Alpha0 + (k[0] - '0') : Enum.Parse<KeyCode>(k, true);
        static S1API.PhoneApp.PhoneApp Phone() => S1API.PhoneApp.PhoneApp.All.First();
    }
}
