/*
 * Drives the game through whole rounds with the shared Play helpers and checks what each step
 * leaves behind: game status, score, block positions, gems, saved prefs, banners, server paths and
 * achievement reports. Every test begins with Launch or LaunchPlayer before anything else touches
 * Game, and most then call StartRound before jumping. Jump strengths come from PowerToNext, so
 * each expected score follows from where the next block really stands rather than from fixed
 * distances. Results are read back through the singletons' Instance properties and through
 * ObscuredPrefs, which is how the tests check that a value was persisted.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using GoogleMobileAds.Api;
using PaperPlaneTools;
using Snow.Main;
using Snow.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>Jobs 4 to 10: the menu, a round, jumps, eggs, continue, game over, retry and home.</summary>
    public class PlayTests : Checked
    {
        [Fact]
        public void MainMenuShowsThePenguinBoardScoresAndRequestsTheBanner()
        {
            // A plain Launch, not LaunchPlayer, so the menu is seen with empty records: best score
            // and gem count both read 0.
            Launch();
            Assert.Equal(GameStauts.MAIN_MENU, Game.GameStatus);
            Assert.Equal("penguin0(Clone)", Game.PenguinParent.GetChild(0).name);
            // Two boxes stand at the menu, the current block and a next block at a different
            // position.
            Assert.Equal(2, Game.BoxCount);
            Assert.NotEqual(BlockGenerator.Instance.CurrentPositon, BlockGenerator.Instance.NextPosition);
            Assert.NotNull(GameObject.Find("Floor(Clone)"));
            // The penguin's holder sits 0.7 above the block, compared to two decimal places; the
            // continue test expects the same 0.7 height.
            Assert.Equal(0.7f, BottleManager.Instance.transform.position.y, 2);
            Assert.Equal("0", MainMenuUI.Instance.BestScoreMain.text);
            Assert.Equal("0", GemUI.Instance.GemCount.text);
            // The newest banner must be showing at the menu; starting a round is expected to hide
            // it.
            Assert.True(BannerView.All.Last().IsShowing);
            Assert.NotNull(RateBox.Instance.StoreUrl);
            Assert.True(AppsFlyer.Started);
        }

        [Fact]
        public void OwnedCharacterAchievementsAreReportedByTier()
        {
            // Android is chosen so the achievement keys carry the ANDROID_ prefix.
            Launch(RuntimePlatform.Android);
            // Together the two counts make 10, which the assertions expect to reach the
            // 10-character achievement and stop short of the 25 one.
            Game.GameData.unlockedGachaCharacters = 9;
            Game.GameData.specialPenguinCount = 1;
            Game.CheckCharacterAchievement();
            Assert.Contains("ANDROID_ACHIEVEMENT_10_CHARACTERS", Social.Achievements.Keys);
            Assert.DoesNotContain("ANDROID_ACHIEVEMENT_25_CHARACTERS", Social.Achievements.Keys);
        }

        [Fact]
        public void TappingStartBeginsARound()
        {
            LaunchPlayer();
            // RoundsPlayed is expected to be saved as 1 as soon as the round starts, before any
            // jump or game over.
            StartRound();
            Assert.Equal(GameStauts.PLAYING, Game.GameStatus);
            Assert.Equal("0", GameObject.Find("ScoreValue").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(1, ObscuredPrefs.GetLong("RoundsPlayed"));
            Assert.False(BannerView.All.Last().IsShowing);
            Assert.False(UIController.Instance.MainMenu.activeSelf);
        }

        [Fact]
        public void AFirstTimePlayerStartsTheTutorial()
        {
            Launch();
            Click("BonusExitButton");
            StartRound();
            // After a plain Launch the tutorial is unfinished, so starting enters TUTORIAL rather
            // than PLAYING.
            Assert.Equal(GameStauts.TUTORIAL, Game.GameStatus);
            Assert.True(UIController.Instance.Tutorial.activeSelf);
        }

        [Fact]
        public void JumpingOnTheNextBlockScoresAndBuildsTheNextOne()
        {
            LaunchPlayer();
            StartRound();
            // Positions are captured before the jump so the test can show that the next block
            // became the current one and that the camera moved.
            Vector3 next = BlockGenerator.Instance.NextPosition;
            Vector3 camera = CameraManager.Instance.transform.position;
            // Adding 0.3 overshoots the centre but still lands, a normal landing worth 1; an exact
            // PowerToNext jump would score as perfect.
            Jump(PowerToNext() + 0.3f);
            Assert.Equal(1, Game.Score);
            Assert.Equal(next, BlockGenerator.Instance.CurrentPositon);
            Assert.NotEqual(next, BlockGenerator.Instance.NextPosition);
            Assert.NotEqual(camera, CameraManager.Instance.transform.position);
            Assert.True(BottleManager.Instance.GetComponentInChildren<EffectHelper>().transform.Find("Landing").GetComponent<ParticleSystem>().isPlaying);

            // A 0.1 charge is expected to leave the penguin on its current block: no score, no
            // jump in progress and the round still PLAYING.
            Jump(0.1f);
            Assert.Equal(1, Game.Score);
            Assert.False(Game.IsJumping);
            Assert.Equal(GameStauts.PLAYING, Game.GameStatus);
        }

        [Fact]
        public void MissingTheBlocksFallsIntoTheWaterAndOffersAContinue()
        {
            LaunchPlayer();
            StartRound();
            // Power 9 is far past any gap in these tests, so the penguin misses every block.
            Jump(9);
            // One second lets the fall and splash run before the state is read; WAITING is the
            // status that goes with the continue offer.
            Host.RunFor(1);
            Assert.Equal(GameStauts.WAITING, Game.GameStatus);
            Assert.True(UIController.Instance.Continue.activeSelf);
            Assert.NotNull(GameObject.Find("Splash(Clone)"));
        }

        [Fact]
        public void LandingScoresNormalQuickPerfectAndCombos()
        {
            LaunchPlayer();
            StartRound();
            Jump(PowerToNext() + 0.3f);
            Assert.Equal(1, Game.Score);

            // An exact jump lands perfectly for 2 points (1 → 3), and the next exact jump keeps
            // the combo going for 3 more (3 → 6).
            Jump(PowerToNext());
            Assert.Equal(3, Game.Score);

            Jump(PowerToNext());
            Assert.Equal(6, Game.Score);

            // Pressing again within the quick window after a landing doubles the points
            Host.Press(Example.Program.PressPoint);
            // The 0.3 overshoot lands normally for 1 point (6 → 7), so the perfect that follows is
            // worth 2 again rather than a combo value.
            Charge(PowerToNext() + 0.3f);
            Host.Release();
            Host.Frame();
            // Waiting only until the jump ends, instead of for a fixed time, keeps the next press
            // close enough to the landing to count as quick.
            Host.RunUntil(() => !Game.IsJumping, 5);
            Assert.Equal(7, Game.Score);
            // This press follows the landing straight away, so the perfect landing's 2 points are
            // doubled to 4 (7 → 11) and QuickCount becomes 1.
            Host.Press(Example.Program.PressPoint);
            Charge(PowerToNext());
            Host.Release();
            Host.RunFor(1.5f);
            Assert.Equal(11, Game.Score);
            Assert.Equal(1, Game.QuickCount);
        }

        [Fact]
        public void AnEggCaughtMidJumpGivesAGemAndTwoForPro()
        {
            LaunchPlayer();
            StartRound();
            // The egg is placed 0.78 above the next block, on the path of a jump to that block, so
            // an exact jump passes through it.
            Game.MakeEgg(BlockGenerator.Instance.NextPosition + new Vector3(0, 0.78f, 0));
            Jump(PowerToNext());
            // GemPerGame is read back rather than fixed because one catch may give 1 or 2; that
            // same count must reach GameData, the gem label and the saved GemCount.
            int caught = Game.GemPerGame;
            Assert.InRange(caught, 1, 2);
            Assert.Equal(caught, (long)Game.GameData.gemCount);
            Assert.Equal(caught.ToString(), GemUI.Instance.GemCount.text);
            Assert.Equal(caught, ObscuredPrefs.GetLong("GemCount"));
            Assert.True(GameObject.Find("Catching").GetComponent<ParticleSystem>().isPlaying);

            Game.GameData.proVersion = true;
            Game.MakeEgg(BlockGenerator.Instance.NextPosition + new Vector3(0, 0.78f, 0));
            Jump(PowerToNext());
            // Under proVersion the growth of GemPerGame from the second egg is expected to land in
            // gemCount twice over; e.g. caught 1 and GemPerGame then 2 expects 1 + 2 × (2 − 1) =
            // 3.
            Assert.Equal(caught + 2 * (Game.GemPerGame - caught), (long)Game.GameData.gemCount);
            Assert.True(Game.GemPerGame > caught);
        }

        [Fact]
        public void AWatchedAdContinuesTheRoundOnce()
        {
            LaunchPlayer();
            StartRound();
            Jump(9);
            // The continue button takes the ad path; one second later play resumes with the
            // continue panel closed.
            Click("ContinueButton");
            Host.RunFor(1);
            Assert.Equal(GameStauts.PLAYING, Game.GameStatus);
            // The penguin is put back 0.7 above the current block, the height it stands at on the
            // menu.
            Assert.Equal(BlockGenerator.Instance.CurrentPositon + new Vector3(0, 0.7f, 0), BottleManager.Instance.transform.position);
            Assert.False(UIController.Instance.Continue.activeSelf);

            // A second fall in the same round goes straight to GAME_OVER, so the continue is
            // offered only once per round.
            Jump(9);
            Host.RunFor(1);
            Assert.Equal(GameStauts.GAME_OVER, Game.GameStatus);
        }

        [Fact]
        public void NoThanksOrTheEndOfTheCountdownEndsTheGame()
        {
            LaunchPlayer();
            StartRound();
            // Fall brings up the continue offer; refusing it ends the game at once, without
            // running any time.
            Fall();
            Click("NoThanksButton");
            Assert.Equal(GameStauts.GAME_OVER, Game.GameStatus);

            // In the new round the offer is left alone: after 6 seconds the countdown has run out
            // into GAME_OVER and the panel is hidden.
            Click("RestartButton");
            Jump(9);
            Host.RunFor(6f);
            Assert.Equal(GameStauts.GAME_OVER, Game.GameStatus);
            Assert.False(UIController.Instance.Continue.activeSelf);
        }

        [Fact]
        public void GameOverSavesTheRecordReportsItAndFillsTheGauge()
        {
            // The server object is kept to read which request paths game over sends.
            var server = LaunchPlayer();
            // bounsPoint at 999 leaves the gauge one point short, so the single point scored this
            // round fills it and resets the saved BounsPoint to 0.
            Game.GameData.firstFishReward = false;
            Game.GameData.bounsPoint = 999;
            StartRound();
            Jump(PowerToNext() + 0.3f);
            // Three seconds after EndRound give the game-over steps time to save the record, pay
            // the bonus and make their server calls.
            EndRound();
            Host.RunFor(3);
            Assert.Equal(GameStauts.GAME_OVER, Game.GameStatus);
            Assert.Equal(1, ObscuredPrefs.GetLong("HighScore"));
            Assert.True(GameoverUI.Instance.NewRecordInGOGO.activeSelf);
            // The point that fills the gauge pays 100 gems
            Assert.Equal(100 + Game.GemPerGame, (long)Game.GameData.gemCount);
            Assert.Equal(0, ObscuredPrefs.GetInt("BounsPoint"));
            Assert.Contains("jumping/stat/gaugeBonus", Paths(server));
            // The leaderboard report is a (score, id) pair holding this round's score of 1.
            Assert.Contains((1L, "YOUR_LEADERBOARD_ID"), Social.Scores);
            Assert.Contains("jumping/stat/playInfo", Paths(server));
            Assert.Contains(AppsFlyer.Events, e => e.name == "first_play");
        }

        [Fact]
        public void AdsAfterGameOverHouseAdOnceThenInterstitialFromTheSecondRound()
        {
            LaunchPlayer();
            Game.GameData.firstFishReward = false;
            // Waits for the first ad file to finish downloading before any round ends.
            Assert.True(Host.RunUntil(() => DataManager.Instance.AdsDataList[0].downloaded, 5));
            StartRound();
            EndRound();
            // The first game over is expected to bring up the house ad panel, which this button
            // closes.
            Click("Button");
            Click("RestartButton");
            EndRound();
            Click("RestartButton");
            EndRound();
            Assert.False(UIController.Instance.AdPanel.activeSelf);
            // Across three game overs exactly one interstitial is counted, and the ad panel is
            // closed at the end.
            Assert.Equal(1, InterstitialAd.ShownCount);
        }

        [Fact]
        public void ARecordAfterTenRoundsAsksForARating()
        {
            LaunchPlayer();
            Game.GameData.firstFishReward = false;
            // Ten rounds already played plus a score of 30 make this round a record after ten
            // rounds, which should bring up the rating prompt.
            Game.GameData.roundsPlayed = 10;
            StartRound();
            Game.Score = 30;
            EndRound();
            // The rating prompt is expected to be driven through a RateListener, found as
            // AndroidJavaProxy.Last.
            Assert.IsType<RateListener>(AndroidJavaProxy.Last);
            // After a reject, ShowRate is expected true both in GameData and in ObscuredPrefs.
            AndroidJavaProxy.Last.Invoke("onRejectClicked", null);
            Assert.True(Game.GameData.ShowRate);
            Assert.True(ObscuredPrefs.GetBool("ShowRate"));
        }

        [Fact]
        public void RetryStartsAFreshRoundAndHomeReturnsToTheMenu()
        {
            LaunchPlayer();
            StartRound();
            Jump(PowerToNext() + 0.3f);
            EndRound();
            // Retry goes straight to PLAYING without the menu, with the score back to 0 and the
            // board back to two boxes.
            Click("RestartButton");
            Assert.Equal(GameStauts.PLAYING, Game.GameStatus);
            Assert.Equal(0, Game.Score);
            Assert.Equal(2, Game.BoxCount);

            EndRound();
            // Home needs half a second of run time before MAIN_MENU is reached and the menu is
            // shown.
            Click("HomeButton");
            Host.RunFor(0.5f);
            Assert.Equal(GameStauts.MAIN_MENU, Game.GameStatus);
            Assert.True(UIController.Instance.MainMenu.activeSelf);
        }
    }
}
