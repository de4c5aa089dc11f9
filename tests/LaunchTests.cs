/*
 * Checks the start-up path against the fake server that Launch returns. It covers first sign-in,
 * later begins and the sync after login, update enforcement, offline start, the push token, error
 * reports and language choice. A second Launch with sameData: true starts again from the state
 * saved by the previous run, which is why the second run of the first test sends only
 * member/begin. Passing server: server reuses that server's accounts, coupons and owned lists.
 * Requests are matched on server.Received by path, and saved values are checked both in
 * ObscuredPrefs and in UserDataManager's _userData.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using PaperPlaneTools;
using Snow.Main;
using Snow.User;
using Snow.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>Jobs 1, 2, 3 and 25: sign-in, push token, error reports, localization.</summary>
    public class LaunchTests : Checked
    {
        /// <summary>
        /// The first run reaches scene 1 after member/prepare and then member/login, and it stores
        /// the same reqToken in _userData and in ObscuredPrefs. The second run sends that token as
        /// a cookie on member/begin.
        /// </summary>
        [Fact]
        public void FirstRunSignsInWithPrepareAndLoginThenLaterRunsBegin()
        {
            var server = Launch(keepAccounts: true);
            Assert.Equal(1, Host.SceneIndex);
            Assert.Equal(new[] { "member/prepare", "member/login" }, Paths(server).Take(2));
            string token = UserDataManager.Instance._userData.reqToken;
            Assert.False(string.IsNullOrEmpty(token));
            Assert.Equal(token, ObscuredPrefs.GetString("reqToken"));
            Assert.False(UserDataManager.Instance.isFirstLogin());

            server = Launch(sameData: true, keepAccounts: true);
            // Assert.Single fails on zero matches and on more than one, so the second run must
            // send no prepare or login.
            var begin = Assert.Single(server.Received, r => r.path.StartsWith("member/"));
            Assert.Equal("member/begin", begin.path);
            Assert.Contains("reqToken=" + token, begin.cookies);
            Assert.Equal(token, UserDataManager.Instance._userData.reqToken);
        }

        /// <summary>
        /// A first login opens the daily bonus, applies the first-fish reward of 100, syncs
        /// characters so that the server owns "0-0", and loads one ad. The next launch takes 4
        /// coupons and 30 gems from the server, stores a goods checksum and leaves the daily bonus
        /// closed.
        /// </summary>
        [Fact]
        public void LoginSyncAppliesDailyFirstFishOwnedListCouponsAndAds()
        {
            var server = Launch();
            Assert.True(UIController.Instance.DailyBonus.activeSelf);
            Assert.True(Game.GameData.firstFishReward);
            Assert.Equal(100, (int)Game.GameData.firstFishCount);
            Assert.Contains("jumping/sync/character", Paths(server));
            Assert.Equal(new[] { "0-0" }, server.OwnedOf("player-1"));
            Assert.Single(DataManager.Instance.AdsDataList);

            server.SetCoupons("player-1", 4);
            server.FishReward = 30;
            Launch(sameData: true, server: server);
            Assert.Equal(4, (int)Game.GameData.cupponCount);
            Assert.Equal(30, (long)Game.GameData.gemCount);
            Assert.False(string.IsNullOrEmpty(UserDataManager.Instance._userData.goodsChecksum));
            Assert.False(UIController.Instance.DailyBonus.activeSelf);
        }

        [Fact]
        public void ServerOwnedListReplacesTheLocalOneWhenChecksumsDiffer()
        {
            var server = Launch();
            // With the server's owned list cleared, the relaunch sends the local list back, so the
            // server again holds "0-0".
            server.ForgetOwned("player-1");
            Launch(sameData: true, server: server);
            Assert.Equal(new[] { "0-0" }, server.OwnedOf("player-1"));
            string checksum = UserDataManager.Instance._userData.charactersChecksum;

            // Another device's list arrives at the next begin with a new checksum
            Snow.Api.OpenCharacterApiHandler.OpneCharacter();
            // One second of host time lets the open-character request finish before the next
            // launch reads the new list and its checksum.
            Host.RunFor(1);
            Launch(sameData: true, server: server);
            Assert.Equal(2, Game.GameData.ownCharacterList.Count);
            Assert.NotEqual(checksum, (string)UserDataManager.Instance._userData.charactersChecksum);
        }

        /// <summary>
        /// A FirstFish value of "abc" is not a number, so no first-fish reward is applied. The
        /// relaunch has no server: argument, so its server rejects the saved token; the client then
        /// sets the token to "" and isFirstLogin returns true again.
        /// </summary>
        [Fact]
        public void RejectedTokenIsClearedAndAFirstFishThatIsNotANumberIsNotApplied()
        {
            Launch(configure: s => s.FirstFish = "abc");
            Assert.False(Game.GameData.firstFishReward);

            Launch(sameData: true);
            Assert.Equal("", (string)UserDataManager.Instance._userData.reqToken);
            Assert.True(UserDataManager.Instance.isFirstLogin());
        }

        [Fact]
        public void EnforcedUpdateShowsTheAlertAndStopsLaterSignIns()
        {
            var server = Launch(configure: s => s.Update = (true, "Please update", "https://store.example/jumping", "9.9.9"));
            Assert.Equal("Please update", Alert.Shown.Message);

            Launch(sameData: true, server: server);
            Assert.Equal(1, Host.SceneIndex);
            // Only the first run's prepare and login reach member/; the relaunch still enters
            // scene 1 but sends no begin and shows the alert again.
            Assert.Equal(2, server.Received.Count(r => r.path.StartsWith("member/")));
            Assert.Equal("Please update", Alert.Shown.Message);
        }

        /// <summary>
        /// The update is enforced only when the flag is set and both versions have three parts with
        /// the required one higher. For example, 1.3.0 against 1.2.10 is enforced, while 2.0
        /// against 1.0.0 and 2.0.0 against 1.0 are not. Application.version is static and is
        /// restored to 1.0.0 at the end, the value other tests read as projectVersion.
        /// </summary>
        [Fact]
        public void EnforceUpdateComparesThreePartVersions()
        {
            Launch();
            bool Enforced(bool enforce, string required, string app)
            {
                Application.version = app;
                UserDataManager.Instance.setUpdateInfo(new UpdateResult { enforce = enforce, appVersion = required, message = "", link = "" });
                return UserDataManager.Instance.isEnforceUpdate();
            }
            Assert.True(Enforced(true, "1.0.1", "1.0.0"));
            Assert.False(Enforced(true, "1.0.0", "1.0.0"));
            Assert.False(Enforced(false, "2.0.0", "1.0.0"));
            Assert.False(Enforced(true, "2.0", "1.0.0"));
            Assert.False(Enforced(true, "2.0.0", "1.0"));
            Assert.True(Enforced(true, "1.3.0", "1.2.3"));
            Assert.True(Enforced(true, "1.3.0", "1.2.10"));
            Application.version = "1.0.0";
        }

        [Fact]
        public void OfflineStartOpensTheGameAtOnce()
        {
            // An enforced update stops sign-in: only the offline branch ends the wait before 5 s
            var server = Launch(configure: s => s.Update = (true, "", "", "9.9.9"));
            Host.Reset();
            Example.Scenes.Start(DataPath, server: server);
            Application.internetReachability = NetworkReachability.NotReachable;
            Host.RunUntil(() => Host.SceneIndex == 1, 30);
            // Time.time below 4 s shows that the offline check opened the game rather than the 5 s
            // wait.
            Assert.True(Time.time < 4f);
        }

        [Fact]
        public void PushTokenIsSavedInUserDataAndPrefs()
        {
            Launch();
            // The push token arrives asynchronously, so the test polls for up to 5 s before
            // checking the prefs copy.
            Assert.True(Host.RunUntil(() => UserDataManager.Instance._userData.pushToken == "push-token-1", 5));
            Assert.Equal("push-token-1", ObscuredPrefs.GetString("pushToken"));
        }

        [Fact]
        public void ErrorsAndExceptionsArePostedToTheLogCollector()
        {
            var server = Launch();
            Debug.Log("not sent");
            Debug.LogError("boom");
            // Only the LogError entry is posted, as JSON holding the project name, version, OS
            // type and the current reqToken; the plain Debug.Log line is never sent.
            Assert.True(Host.RunUntil(() => server.Logs.Any(l => l.Contains("boom")), 5));
            string log = server.Logs.First(l => l.Contains("boom"));
            Assert.Contains("\"projectName\":\"jumping\"", log);
            Assert.Contains("\"projectVersion\":\"1.0.0\"", log);
            Assert.Contains("\"osType\":\"u\"", log);
            Assert.Contains("\"token\":\"" + UserDataManager.Instance._userData.reqToken + "\"", log);
            Assert.DoesNotContain(server.Logs, l => l.Contains("not sent"));
        }

        [Fact]
        public void KoreanGetsKoreanSplashImagesAndTexts()
        {
            Host.Reset();
            // The data path is a new GUID folder under the temp directory, so no saved state from
            // other tests applies.
            Example.Scenes.Start(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "jumping-tests", System.Guid.NewGuid().ToString("N")), language: SystemLanguage.Korean);
            Assert.Equal("wwf_text_kor", GameObject.Find("WwfText").GetComponent<Image>().sprite.name);
            Host.RunUntil(() => Host.SceneIndex == 1 && GameManager.Instance != null, 30);
            Assert.Equal("img_taptostart_01", MainMenuUI.Instance.TapToJumpGO.GetComponent<Image>().sprite.name);
            // A Korean system language gives the Korean splash sprite, the taptostart image and
            // Korean strings, and IsKorean returns true.
            Assert.Equal("한 번 더 누르면 종료됩니다.", LocalizationManager.instance.GetLocalizedValue("BackKey"));
            Assert.True(LocalizationImageManager.Instance.IsKorean());
        }

        [Fact]
        public void OtherLanguagesGetEnglish()
        {
            // German has no strings of its own, so the English text and image set are used.
            Launch(language: SystemLanguage.German);
            Assert.Equal("Press back again to quit.", LocalizationManager.instance.GetLocalizedValue("BackKey"));
            Assert.True(LocalizationImageManager.Instance.IsEnglish());
        }
    }
}
