/*
 * Each test drives the mod through the Game helpers: it starts a fresh game or buys the club at
 * its sign, steps frames at 30 a second, then checks club state, money, notices, drawn GUI text
 * and scene objects found by name. The classes cover startup, the sale, the build and upgrades,
 * and save and load. Tests that change a preference or a private field set it back in a finally
 * block, because every test shares the one loaded mod.
 */
using System.Linq;
using System.Reflection;
using FortifyNightlife;
using FybCommon;
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Instancing;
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
    public class StartTests : Game
    {
        [Fact]
        public void BootRegistersTheClubAndPatchesTheCurfew()
        {
            // The Game constructor has already run Host.Load, so OnInitializeMelon has run before
            // this check.
            Assert.True(NightCore.Ok);
            Assert.Contains(MelonLogger.Lines, l => l.Contains("Nightlife loaded."));
            // Harmony reports every patch on the curfew check; the postfix must be declared by a
            // class named ClubCurfew.
            var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(CurfewManager), nameof(CurfewManager.IsViolatingCurfew)));
            Assert.Contains(patches.Postfixes, p => p.PatchMethod.DeclaringType.Name == "ClubCurfew");
            // A fresh save directory means the data layer is ready and no club is owned yet.
            Start();
            Assert.True(FortifyApi.DataReady);
            Assert.False(Club.Owned);
        }

        [Fact]
        public void AFailedStartShowsTheWarningInTheMainScene()
        {
            // The private static flag is set through reflection to fake a failed start, and the
            // finally block restores it so later tests see a working mod.
            var ok = typeof(NightCore).GetField("_ok", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                ok.SetValue(null, false);
                // OnGUI is called directly after clearing Drawn, without Host.Frame, so only this
                // call's drawings are checked.
                Host.Mod.OnSceneWasInitialized(1, "Main");
                GUI.Drawn.Clear();
                Host.Mod.OnGUI();
                Assert.Contains(GUI.Drawn, d => d.Text.StartsWith("Nightlife couldn't start."));
            }
            finally { ok.SetValue(null, true); }
        }

        /// <summary>
        /// "Auto" expects (112, -51), the position of the first tree Host places. The padded,
        /// lower-case third case expects that such a value still selects a lot.
        /// </summary>
        [Theory]
        [InlineData("Auto", 112f, -51f)]
        [InlineData("Downtown", 70f, -34f)]
        [InlineData(" south ", 34f, -76f)]
        public void TheLotFollowsThePreferenceAndIsReserved(string pref, float x, float z)
        {
            try
            {
                // The preference is set before Start so the lot is chosen when the game loads. The
                // finally block puts back "Auto", because preferences outlive the test.
                NightCore.LotPref.Value = pref;
                Start();
                Assert.Equal(new Vector3(x, 0f, z), Club.LotCentre);
                var area = GameObject.Find("FYB_ReservedAreas").transform.Find("nightlife_club");
                Assert.Equal(new Vector3(x, 0f, z), area.position);
            }
            finally { NightCore.LotPref.Value = "Auto"; }
        }
    }

    public class SaleTests : Game
    {
        [Fact]
        public void TheSignStandsAndTheSaleNoticeComesOnceAfterTwentyFiveSeconds()
        {
            // 30 * 26 = 780 frames is 26 seconds at 1/30 s a frame, just past the 25 second delay.
            // The second run reloads the same save directory and must add no notice, so the
            // once-only state has to survive the save.
            var save = NewDir();
            Start(save);
            Assert.NotNull(GameObject.Find("Afterglow_ForSale"));
            Host.Frames(30 * 26);
            Assert.Equal("Afterglow is for sale", Notes.Last().title);
            int told = Notes.Count(n => n.title == "Afterglow is for sale");
            Singleton<SaveManager>.Instance.Save();
            Start(save);
            Host.Frames(30 * 26);
            Assert.Equal(told, Notes.Count(n => n.title == "Afterglow is for sale"));
        }

        [Fact]
        public void TheUseKeyAtTheSignBuysTheClubFromBankThenCash()
        {
            // 60000 + 20000 = 80000 covers the 75000 price. The bank gives all of its 60000 and
            // cash gives the remaining 15000, so 20000 - 15000 leaves 5000.
            Start(bank: 60000f, cash: 20000f);
            Go(Sign);
            // Go steps one frame, so OnGUI has drawn the prompt by now, and the last "[E]" label
            // is the newest one.
            Assert.Equal("[E] Buy this lot and open Afterglow nightclub ($75,000)", GUI.Drawn.Last(d => d.Text.StartsWith("[E]")).Text);
            Press(KeyCode.E);
            Assert.True(Club.Owned);
            Assert.Equal(0f, Money.Online);
            Assert.Equal(5000f, Money.Cash);
            Assert.Equal("Afterglow is yours", Notes.Last().title);
        }

        [Fact]
        public void TooLittleMoneyAtTheSignOnlyShowsThePrice()
        {
            // 60000 + 1000 = 61000 is below 75000, so only the price line shows and E changes
            // nothing.
            Start(bank: 60000f, cash: 1000f);
            Go(Sign);
            Assert.Contains(GUI.Drawn, d => d.Text == "Afterglow nightclub: $75,000 to buy (you have $61,000)");
            Press(KeyCode.E);
            Assert.False(Club.Owned);
        }

        [Fact]
        public void ThePhoneAppBuysTheClubOrSaysWhatIsMissing()
        {
            Start(bank: 1000f, cash: 0f);
            var app = S1API.PhoneApp.PhoneApp.All.Single();
            app.Open();
            // Tap finds the button by its label text. With only 1000 the app reports what is
            // missing instead of buying.
            Assert.True(app.Tap("Buy for"));
            Assert.Contains(app.Texts(), t => t.text == "You need $75,000 (you have $1,000).");
            Money.Online = 80000f;
            // Cash is 0 here, so the whole price comes from the bank: 80000 - 75000 = 5000. At
            // 12:00 the club reads as closed.
            Assert.True(app.Tap("Buy for"));
            Assert.True(Club.Owned);
            Assert.Equal(5000f, Money.Online);
            Assert.Contains(app.Texts(), t => t.text.StartsWith("Closed. Doors open at 9 PM"));
        }
    }

    public class BuildTests : Game
    {
        [Fact]
        public void TheBoughtClubGoesUpOnItsLotWithSpeakersFogAndSpots()
        {
            BuyAtSign();
            Assert.NotNull(ClubBuild.Root);
            // The x position is compared to 2 decimal places.
            Assert.Equal(Club.LotCentre.x, ClubBuild.Root.position.x, 2);
            Assert.NotNull(ClubBuild.Root.Find("Club_Speakers").GetComponent<AudioSource>());
            // Passing true includes inactive children in the count.
            Assert.Equal(2, ClubBuild.Root.GetComponentsInChildren<Transform>(true).Count(t => t.name == "FogMachine"));
            Assert.Equal(8, ClubBuild.DanceSpots.Count);
            Assert.Null(GameObject.Find("Afterglow_ForSale"));
            Assert.True(Club.OnLot(Inside));
            // The handrails fall away from the porch with the steps.
            var rail = ClubBuild.Root.GetComponentsInChildren<Transform>(true).First(c => c.localScale.x == 0.05f && c.localScale.y > 0.5f && Mathf.Abs(c.localPosition.x) == 1.5f);
            var along = rail.localRotation * Vector3.up;
            Assert.True(along.y * along.z < 0f);
        }

        [Fact]
        public void TreesOnTheLotAreSunkAndOthersStay()
        {
            BuyAtSign();
            var im = Singleton<InstancingManager>.Instance;
            // Host.Trees stores each tree as a pixel colour (x, y, z), so g is the height. Pixel 0
            // is the tree at (112, -51) on the east lot, sunk to -5000. Pixel 3 is the tree at
            // (60, 20) by the square and stays at 0.
            var px = im.BackedInstanceObjects[0].PositionData.GetPixels();
            Assert.Equal(-5000f, px[0].g);
            Assert.Equal(0f, px[3].g);
            // Clearings that no longer cover a tree: the original is bound and drawn again.
            FortifyApi.AddTreeClearing("nightlife_club", new Vector3(-400f, 0f, -400f), 17f);
            FortifyApi.AddTreeClearing("nightlife_front", new Vector3(-400f, 0f, -400f), 7f);
            Host.Frame();
            Assert.Equal(0f, im.BackedInstanceObjects[0].PositionData.GetPixels()[0].g);
            // Same checks that the drawn texture is the very object held in BackedInstanceObjects.
            Assert.Same(im.BackedInstanceObjects[0].PositionData, im.Drawing[0]);
        }

        [Fact]
        public void TreesComeBackWhenAnotherModTakesTheLead()
        {
            BuyAtSign();
            var root = GameObject.Find("WS_TreeClearings").transform;
            // The child whose name starts with "L|" is renamed for another owner and given the
            // current unscaled time as its x position. After one frame the mod must restore the
            // trees it had sunk.
            var lead = Enumerable.Range(0, root.childCount).Select(root.GetChild).First(c => c.name.StartsWith("L|"));
            lead.name = "L|Other";
            lead.localPosition = new Vector3(Time.unscaledTime, 0f, 0f);
            Host.Frame();
            var im = Singleton<InstancingManager>.Instance;
            Assert.Equal(0f, im.BackedInstanceObjects[0].PositionData.GetPixels()[0].g);
            Assert.Same(im.BackedInstanceObjects[0].PositionData, im.Drawing[0]);
        }

        [Fact]
        public void EachUpgradeIsBoughtOnceFromTheBankInThePhoneApp()
        {
            // The club takes 75000, and the remaining 71000 must pay exactly for the six upgrades,
            // since the bank ends at 0. Each tap on "Buy" buys one upgrade.
            BuyAtSign(bank: 75000f + 71000f);
            var app = S1API.PhoneApp.PhoneApp.All.Single();
            app.Open();
            for (int i = 0; i < 6; i++) Assert.True(app.Tap("Buy"));
            Assert.All(Enumerable.Range(0, 6), i => Assert.True(Club.Has(i)));
            Assert.Equal(0f, Money.Online);
            // Buying an owned upgrade again is refused, and the count stays at 6.
            Assert.False(Club.BuyUpgrade(0));
            Assert.Equal(6, Club.Upgrades);
        }

        [Fact]
        public void AnUpgradeTheBankCantCoverIsRefused()
        {
            // Only 5000 is left after the club; upgrade 4 costs more, so it is refused and the
            // bank is untouched.
            BuyAtSign(bank: 75000f + 5000f);
            Assert.False(Club.BuyUpgrade(4));
            Assert.False(Club.Has(4));
            Assert.Equal(5000f, Money.Online);
        }

        [Fact]
        public void TheTerraceGoesUpWhenBought()
        {
            // 95000 leaves 20000 for upgrade 5. The terrace is built on the next frame, not inside
            // the purchase call.
            BuyAtSign(bank: 95000f);
            Assert.False(ClubTerrace.Built);
            Assert.True(Club.BuyUpgrade(5));
            Host.Frame();
            Assert.True(ClubTerrace.Built);
            Assert.NotNull(GameObject.Find("Afterglow_Terrace"));
        }
    }

    public class SaveTests : Game
    {
        [Fact]
        public void TheClubSurvivesSaveAndLoadAndLeavingResetsIt()
        {
            var save = NewDir();
            // 85000 leaves 10000 for upgrade 0, which this test expects to show up as State.Sound
            // after the reload.
            BuyAtSign(bank: 85000f, save: save);
            Club.BuyUpgrade(0);
            Singleton<SaveManager>.Instance.Save();
            // Leaving to the menu must clear the ownership and the build before the same save is
            // loaded again.
            Singleton<LoadManager>.Instance.ExitToMenu();
            Assert.False(Club.Owned);
            Assert.Null(ClubBuild.Root);
            Start(save);
            Assert.True(Club.Owned && Club.State.Sound);
            // The default "Auto" preference gives the "East" lot.
            Assert.Equal("East", Club.State.Lot);
            Assert.NotNull(ClubBuild.Root);
        }

        [Fact]
        public void UnreadableBooksStartFresh()
        {
            var save = NewDir();
            System.IO.Directory.CreateDirectory(save);
            // The save file's Nightlife entry is not JSON. Loading must log the problem and start
            // with no club, not throw.
            System.IO.File.WriteAllText(System.IO.Path.Combine(save, "FortifyNightlife.json"), "{\"Data\":{\"Nightlife\":\"not json\"},\"Events\":[]}");
            Start(save);
            Assert.False(Club.Owned);
            Assert.Contains(MelonLogger.Lines, l => l.Contains("Couldn't read the club's books"));
        }
    }
}
