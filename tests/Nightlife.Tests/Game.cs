// Runs the mod the way the program does: NightCore loaded by the MelonHost runner on the
// stand-in game, a fresh game per test. The mod's state is static, so tests run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using FortifyNightlife;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nightlife.Tests
{
    public abstract class Game
    {
        protected Game() => Host.Load(typeof(NightCore).Assembly);

        protected static string NewDir() => Path.Combine(Path.GetTempPath(), "nl-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>A new game; 70 frames let the sale sign's two-second retry come round.</summary>
        protected static void Start(string save = null, float bank = 100000f, float cash = 5000f, int day = 1, int hhmm = 1200, string lobby = null, bool guest = false)
        {
            S1API.Money.Money.Online = bank;
            S1API.Money.Money.Cash = cash;
            GameClock.Set(day, hhmm);
            Host.StartGame(save ?? NewDir(), guest, lobby);
            Host.Frames(70);
        }

        protected static Vector3 Sign => Club.LotCentre + Quaternion.Euler(0f, Club.LotYaw, 0f) * new Vector3(0f, 0f, 11f);
        protected static Vector3 Inside => ClubBuild.W(new Vector3(0f, 0.1f, 2f));
        protected static List<(string title, string text)> Notes => Singleton<NotificationsManager>.Instance.Sent;

        protected static void Go(Vector3 p, int frames = 1) { Player.Local.transform.position = p; Host.Frames(frames); }

        protected static void Press(KeyCode k)
        {
            Input.Press(k);
            Host.Frame();
            Input.Release(k);
        }

        /// <summary>Clicks the drawn text, as the player does with the mouse.</summary>
        protected static void Click(string text)
        {
            var d = Host.Drawn(text) ?? throw new Xunit.Sdk.XunitException("nothing drawn reads " + text);
            Host.Click(d.Rect.center.x, d.Rect.center.y);
            Host.Frame();
        }

        protected static void BuyAtSign(float bank = 100000f, string save = null, string lobby = null)
        {
            Start(save, bank, lobby: lobby);
            Go(Sign);
            Press(KeyCode.E);
            Host.Frame();
        }

        /// <summary>The club bought, the clock at 9 PM and the player inside.</summary>
        protected static void OpenNight(string save = null, string lobby = null)
        {
            BuyAtSign(save: save, lobby: lobby);
            GameClock.Set(1, 2100);
            Go(Inside, 30);
        }
    }
}
