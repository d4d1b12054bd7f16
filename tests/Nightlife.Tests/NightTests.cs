/*
 * These xUnit facts drive a simulated game host end to end to test the nightclub feature. Each
 * test opens a night or starts a game, moves the player, presses keys or clicks labelled buttons,
 * and advances frames or the game clock. It then checks club state, money, notes, drawn GUI text,
 * NPC positions and log lines. All tests share global state such as the MelonPreferences "DevKeys"
 * flag, so the tests that enable it turn it back off in a finally block. The crew tests pass one
 * lobby directory to a host run and a guest run so the two sessions can reach each other.
 */
using System.Linq;
using FortifyNightlife;
using FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using MelonHost;
using MelonLoader;
using S1API.Money;
using UnityEngine;
using Xunit;

namespace Nightlife.Tests
{
    public class NightTests : Game
    {
        [Fact]
        public void TheClubOpensAtNineAndSettlesOnceAfterFour()
        {
            OpenNight();
            Assert.True(Club.OpenHours);
            Assert.True(ClubMusic.Playing);
            float bank = Money.Online;
            // Jumping the clock to 04:00 on day 2 triggers the night's settlement. The club
            // closes, the music stops and a closing note is posted.
            GameClock.Set(2, 400);
            Host.Frames(2);
            Assert.False(ClubMusic.Playing);
            Assert.Equal("Afterglow closed", Notes.Last().title);
            Assert.Equal(1, Club.State.Nights);
            // The bank balance rises by exactly LastTake, so the whole take is paid into online
            // money and nothing else is added.
            Assert.Equal(bank + Club.State.LastTake, Money.Online);
            Assert.InRange(Club.State.LastGuests, 45, 61);
            // Replaying a full evening on the same day (21:00, 23:59, 03:00, then 04:00 again)
            // must leave Nights at 1, which shows the settlement does not repeat for a night
            // already settled.
            GameClock.Set(2, 2100); Host.Frames(2);
            GameClock.Set(2, 2359); Host.Frames(2);
            GameClock.Set(2, 300); Host.Frames(2);
            GameClock.Set(2, 400); Host.Frames(2);
            Assert.Equal(1, Club.State.Nights);
        }

        [Fact]
        public void StaffTakeTheirSpotsWhileOpenAndGoHomeAfter()
        {
            OpenNight();
            // Single throws if there are zero or several living bartenders, so this also asserts
            // exactly one is spawned.
            var bartender = People.All.OfType<Bartender0>().Single(People.Alive);
            Assert.Equal(ClubBuild.W(ClubBuild.BartenderSpot), bartender.gameObject.transform.position);
            Assert.True(bartender.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>().isVisible);
            Assert.Equal(ClubBuild.W(ClubBuild.BouncerSpots[0].local), People.All.OfType<Bouncer0>().Single(People.Alive).gameObject.transform.position);
            GameClock.Set(2, 400);
            // Forty frames after closing give the staff time to leave; People.Out then reads false
            // and the bartender is no longer visible.
            Host.Frames(40);
            Assert.False(People.Out);
            Assert.False(bartender.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>().isVisible);
        }

        [Fact]
        public void MusicNamesItselfAndTheLightsAndFogFollowIt()
        {
            OpenNight();
            // The on-screen header is the club name, three spaces, then the current track name.
            Assert.Contains(GUI.Drawn, d => d.Text == "AFTERGLOW   " + ClubMusic.Now);
            Assert.InRange(ClubMusic.Track, 0, 3);
            var speakers = ClubBuild.Root.Find("Club_Speakers").GetComponent<AudioSource>();
            Assert.True(speakers.isPlaying);
            int beat = ClubMusic.BeatIndex;
            Host.Frames(30);
            // After 30 frames the beat counter must have moved on by at least one, so the beat
            // keeps advancing while the music plays.
            Assert.True(ClubMusic.BeatIndex >= beat + 1);
            Assert.InRange(ClubMusic.Pulse, 0f, 1f);
            var fog = ClubBuild.Root.GetComponentsInChildren<Transform>(true).First(t => t.name == "Fog");
            Host.Frames(60);
            Assert.True(fog.gameObject.activeSelf);
            // Moving 80 units away from the lot centre turns the fog off, which shows the fog
            // depends on where the player is and not only on the music.
            Go(Club.LotCentre + new Vector3(0f, 0f, 80f), 30 * 5);
            Assert.False(fog.gameObject.activeSelf);
        }

        [Fact]
        public void TheDjBoothPlaysTheChosenTrackAndStepsTheVolume()
        {
            OpenNight();
            // The position is 1.4 units in front of the DJ spot in club-local space; ClubBuild.W
            // converts it to world space.
            Go(ClubBuild.W(ClubBuild.DjSpot + new Vector3(0f, 0f, 1.4f)));
            Press(KeyCode.E);
            Assert.True(Menus.Dj);
            // While the DJ menu is open the cursor is freed and movement is blocked; pressing E
            // again restores both.
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.False(PlayerSingleton<PlayerMovement>.Instance.canMove);
            Host.Frame();
            Click(ClubMusic.TrackName(2));
            Assert.Equal(2, ClubMusic.Track);
            Host.Frame();
            Assert.Contains(GUI.Drawn, d => d.Text == "Now playing: " + ClubMusic.TrackName(2));
            float v = ClubMusic.Volume;
            Click("Vol +");
            Click("Vol +");
            Click("Vol +");
            // Three "Vol +" clicks end at exactly 1 whatever the starting volume was, and one "Vol
            // -" then gives 0.9, so each step is 0.1.
            Assert.Equal(1f, ClubMusic.Volume, 3);
            Click("Vol -");
            Assert.Equal(0.9f, ClubMusic.Volume, 3);
            Host.Frames(10);
            Press(KeyCode.E);
            Assert.False(Menus.Dj);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.True(PlayerSingleton<PlayerMovement>.Instance.canMove);
        }

        [Fact]
        public void TheBarSellsADrinkForFifteenCashAndHeals()
        {
            OpenNight();
            Player.Local.Health.CurrentHealth = 50f;
            Go(ClubBuild.W(ClubBuild.BarSpot + new Vector3(1f, 0f, 0f)));
            Press(KeyCode.E);
            // The expected 4985 is the night's starting cash of 5000 less the $15 drink, and
            // health goes from 50 to 65.
            Assert.Equal(4985f, Money.Cash);
            Assert.Equal(65f, Player.Local.Health.CurrentHealth);
            Money.Cash = 10f;
            // With only $10 in hand the drink is refused and the note names the $15 price.
            Press(KeyCode.E);
            Assert.Equal("You need $15 cash.", Notes.Last().text);
        }

        [Fact]
        public void TheSafeLaundersUpToItsCapAndPaysBackLessTheCut()
        {
            OpenNight();
            Money.Cash = 12000f;
            Go(ClubBuild.W(ClubBuild.SafeSpot + new Vector3(1f, 0f, 0f)));
            Press(KeyCode.E);
            Assert.True(Menus.Safe);
            Host.Frame();
            Click("Put in $1,000");
            Assert.Equal(1000f, Club.State.Pending);
            // "Put in all" with $11,000 still in hand only tops Pending up to 10,000 and leaves
            // $2,000 in cash, so 10,000 is the safe's cap.
            Click("Put in all");
            Assert.Equal(10000f, Club.State.Pending);
            Assert.Equal(2000f, Money.Cash);
            float bank = Money.Online;
            GameClock.Set(2, 400);
            Host.Frames(2);
            // Settlement pays back 9,000 of the 10,000 laundered (10% kept as the cut) on top of
            // the take, and the safe is emptied. The zero-decimal precision allows for float
            // rounding.
            Assert.Equal(bank + Club.State.LastTake + 9000f, Money.Online, 0);
            Assert.Equal(0f, Club.State.Pending);
        }

        [Fact]
        public void CurfewPassesThePlayerOnTheLotButNotOffIt()
        {
            OpenNight();
            // Standing on the club lot during open hours is exempt from curfew, while a spot 60
            // units away is not.
            Assert.False(CurfewManager.IsViolatingCurfew(Player.Local));
            Go(new Vector3(60f, 0f, 0f));
            Assert.True(CurfewManager.IsViolatingCurfew(Player.Local));
        }

        [Fact]
        public void TheFoodTruckParksFromOneAndLeavesAtFour()
        {
            OpenNight();
            GameClock.Set(2, 100);
            Host.Frames(30 * 6);
            Assert.True(FortifyApi.FoodTruckParkedBy("nightlife"));
            // While the truck is parked for "nightlife", another caller's park request is refused.
            Assert.False(FortifyApi.ParkFoodTruck("someone_else", Vector3.zero, 0f));
            GameClock.Set(2, 400);
            Host.Frames(30 * 6);
            Assert.False(FortifyApi.FoodTruckParkedBy("nightlife"));
        }
    }

    public class RaidTests : Game
    {
        /// <summary>
        /// Enables dev keys, opens the night, presses Quote to start a raid and runs one frame so
        /// the goons spawn. Callers must reset DevKeys afterwards.
        /// </summary>
        static void Raid()
        {
            MelonPreferences.Set("FortifyNightlife", "DevKeys", "true");
            OpenNight();
            Press(KeyCode.Quote);
            Host.Frame();
        }

        [Fact]
        public void ARaidFoughtOffRaisesPopularity()
        {
            try
            {
                Raid();
                var goons = S1API.Cartel.Cartel.Instance.GoonPool.Spawned.ToList();
                Assert.Equal(3, goons.Count);
                Assert.Contains(GUI.Drawn, d => d.Text == "THE BENZIES ARE HITTING AFTERGLOW   3 left");
                float pop = Club.State.Popularity;
                // Dealing 1000 damage to each of the three goons ends the raid as defended and
                // adds 5 to popularity.
                foreach (var g in goons) g.GameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>().Health.TakeDamage(1000f);
                Host.Frames(2);
                Assert.Equal("Afterglow defended", Notes.Last().title);
                Assert.Equal(pop + 5f, Club.State.Popularity);
            }
            finally { MelonPreferences.Set("FortifyNightlife", "DevKeys", "false"); }
        }

        [Fact]
        public void ARaidLeftAloneCostsTheNightUnlessSecurityWasBought()
        {
            try
            {
                Raid();
                // Leaving the raid unattended lets it resolve against the club; the log line and
                // the settlement note both record the shoot-up.
                Go(new Vector3(300f, 0f, 300f), 2);
                Assert.Contains(MelonLogger.Lines, l => l.EndsWith("Club raid Afterglow (3) the Benzies shot it up"));
                GameClock.Set(2, 400);
                Host.Frames(2);
                Assert.Contains("The Benzies shot the place up", Notes.Last().text);
            }
            finally { MelonPreferences.Set("FortifyNightlife", "DevKeys", "false"); }
        }
    }

    public class CrewTests : Game
    {
        [Fact]
        public void AGuestFollowsTheHostsClubAndMusic()
        {
            // NewDir gives each test fresh directories, and the shared lobby is what links the
            // host and guest sessions.
            var lobby = NewDir();
            OpenNight(lobby: lobby);
            Host.Frames(20);
            int track = ClubMusic.Track;
            Start(lobby: lobby, guest: true, hhmm: 2100);
            Go(Inside, 40);
            Assert.True(FortifyApi.IsGuest);
            Assert.True(Club.Owned);
            Assert.NotNull(ClubBuild.Root);
            // The guest did not choose a track, so matching the host's track shows the guest's
            // music follows the host's.
            Assert.Equal(track, ClubMusic.Track);
        }

        [Fact]
        public void AGuestsDjRequestIsPlayedByTheHost()
        {
            var lobby = NewDir();
            var save = NewDir();
            OpenNight(save: save, lobby: lobby);
            // The host saves before the guest joins so that it can later be restarted from that
            // save.
            Singleton<SaveManager>.Instance.Save();
            Host.Frames(20);
            Start(lobby: lobby, guest: true, hhmm: 2100);
            Go(Inside, 40);
            Go(ClubBuild.W(ClubBuild.DjSpot + new Vector3(0f, 0f, 1.4f)));
            Press(KeyCode.E);
            Host.Frame();
            Click(ClubMusic.TrackName(3));
            // Restarting the host from its save with the same lobby and finding track 3 shows the
            // guest's DJ request reached the host.
            Start(save, lobby: lobby, hhmm: 2100);
            Go(Inside, 10);
            Assert.Equal(3, ClubMusic.Track);
        }
    }

    public class KitTests : Game
    {
        [Fact]
        public void AClickIsTakenByOneButtonAndExpiresAfterAFrame()
        {
            var r = new Rect(100f, 100f, 50f, 20f);
            // Input coordinates count y from the bottom and GUI rects from the top, so
            // Screen.height - 110 lands at GUI y 110, inside the rect's 100 to 120 band.
            Input.Click(0, new Vector2(110f, Screen.height - 110f));
            Ui.Capture();
            Assert.True(Ui.Hover(r));
            // A button outside the click point returns false and must not consume the click, so
            // the next button still receives it.
            Assert.False(Ui.Button(new Rect(0f, 0f, 10f, 10f), "elsewhere"));
            Assert.True(Ui.Button(r, "here"));
            Ui.Capture();              // the frame's next OnGUI pass
            // A second capture in the same frame finds the click already taken by the button
            // above.
            Assert.False(Ui.Click(r));
            Input.EndFrame();
            Input.Click(0, new Vector2(110f, Screen.height - 110f));
            Ui.Capture();
            Input.EndFrame();
            // A disabled button returns false even when clicked.
            Assert.False(Ui.Button(r, "disabled", enabled: false));
            Time.Step(0.1f); Ui.Capture();
            Time.Step(0.1f); Ui.Capture();
            // After two further 0.1-second steps with captures, the earlier click has expired and
            // no longer registers.
            Assert.False(Ui.Click(r));
        }

        [Fact]
        public void DevKeysDoNothingUntilAllowed()
        {
            Start();
            Input.Hold(KeyCode.LeftAlt);
            try
            {
                // With Alt held but DevKeys off, Alt+0 does nothing. Once allowed, it grants the
                // club and sets online money to 100,000.
                Press(KeyCode.Alpha0);
                Assert.False(Club.Owned);
                MelonPreferences.Set("FortifyNightlife", "DevKeys", "true");
                Press(KeyCode.Alpha0);
                Assert.True(Club.Owned);
                Assert.Equal(100000f, Money.Online);
            }
            finally { Input.Release(KeyCode.LeftAlt); MelonPreferences.Set("FortifyNightlife", "DevKeys", "false"); }
        }
    }
}
