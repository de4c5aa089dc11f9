/*
 * Exercises the network, store, socket, course and save layers against the server object that
 * Launch and LaunchPlayer return, whose Received list records each request's path, cookies and
 * body. Private state is reached by reflection: Field reads a non-public instance field, and
 * IAPManager's non-public SyncServer is invoked with a hand-made Receipt so purchases can be
 * replayed without going through the store. Effects are checked from both sides, through what the
 * client saved and through the server's own records such as OwnedOf and CouponsOf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BestHTTP;
using CodeStage.AntiCheat.ObscuredTypes;
using Snow.Api;
using Snow.Main;
using Snow.Scripts.multi;
using Snow.User;
using Snow.Utils;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>Jobs 26 to 30: server calls, store purchases, the socket, the course and saved data.</summary>
    public class ServiceTests : Checked
    {
        /// <summary>
        /// Looks only at the object's own runtime type, so a private field declared on a base class
        /// is not found and the call then fails on null.
        /// </summary>
        static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        /// <summary>
        /// A minimal receipt whose purchase date is 90 seconds after the Unix epoch; the purchase
        /// test expects that to arrive as purchaseTime 90.
        /// </summary>
        class Receipt : IPurchaseReceipt
        {
            public string productID { get; set; }
            public string transactionID => "t-1";
            public DateTime purchaseDate => new DateTime(1970, 1, 1, 0, 1, 30, DateTimeKind.Utc);
        }

        [Fact]
        public void GatedCallsCarryCookiesAndAreDroppedWithoutAToken()
        {
            var server = LaunchPlayer();
            // A stat call should go out with appId and the current reqToken as cookies and the id
            // as a JSON body.
            StatApiHandler.ButtonClick("menu");
            Assert.True(Host.RunUntil(() => server.Received.Any(r => r.path == "jumping/stat/buttonClick"), 5));
            var call = server.Received.First(r => r.path == "jumping/stat/buttonClick");
            Assert.Contains("appId=jumping", call.cookies);
            Assert.Contains("reqToken=" + UserDataManager.Instance._userData.reqToken, call.cookies);
            Assert.Equal("{\"id\":\"menu\"}", call.body);

            // With an empty token both the stat call and the gated loginMapping call are expected
            // never to be sent; a second of run time gives them the chance to appear.
            UserDataManager.Instance.UpdateReqToken(string.Empty);
            StatApiHandler.ButtonClick("dropped");
            CommonApiHandler.LoginMapping();
            Host.RunFor(1);
            Assert.DoesNotContain(server.Received, r => r.body.Contains("dropped") || r.path == "member/loginMapping");
        }

        [Fact]
        public void ARejectedTokenIsClearedByAStatSendAndByAGatedCall()
        {
            LaunchPlayer();
            // A token the server does not accept is expected to be cleared to an empty string,
            // with login turned off, once the stat reply comes back.
            UserDataManager.Instance.UpdateReqToken("stale");
            StatApiHandler.ButtonClick("menu");
            Assert.True(Host.RunUntil(() => (string)UserDataManager.Instance._userData.reqToken == "", 5));
            Assert.False(UserDataManager.Instance._userData.login);

            UserDataManager.Instance.UpdateReqToken("stale");
            // Login is set again so the gated open-character call is sent; its failure should
            // report false to the callback and clear the token in the same way.
            UserDataManager.Instance.UpdateLogin(true);
            bool? opened = null;
            OpenCharacterApiHandler.OpneCharacter(onOpenCharacter: (ok, id, count) => opened = ok);
            Assert.True(Host.RunUntil(() => opened != null, 5));
            Assert.False(opened);
            Assert.Equal("", (string)UserDataManager.Instance._userData.reqToken);
            Assert.False(UserDataManager.Instance._userData.login);
        }

        [Fact]
        public void PurchaseItemIsRetriedOnceAfterATimeOut()
        {
            var server = LaunchPlayer();
            // A 0.3 s client time-out against a 1.5 s delay on the first purchase/item call only
            // forces one time-out; the retry then succeeds, so the server sees two requests.
            HTTPManager.RequestTimeout = TimeSpan.FromSeconds(0.3);
            server.PurchaseItemDelay = TimeSpan.FromSeconds(1.5);
            server.PurchaseItemDelayCount = 1;
            bool? result = null;
            PurchaseApiHandler.PurchaseItem(new PurchaseItemParam { productId = "io.fensaro.jumping.small_egg" }, ok => result = ok);
            Assert.True(Host.RunUntil(() => result != null, 20));
            Assert.True(result);
            Assert.Equal(2, server.Received.Count(r => r.path == "purchase/item"));
        }

        [Fact]
        public void OpeningACharacterSyncsTheOwnedListFirstWhenTheServerAsks()
        {
            var server = LaunchPlayer();
            // With the server having forgotten what player-1 owns, opening a character is expected
            // to send open, sync, open in that order and end with the new id plus the starting 0-0
            // penguin owned.
            server.ForgetOwned("player-1");
            string opened = null;
            OpenCharacterApiHandler.OpneCharacter(onOpenCharacter: (ok, id, count) => opened = id);
            Assert.True(Host.RunUntil(() => opened != null, 5));
            // Requests sent during launch are skipped by starting at the first open call.
            string[] paths = Paths(server).SkipWhile(p => p != "jumping/open/character").ToArray();
            Assert.Equal(new[] { "jumping/open/character", "jumping/sync/character", "jumping/open/character" }, paths);
            Assert.Equal(new[] { opened, "0-0" }, server.OwnedOf("player-1"));
        }

        [Fact]
        public void TheStoreRegistersProductsAndARefusedReceiptCompletesWithoutTheServer()
        {
            var server = LaunchPlayer();
            // The store controller is private inside IAPManager, which is itself private in Game,
            // so both are read through Field.
            var iap = (IAPManager)Field(Game, "_iapManager");
            var controller = (IStoreController)Field(iap, "controller");
            Assert.NotNull(controller.products.WithID(IAPManager.PRO_VERSION));
            Assert.NotNull(controller.products.WithID("io.fensaro.jumping.large_egg"));

            // After DeliverPurchasesForTest, buying the middle egg pack through the menu is
            // expected to end with the invalid-receipt log, no purchase/item request and nothing
            // confirmed.
            UnityPurchasing.DeliverPurchasesForTest();
            var logs = new List<string>();
            // Log messages are collected from here on so the receipt message can be looked for.
            Application.logMessageReceived += (m, s, t) => logs.Add(m);
            Click("PenguinsButton");
            Click("BuyEggsButton");
            Click("MiddleEggButton");
            Host.RunFor(1);
            Assert.Contains("Receipt is not valid.", logs);
            Assert.DoesNotContain("purchase/item", Paths(server));
            Assert.Empty(UnityPurchasing.Confirmed);
        }

        [Fact]
        public void APendingPackIsConfirmedOnlyAfterTheServerAcceptsIt()
        {
            var server = LaunchPlayer();
            Click("PenguinsButton");
            Click("BuyEggsButton");
            var iap = (IAPManager)Field(Game, "_iapManager");
            Product small = ((IStoreController)Field(iap, "controller")).products.WithID("io.fensaro.jumping.small_egg");
            MethodInfo sync = typeof(IAPManager).GetMethod("SyncServer", BindingFlags.Instance | BindingFlags.NonPublic);
            // SyncServer is called directly with the hand-made receipt, skipping receipt
            // validation, so the server's answer alone decides the outcome.
            sync.Invoke(iap, new object[] { small, new Receipt { productID = small.definition.id } });
            // The small pack adds one coupon on the client and on the server, and only then is the
            // product confirmed.
            Assert.True(Host.RunUntil(() => Game.GameData.cupponCount == 1, 5));
            Assert.Equal(new[] { "io.fensaro.jumping.small_egg" }, UnityPurchasing.Confirmed);
            Assert.Contains(server.Received, r => r.path == "purchase/item" && r.body.Contains("\"purchaseTime\":90"));
            Assert.Equal(1, server.CouponsOf("player-1"));

            // With the server disposed the same sync fails: Confirmed keeps its single entry, so
            // the pending pack is not confirmed, and the fail popup appears.
            server.Dispose();
            sync.Invoke(iap, new object[] { small, new Receipt { productID = small.definition.id } });
            Host.RunFor(2);
            Assert.Single(UnityPurchasing.Confirmed);
            Assert.True(GameObject.Find("PurchaseFailPopUp") != null);
        }

        [Fact]
        public void AConfirmedPremiumGrantsProItsPenguinAndThePremiumEffect()
        {
            var server = LaunchPlayer();
            Click("PremiumButton");
            var iap = (IAPManager)Field(Game, "_iapManager");
            UnityPurchasing.DeliverPurchasesForTest();
            iap.PurchasePremium();
            Host.RunFor(0.5f);
            Product pro = ((IStoreController)Field(iap, "controller")).products.WithID(IAPManager.PRO_VERSION);
            // The premium product is replayed through SyncServer in the same way as the egg pack.
            typeof(IAPManager).GetMethod("SyncServer", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(iap, new object[] { pro, new Receipt { productID = IAPManager.PRO_VERSION } });
            // Acceptance should save ProVersion 1, put 90-0 first in the owned list, count one
            // special penguin, show the premium effect and hide every banner; a second later the
            // effect is gone and the menu is back.
            Assert.True(Host.RunUntil(() => Game.GameData.proVersion, 5));
            Assert.Equal(1, ObscuredPrefs.GetInt("ProVersion"));
            Assert.Equal("90-0", (string)Game.GameData.ownCharacterList[0]);
            Assert.Equal(1, ObscuredPrefs.GetInt("SpecailPenguinCount"));
            Assert.True(UIController.Instance.PreminumEffect.activeSelf);
            Assert.True(BannerViewGone());
            Host.RunFor(1);
            Assert.False(UIController.Instance.PreminumEffect.activeSelf);
            Assert.True(UIController.Instance.MainMenu.activeSelf);
        }

        /// <summary>
        /// Also true when no banner exists, since All over an empty sequence is true.
        /// </summary>
        static bool BannerViewGone() => GoogleMobileAds.Api.BannerView.All.All(b => !b.IsShowing);

        [Fact]
        public void TheSocketOpensWithTheTokenHeaderAndDecodesTheInitMessage()
        {
            var server = LaunchPlayer();
            var logs = new List<string>();
            Application.logMessageReceived += (m, s, t) => logs.Add(m);
            // A fresh MultiGameManager on its own GameObject, so its connection starts only when
            // Connect is called.
            var multi = new GameObject("Multi").AddComponent<MultiGameManager>();
            multi.Connect();
            Assert.True(Host.RunUntil(() => logs.Contains("WebSocket Open!"), 5));
            ((WebsocketClient)Field(multi, "_websocketClient")).Match();
            Assert.True(Host.RunUntil(() => logs.Contains("initData b : 1.5"), 5));
            Assert.Equal(new byte[] { 1, 0, 0 }, server.SocketMessages.First());
            Assert.Contains("initData aa : 7", logs);
            // The logged a value must equal the number of gacha ids in the example scenes.
            Assert.Contains("initData a : " + Example.Scenes.GachaIds.Length, logs);
        }

        [Fact]
        public void CommandsMarshalAsTheTypeByteThenTheirFields()
        {
            // Builds a command by type name from the WebsocketClient assembly and sets data1 and
            // data2 only where the type has such public fields; the ?. skips types without them.
            IJumpingCommand Command(string name, byte data1 = 0, byte data2 = 0)
            {
                Type t = typeof(WebsocketClient).Assembly.GetType(name);
                object c = Activator.CreateInstance(t);
                t.GetField("data1")?.SetValue(c, data1);
                t.GetField("data2")?.SetValue(c, data2);
                return (IJumpingCommand)c;
            }
            // Each packet starts with the command's type byte, 1 to 4, then its fields:
            // InitCompleteCommand adds one byte, the others two.
            Assert.Equal(new byte[] { 1, 0, 0 }, WebsocketClient.GetBytes(Command("MatchJumpingCommand")));
            Assert.Equal(new byte[] { 2, 0 }, WebsocketClient.GetBytes(Command("InitCompleteCommand")));
            Assert.Equal(new byte[] { 3, 1, 9 }, WebsocketClient.GetBytes(Command("JumpCommand", 1, 9)));
            Assert.Equal(new byte[] { 4, 1, 9 }, WebsocketClient.GetBytes(Command("FinishCommand", 1, 9)));
        }

        [Fact]
        public void MakeMapBuildsTheCourseByTheGapRule()
        {
            // MakeMap is static and needs no launch; it returns the requested number of blocks,
            // the first at direction 0 and distance 0.
            var list = MapManager.MakeMap(60);
            Assert.Equal(60, list.Count);
            Assert.Equal(0, list[0].direction);
            Assert.Equal(0f, list[0].distance);
            // MapInfoList holds each prefab id's edge sizes and scale; the part of a block id
            // before '-' picks its entry.
            var infos = (MapDistance[])typeof(MapManager).GetField("MapInfoList", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            MapDistance Info(BlockMap b) => infos.FirstOrDefault(i => i.id == b.id.Split('-')[0]);
            // Side where rotation matches direction, else back (left) or front (landed on)
            for (int i = 1; i < list.Count; i++)
            {
                MapDistance left = Info(list[i - 1]), landed = Info(list[i]);
                // E.g. with both rotations matching the direction, sides of 0.5 and scales 1.0 and
                // 0.8 give min 0.5 × 1.0 + 0.5 × 0.8 = 0.9, and the distance may run up to 5.
                float min = (list[i - 1].rotation == list[i].direction ? left.side : left.back) * left.scale
                          + (list[i].rotation == list[i].direction ? landed.side : landed.front) * landed.scale;
                Assert.InRange(list[i].distance, min, Math.Max(5f, min + 0.2f));
                // Scales must stay within the span of all stages, 0.55 to 1.1, and rotation is 0
                // or 1.
                Assert.InRange(list[i].scale, 0.55f, 1.1f);
                Assert.InRange(list[i].rotation, 0, 1);
            }
        }

        [Fact]
        public void EverySettingAndCountIsSavedAndReadBack()
        {
            LaunchPlayer();
            DataManager data = DataManager.Instance;
            // Each Update call stores one value; the second Launch with sameData reads them all
            // back, which shows each one persisted.
            data.UpdateHighScore(42);
            data.UpdateRoundsPlayed(7);
            data.UpdateGemCount(300);
            data.UpdateProVersion(true);
            data.UpdateActiveCharacterIndex("1-0");
            data.UpdateUnlockedCount(2);
            data.UpdateSpecialCount(1);
            data.UpdateSoundSetting(false);
            data.UpdateVibrationSetting(false);
            data.UpdateCupponCount(5);
            data.UpdateBonusCount(250);
            data.UpdateShowRate(true);
            data.UpdateTutorial(true);
            // The owned list is set in memory first; UpdateCharacterList then writes it out.
            Game.GameData.ownCharacterList = new List<ObscuredString> { "0-0", "1-0", "90-0" };
            data.UpdateCharacterList();

            Launch(sameData: true);
            GameData g = Game.GameData;
            Assert.Equal((42L, 7L, 300L), ((long)g.highScore, (long)g.roundsPlayed, (long)g.gemCount));
            Assert.True(g.proVersion);
            Assert.Equal("1-0", (string)g.activeCharacter);
            Assert.Equal((2, 1, 5, 250), ((int)g.unlockedGachaCharacters, (int)g.specialPenguinCount, (int)g.cupponCount, (int)g.bounsPoint));
            Assert.False(g.enableSound);
            Assert.False(g.enableVib);
            Assert.True(g.ShowRate);
            Assert.True(g.FinishTutorial);
            Assert.Equal(new[] { "0-0", "1-0", "90-0" }, g.ownCharacterList.Select(s => (string)s));
            // GetOwnPenguinList joins the ids with commas and no spaces.
            Assert.Equal("0-0,1-0,90-0", DataManager.Instance.GetOwnPenguinList());

            // An unreadable list file starts again from "0-0", also for a server that asks for it
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "sn001.bf"), "unreadable");
            // The server's record for player-1 is expected to be reset to the same single 0-0
            // entry.
            var server = Launch(sameData: true);
            Assert.Equal(new[] { "0-0" }, Game.GameData.ownCharacterList.Select(s => (string)s));
            Assert.Equal(new[] { "0-0" }, server.OwnedOf("player-1"));
        }

        [Fact]
        public void APlayerWithRoundsButNoTutorialChoiceSkipsTheTutorial()
        {
            // configure saves 3 played rounds with no tutorial flag; such a player should be
            // marked as having finished the tutorial, and that flag is saved.
            Launch(configure: s => DataManager.Instance.UpdateRoundsPlayed(3));
            Assert.True(Game.GameData.FinishTutorial);
            Assert.True(ObscuredPrefs.GetBool("FinishTutorial"));
        }

        [Fact]
        public void SetPenguinListCountsUnlockedAndSpecialPenguins()
        {
            Launch();
            // The expected counts fit 1-0 and 2-0 as unlocked and 90-0 as special, with 0-0 in
            // neither; the list string is kept as given.
            DataManager.Instance.SetPenguinList("0-0,1-0,2-0,90-0");
            Assert.Equal(2, ObscuredPrefs.GetInt("UnlockedCharacters"));
            Assert.Equal(1, ObscuredPrefs.GetInt("SpecailPenguinCount"));
            Assert.Equal("0-0,1-0,2-0,90-0", DataManager.Instance.GetOwnPenguinList());
        }

        [Fact]
        public void FirstFishFlagsFollowTheCountAndTheRewardFlag()
        {
            Launch();
            // Trace: (3, false) saves false and 3; (5) with the default flag saves true and 5; (0)
            // leaves true and 5, so a zero count changes nothing.
            DataManager.Instance.UpdateFirstFishReward(3, false);
            Assert.Equal((false, 3), (ObscuredPrefs.GetBool("FirstReward"), ObscuredPrefs.GetInt("FirstRewardCound")));
            DataManager.Instance.UpdateFirstFishReward(5);
            Assert.Equal((true, 5), (ObscuredPrefs.GetBool("FirstReward"), ObscuredPrefs.GetInt("FirstRewardCound")));
            DataManager.Instance.UpdateFirstFishReward(0);
            Assert.Equal((true, 5), (ObscuredPrefs.GetBool("FirstReward"), ObscuredPrefs.GetInt("FirstRewardCound")));
        }

        [Fact]
        public void AdFilesNoLongerListedArePruned()
        {
            var server = Launch();
            string ads = Path.Combine(Application.persistentDataPath, "ads");
            Assert.True(Host.RunUntil(() => DataManager.Instance.AdsDataList[0].downloaded, 5));
            // A file not named in the new list should be deleted by SetADList, while the ad still
            // listed keeps its download and its local file.
            File.WriteAllText(Path.Combine(ads, "stale.png"), "old");
            DataManager.Instance.SetADList(new[] { new AdsResult { contentType = 0, url = server.BaseUrl + "ads/house-ad.png", link = "" } });
            Assert.False(File.Exists(Path.Combine(ads, "stale.png")));
            Assert.True(DataManager.Instance.AdsDataList[0].downloaded);
            Assert.True(File.Exists(Path.Combine(ads, DataManager.Instance.AdsDataList[0].localPath)));

            // Long urls of one folder keep files of their own
            string Long(string name) => server.BaseUrl + "ads/spring-campaign-video-" + name + ".mp4";
            // Two urls that differ only near their end must map to different local paths, so
            // neither file overwrites the other.
            DataManager.Instance.SetADList(new[] { new AdsResult { contentType = 1, url = Long("first"), link = "" }, new AdsResult { contentType = 1, url = Long("second"), link = "" } });
            Assert.NotEqual(DataManager.Instance.AdsDataList[0].localPath, DataManager.Instance.AdsDataList[1].localPath);
        }
    }
}
