/*
 * Walks the menu flows by clicking buttons by name with Click, checking panels with Active and
 * pressing Button components directly. It then checks GameData, ObscuredPrefs, the fake server's
 * records and the counters kept by the stubs Social, NativeShare, UnityPurchasing,
 * Application.OpenedUrls and AndroidJavaObject. After Launch the daily bonus panel is open, so
 * tests that need the main menu click BonusExitButton first; tests that use LaunchPlayer go
 * straight to the menu buttons. The time spans given to Host.RunFor follow animation and request
 * lengths.
 */
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using PaperPlaneTools;
using Snow.Main;
using Snow.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Tests.Play;
using CharacterController = Snow.Main.CharacterController;

namespace Tests
{
    /// <summary>Jobs 11 to 24: tutorial, penguins, hatching, shop, premium, settings, sharing, bonuses, ads, keys.</summary>
    public class MenuTests : Checked
    {
        /// <summary>
        /// The ?. operator gives null when the image has no sprite, and null never equals any of
        /// the names compared below.
        /// </summary>
        static string TutorialText => GameObject.Find("TutorialText").GetComponent<Image>().sprite?.name;

        /// <summary>
        /// The tutorial first shows img_text_01. While the press is held it reaches img_text_02 and
        /// draws a 13-point arc, and JumpPower then stays fixed at the perfect charge. After the
        /// release it counts one tutorial jump and moves on to img_text_05, then img_text_07.
        /// Skipping returns to the main menu and saves FinishTutorial.
        /// </summary>
        [Fact]
        public void TutorialDrawsTheArcStopsAtAPerfectChargeAndSavesTheChoice()
        {
            Launch();
            Click("BonusExitButton");
            StartRound();
            Assert.Equal("img_text_01", TutorialText);
            Host.Press(Example.Program.PressPoint);
            Host.RunUntil(() => TutorialText == "img_text_02", 10);
            var line = GameObject.Find("TutorialLine(Clone)").GetComponent<LineRenderer>();
            Assert.Equal(13, line.positionCount);
            float power = BottleManager.Instance.JumpPower;
            Host.RunFor(0.5f);
            Assert.Equal(power, BottleManager.Instance.JumpPower);
            Host.Release();
            Host.RunFor(2);
            Assert.Equal(1, Game.TutorialCount);
            Assert.Equal("img_text_05", TutorialText);
            Host.RunFor(5);
            Assert.Equal("img_text_07", TutorialText);

            Click("TutorialSkipButton");
            Assert.Equal(GameStauts.MAIN_MENU, Game.GameStatus);
            Assert.True(ObscuredPrefs.GetBool("FinishTutorial"));
        }

        /// <summary>
        /// A 0.1 s press is too short: the tutorial shows img_text_03, keeps TutorialCount at 0 and
        /// moves to img_text_04 two seconds later.
        /// </summary>
        [Fact]
        public void AShortTutorialJumpAsksForARetry()
        {
            Launch();
            Click("BonusExitButton");
            StartRound();
            Host.Press(Example.Program.PressPoint);
            Host.RunFor(0.1f);
            Host.Release();
            Host.RunFor(0.5f);
            Assert.Equal("img_text_03", TutorialText);
            Assert.Equal(0, Game.TutorialCount);
            Host.RunFor(2);
            Assert.Equal("img_text_04", TutorialText);
        }

        [Fact]
        public void PenguinListPagesOwnedPenguinsAndChoosingOneMakesItActive()
        {
            LaunchPlayer();
            // The owned list is 0-0 to 12-0 plus 1-1, 14 penguins in all, which fills two pages.
            // With 1-1 active, the second page is shown (x = -1080) and its dot is lit.
            Game.GameData.ownCharacterList = Enumerable.Range(0, 13).Select(i => (ObscuredString)(i + "-0")).ToList();
            Game.GameData.ownCharacterList.Add("1-1");
            Game.GameData.activeCharacter = "1-1";
            Click("PenguinsButton");
            Transform pages = GameObject.Find("Pages").transform;
            Assert.Equal(2, pages.childCount);
            Assert.Equal(2, GameObject.Find("Dots").transform.childCount);
            Assert.Equal(Color.white, GameObject.Find("Dots").transform.GetChild(1).GetComponent<Image>().color);
            Assert.Equal(-1080, pages.GetComponent<RectTransform>().anchoredPosition.x);
            Assert.Equal("14 / 8", GameObject.Find("PenguinCount").GetComponent<TMPro.TextMeshProUGUI>().text);

            // The third entry of the first page is 2-0. Pressing it saves 2-0 as the active
            // penguin, spawns penguin2 under PenguinParent and shows its Selected mark.
            pages.GetChild(0).GetChild(2).GetComponent<Button>().Press();
            Assert.Equal("2-0", (string)Game.GameData.activeCharacter);
            Assert.Equal("2-0", ObscuredPrefs.GetString("ActiveCharacterId"));
            Assert.Equal("penguin2(Clone)", Game.PenguinParent.GetChild(0).name);
            Assert.True(pages.GetChild(0).GetChild(2).Find("Selected").gameObject.activeSelf);

            Transform preview = GameObject.Find("penguin").transform;
            Quaternion before = preview.rotation;
            Host.RunFor(0.2f);
            Assert.NotEqual(before.eulerAngles.y, preview.rotation.eulerAngles.y);
            var drag = GameObject.Find("DragRoot").GetComponent<CharacterDragHandler>();
            // A drag with delta x = -40 turns the preview by +20°, half the delta with the sign
            // reversed. The modulo matches eulerAngles, which reports angles in [0, 360), and the
            // precision of 1 compares to one decimal place.
            var data = new PointerEventData(null) { delta = new Vector2(-40, 0) };
            drag.OnBeginDrag(data);
            Host.RunFor(0.1f);
            float y = preview.eulerAngles.y;
            drag.OnDrag(data);
            Host.RunFor(0.2f);
            Assert.Equal((y + 20) % 360, preview.eulerAngles.y, 1);
            drag.OnEndDrag(data);
            Host.RunFor(0.2f);
            // Once the drag ends, the preview turns on its own again and moves away from the
            // dragged angle.
            Assert.NotEqual((y + 20) % 360, preview.eulerAngles.y, 1);

            // A drag past the threshold snaps to the other page and lights its dot
            var snap = GameObject.Find("PageView").GetComponent<ScrollSnapRect>();
            snap.OnBeginDrag(data);
            snap.OnDrag(new PointerEventData(null) { delta = new Vector2(400, 0) });
            snap.OnEndDrag(data);
            Assert.Equal(0, snap.CurrentPage);
            Assert.Equal(0, pages.GetComponent<RectTransform>().anchoredPosition.x);
            Assert.Equal(Color.white, GameObject.Find("Dots").transform.GetChild(0).GetComponent<Image>().color);

            // The out button returns the status to MAIN_MENU and hides the penguin panel.
            Click("PenguinsOutButton");
            Assert.Equal(GameStauts.MAIN_MENU, Game.GameStatus);
            Assert.False(UIController.Instance.Penguins.activeSelf);
        }

        /// <summary>
        /// 100 gems pay for one hatch, leaving 0. The server picks an id from GachaIds and records
        /// it as owned, and the hatched penguin is placed at index 0 of the owned list. Try Again
        /// sends reopen with the previous id, replacing it on the server so the owned count stays
        /// the same, and is then hidden. Play makes the new penguin active and starts a round,
        /// bringing RoundsPlayed to 2 after the earlier round.
        /// </summary>
        [Fact]
        public void HatchingWithGemsUnlocksTheServersCharacterAndTryAgainRerolls()
        {
            var server = LaunchPlayer();
            StartRound();
            EndRound();
            Game.GameData.gemCount = 100;
            Click("GameOverPenguinsButton");
            Click("EggButton");
            Host.RunFor(3);
            Assert.True(Active("GachaStep4"));
            string id = Game.GameData.ownCharacterList[0];
            Assert.Contains(id, Example.Scenes.GachaIds);
            Assert.Equal(0, (long)Game.GameData.gemCount);
            Assert.Equal(1, (int)Game.GameData.unlockedGachaCharacters);
            Assert.Equal(1, ObscuredPrefs.GetInt("UnlockedCharacters"));
            Assert.Contains(id, server.OwnedOf("player-1"));
            Assert.True(Active("TryAgainButton"));

            int owned = server.OwnedOf("player-1").Length;
            Click("TryAgainButton");
            Host.RunFor(3);
            string second = Game.GameData.ownCharacterList[0];
            Assert.Contains(server.Received, r => r.path == "jumping/open/character" && r.body.Contains("\"reopen\":true,\"characterId\":\"" + id + "\""));
            Assert.Equal(owned, server.OwnedOf("player-1").Length);
            Assert.Contains(second, server.OwnedOf("player-1"));
            Assert.Equal(1, (int)Game.GameData.unlockedGachaCharacters);
            Assert.False(Active("TryAgainButton"));

            Click("GachaPlayButton");
            Assert.Equal(second, (string)Game.GameData.activeCharacter);
            Assert.Equal(GameStauts.PLAYING, Game.GameStatus);
            Assert.Equal(2, ObscuredPrefs.GetLong("RoundsPlayed"));
        }

        /// <summary>
        /// Without network the egg opens NetworkFailPopUp, and Cancel closes it. With no coupons or
        /// gems it opens NotEnoughPopUp. A coupon the server does not hold fails back to
        /// GachaStep1. With both currencies, PickPopUp lets the player choose a coupon, which takes
        /// one coupon from the client and one from the server and leaves the gems untouched.
        /// </summary>
        [Fact]
        public void HatchingChecksNetworkAndCurrencyAndCanUseACoupon()
        {
            var server = LaunchPlayer();
            Click("PenguinsButton");
            Application.internetReachability = NetworkReachability.NotReachable;
            Click("EggButton");
            Assert.True(Active("NetworkFailPopUp"));
            Click("NetworkFailOk");
            Click("EggButton");
            Click("NetworkFailPopUpCancel");
            Assert.False(Active("NetworkFailPopUp"));
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

            Click("EggButton");
            Assert.True(Active("NotEnoughPopUp"));
            Click("NotEnoughClose");

            // A coupon the server does not hold fails and returns to the egg
            Game.GameData.cupponCount = 1;
            Click("EggButton");
            Host.RunFor(3);
            Assert.True(Active("NetworkFailPopUp"));
            Assert.True(Active("GachaStep1"));
            Click("NetworkFailOk");

            server.SetCoupons("player-1", 2);
            Game.GameData.cupponCount = 2;
            Game.GameData.gemCount = 100;
            Click("EggButton");
            Assert.True(Active("PickPopUp"));
            Click("PickCoupon");
            Host.RunFor(3);
            Assert.Equal(1, (int)Game.GameData.cupponCount);
            Assert.Equal(1, server.CouponsOf("player-1"));
            Assert.Equal(100, (long)Game.GameData.gemCount);
            Assert.True(Active("GachaStep4"));

            // A Try Again that cannot reach the server keeps the hatched penguin
            string hatched = Game.GameData.ownCharacterList[0];
            // Disposing the server makes Try Again fail, so the hatched penguin stays at index 0
            // and the flow returns to GachaStep1.
            server.Dispose();
            Click("TryAgainButton");
            Host.RunFor(3);
            Assert.Equal(hatched, (string)Game.GameData.ownCharacterList[0]);
            Assert.True(Active("GachaStep1"));
        }

        /// <summary>
        /// On Android with a failed sign-in, buying eggs opens GooglePlayPopUp first. Once signing
        /// in from that popup succeeds, loginType changes to 1.
        /// </summary>
        [Fact]
        public void GuestsAreSentToSignInBeforeBuyingEggs()
        {
            Launch(RuntimePlatform.Android, configure: s => Social.SignInSucceeds = false);
            Click("BonusExitButton");
            Game.OnBuyEggs(0);
            Assert.True(Active("GooglePlayPopUp"));
            Social.SignInSucceeds = true;
            Click("GooglePlaySignIn");
            Host.RunFor(1);
            Assert.Equal(1, (int)Snow.User.UserDataManager.Instance._userData.loginType);
        }

        /// <summary>
        /// The small egg button is disabled while its purchase runs and enabled again within 0.5 s,
        /// when the purchase fails and PurchaseFailPopUp opens.
        /// </summary>
        [Fact]
        public void AnUnpaidEggPackShowsThePurchaseFailureAndEnablesTheButtons()
        {
            LaunchPlayer();
            Click("PenguinsButton");
            Click("BuyEggsButton");
            Button small = GameObject.Find("SmallEggButton").GetComponent<Button>();
            small.Press();
            Assert.False(small.interactable);
            Host.RunFor(0.5f);
            Assert.True(small.interactable);
            Assert.True(Active("PurchaseFailPopUp"));
        }

        /// <summary>
        /// On iPhone the premium screen shows its EULA. A failed buy opens PurchaseFailPopUp and
        /// leaves the buy button enabled, Restore calls UnityPurchasing once, and Close returns to
        /// the main menu.
        /// </summary>
        [Fact]
        public void PremiumScreenBuysRestoresAndCloses()
        {
            Launch(RuntimePlatform.IPhonePlayer, SystemLanguage.Korean);
            Click("BonusExitButton");
            Click("PremiumButton");
            Assert.True(Active("Premium"));
            Assert.True(Active("PremiumEula"));
            Click("PremiumBuyButton");
            Assert.True(Active("PurchaseFailPopUp"));
            Assert.True(GameObject.Find("PremiumBuyButton").GetComponent<Button>().interactable);
            Click("PremiumRestoreButton");
            Assert.Equal(1, UnityPurchasing.Restores);
            Click("PremiumCloseButton");
            Assert.True(UIController.Instance.MainMenu.activeSelf);
            Assert.False(Active("Premium"));
        }

        /// <summary>
        /// The settings button opens and closes the three toggles. Each toggle swaps its sprite to
        /// the "2" image and saves false. The prefs are read with a default of true, so the asserts
        /// fail if no value was written.
        /// </summary>
        [Fact]
        public void SettingsSlideOutAndTheTogglesAreSaved()
        {
            LaunchPlayer();
            Click("SettingButton");
            Assert.True(Active("RateButton") && Active("VibrationButton") && Active("SoundButton"));
            Click("SoundButton");
            Assert.False(Game.GameData.enableSound);
            Assert.Equal("sound2", GameObject.Find("SoundButton").GetComponent<Image>().sprite.name);
            Assert.False(ObscuredPrefs.GetBool("SoundSettings", true));
            Click("VibrationButton");
            Assert.False(ObscuredPrefs.GetBool("VibrationSettings", true));
            Assert.Equal("vibration2", GameObject.Find("VibrationButton").GetComponent<Image>().sprite.name);
            Click("SettingButton");
            Assert.False(Active("SoundButton"));
        }

        /// <summary>
        /// On Android, Rate opens the store URL with the game's id, Rank shows the leaderboard
        /// once, and Achievements still opens its screen within 0.5 s after Social.SignOut.
        /// </summary>
        [Fact]
        public void RateRankingAndAchievementsOpenTheirScreens()
        {
            Launch(RuntimePlatform.Android);
            Click("BonusExitButton");
            Click("SettingButton");
            Click("RateButton");
            Assert.Contains("market://details?id=io.example.jumping", Application.OpenedUrls);
            Click("SettingButton");
            Click("RankButton");
            Assert.Equal(1, Social.LeaderboardShown);
            Social.SignOut();
            Click("AchievementButton");
            Host.RunFor(0.5f);
            Assert.Equal(1, Social.AchievementsShown);
        }

        [Fact]
        public void SharingTakesAScreenshotAndSharesTheScore()
        {
            LaunchPlayer();
            // Clearing firstFishReward keeps the welcome panel, opened at round end in
            // TheWelcomeBonusFollowsTheFirstFishReward, from appearing over the game-over screen.
            Game.GameData.firstFishReward = false;
            StartRound();
            Jump(PowerToNext() + 0.3f);
            EndRound();
            Click("ShareButton");
            // The share runs asynchronously. It sends the score text ending with
            // Constants.HASH_TAG and a screenshot file that must exist at LastPath.
            Assert.True(Host.RunUntil(() => NativeShare.LastText != null, 2));
            Assert.StartsWith("I scored 1 in Jumping!\nAndroid : https://play.google.com", NativeShare.LastText);
            Assert.EndsWith(Constants.HASH_TAG, NativeShare.LastText);
            Assert.True(File.Exists(NativeShare.LastPath));
        }

        [Fact]
        public void TheDailyWheelPaysThePrizeOfItsAngle()
        {
            Launch();
            // The fixed seed makes the wheel stop at the same angle on every run.
            Random.InitState(7);
            long gems = Game.GameData.gemCount;
            Click("SpinItButton");
            Assert.False(GameObject.Find("SpinItButton").GetComponent<Button>().interactable);
            Host.RunFor(5);
            float angle = UIController.Instance.Roulette.rectTransform.localEulerAngles.z;
            int[] prizes = { 20, 30, 10, 50, 10, 30, 20, 10, 20 };
            // Each prize covers 45° centred on a multiple of 45°. For example, an angle of 100°
            // gives floor(122.5 / 45) = 2, a prize of 10. Angles of 337.5° and above give index 8,
            // whose 20 repeats the 20 at index 0.
            int prize = prizes[(int)System.Math.Floor((angle + 22.5f) / 45f)];
            Assert.Equal(gems + prize, (long)Game.GameData.gemCount);
            Click("BonusExitButton");
            Assert.False(UIController.Instance.DailyBonus.activeSelf);
        }

        /// <summary>
        /// FinishTutorial is set so the round skips the tutorial. Ending a round with the
        /// first-fish reward pending opens the welcome panel, adds 100 gems and saves FirstReward
        /// as false. The exit button appears after 3.5 s.
        /// </summary>
        [Fact]
        public void TheWelcomeBonusFollowsTheFirstFishReward()
        {
            Launch();
            Click("BonusExitButton");
            Game.GameData.FinishTutorial = true;
            StartRound();
            EndRound();
            Assert.True(UIController.Instance.WelcomePanel.activeSelf);
            Assert.Equal(100, (long)Game.GameData.gemCount);
            Assert.False(ObscuredPrefs.GetBool("FirstReward"));
            Host.RunFor(3.5f);
            Assert.True(Active("WelcomeExitButton"));
        }

        /// <summary>
        /// Watching the reward ad adds 20 gems, hides the button, posts a GemReward stat and leaves
        /// Time.timeScale at 1.
        /// </summary>
        [Fact]
        public void AWatchedGemAdGivesTwentyGemsOnce()
        {
            var server = LaunchPlayer();
            Click("RewardButton");
            Host.RunFor(1);
            Assert.Equal(20, (long)Game.GameData.gemCount);
            Assert.False(Active("RewardButton"));
            Assert.Contains(server.Received, r => r.path == "jumping/stat/showReward" && r.body.Contains("GemReward"));
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// The ad image is saved under persistentDataPath/ads before the round. The game-over
        /// screen then shows it as a 4-pixel-wide sprite. Clicking the image opens the ad's link,
        /// and the button named Button closes the ad panel.
        /// </summary>
        [Fact]
        public void TheHouseAdIsDownloadedShownClickedAndClosed()
        {
            LaunchPlayer();
            Game.GameData.firstFishReward = false;
            AdsData ad = DataManager.Instance.AdsDataList[0];
            Assert.True(Host.RunUntil(() => ad.downloaded, 5));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "ads", ad.localPath)));
            StartRound();
            EndRound();
            Assert.True(Active("ImagePanel"));
            Assert.Equal(4, GameObject.Find("AdImage").GetComponent<Image>().sprite.texture.width);
            Click("AdImage");
            Assert.Contains("https://studio.example/jumping", Application.OpenedUrls);
            Click("Button");
            Assert.False(UIController.Instance.AdPanel.activeSelf);
        }

        [Fact]
        public void AVideoHouseAdPlaysOnItsPlayer()
        {
            // Replacing Ads[0] with ContentType 1 and an mp4 file routes the ad to the movie
            // panel. There the RawImage is enabled and the panel's VideoPlayer is playing, and a
            // click opens the video link.
            LaunchPlayer(s => s.Ads[0] = new Server.GameServer.Ad { ContentType = 1, File = "house-ad.mp4", Link = "https://studio.example/video" });
            Game.GameData.firstFishReward = false;
            Assert.True(Host.RunUntil(() => DataManager.Instance.AdsDataList[0].downloaded, 5));
            StartRound();
            EndRound();
            Assert.True(Active("MoviePanel"));
            Assert.True(GameObject.Find("AdMovie").GetComponent<RawImage>().enabled);
            Assert.True(UIController.Instance.AdPanel.GetComponent<UnityEngine.Video.VideoPlayer>().isPlaying);
            Click("AdMovie");
            Assert.Contains("https://studio.example/video", Application.OpenedUrls);
        }

        /// <summary>
        /// The first Escape builds the toast text through a Java String. After 2.5 s the window for
        /// a second press has closed, so the next Escape shows the toast again. Calls is cleared
        /// first so only that second press is checked.
        /// </summary>
        [Fact]
        public void BackOnAndroidShowsAToastWhoseWindowCloses()
        {
            Launch(RuntimePlatform.Android);
            Host.KeyDown(KeyCode.Escape);
            Host.Frame();
            Assert.Contains(AndroidJavaObject.Calls, c => c.className == "java.lang.String" && (string)c.args[0] == "Press back again to quit.");
            Host.RunFor(2.5f);
            AndroidJavaObject.Calls.Clear();
            Host.KeyDown(KeyCode.Escape);
            Host.Frame();
            Assert.Contains(AndroidJavaObject.Calls, c => c.method == "show");
        }

        [Fact]
        public void ADetectedCheatShowsTheLocalizedAlert()
        {
            Launch();
            // The detector's OnDetect shows the localized alert with a single OK button.
            Object.FindObjectOfType<HackDetector>().OnDetect("ObscuredCheatingDetector");
            Assert.Equal("A modified game was detected. The game will close.", Alert.Shown.Message);
            Assert.Equal("OK", Alert.Shown.Buttons.Single().title);
        }
    }
}
