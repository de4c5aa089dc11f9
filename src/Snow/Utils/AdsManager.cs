using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Firebase;
using GoogleMobileAds.Api;
using Snow.Main;
using Snow.Utils;
using Snow.Utils.Database;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Snow.Utils
{
    public class AdsManager : Singleton<AdsManager>
    {
        public bool devMode;
        public string androidReleaseAppId;

        public string iosReleaseAppId;

        public string androidBannerUnitId;
        public string androidRewardUnitId;
        public string androidMainUnitId;

        public string iosBannerUnitId;
        public string iosRewardUnitId;
        public string iosMainUnitId;

        public string androidBannerUnitIdDev;
        public string androidRewardUnitIdDev;
        public string androidMainUnitIdDev;

        public string iosBannerUnitIdDev;
        public string iosRewardUnitIdDev;
        public string iosMainUnitIdDev;

        public string[] testDevices;


        // Banner
        private BannerView bannerView;
        // Interstitial
        private InterstitialAd interstitial;
        // Rewarded
        private RewardBasedVideoAd rewardBasedVideo;

        private string rewardType;
        private GameObject disableButton;
        private bool _pendingBanner = false;

        private string id;

        protected override void Awake()
        {
            base.Awake();
            AdsInit();
        }


        private void AdsInit()
        {

            // Initialize the Google Mobile Ads SDK.
#if UNITY_IPHONE
            string appUnitId = iosReleaseAppId;
#else
            string appUnitId = androidReleaseAppId;
#endif
            appUnitId = appUnitId.Trim();

            MobileAds.Initialize(appUnitId);

            MobileAds.SetiOSAppPauseOnBackground(true);

            InitReward();
        }





        // Returns an ad request with custom ad targeting.
        private AdRequest CreateAdRequest()
        {
            AdRequest.Builder builder = new AdRequest.Builder();


            if (CommonDataManager.Instance.data.name.Contains("dev"))
            {

                // 测试机设备ID
                for (int i = 0; i < testDevices.Length; i++)
                {
                    builder.AddTestDevice(testDevices[i].Trim().ToUpper());
                }

                builder.AddTestDevice("TEST_DEVICE_ID_1");
                builder.AddTestDevice("TEST_DEVICE_ID_2");
                builder.AddTestDevice("TEST_DEVICE_ID_3");
                builder.AddTestDevice("TEST_DEVICE_ID_4");
                builder.AddTestDevice("TEST_DEVICE_ID_5");

                builder.AddTestDevice("TEST_DEVICE_ID_6");

            }

            return builder.Build();
        }



        public void RequestBanner()
        {
            if (bannerView != null && _pendingBanner)
            {
                _pendingBanner = false;
                bannerView.Show();
                UIController.Instance.SetBannerHeight(false);
                return;
            }

            CDebug.Log("RequestBanner");
#if UNITY_ANDROID
            string adUnitId = devMode ? androidBannerUnitIdDev : androidBannerUnitId;
#elif UNITY_IPHONE
            string adUnitId = devMode ? iosBannerUnitIdDev : iosBannerUnitId;
#else
           string adUnitId = "unexpected_platform";
#endif
            adUnitId = adUnitId.Trim();

            // Clean up a banner still shown before replacing it
            if (bannerView != null)
            {
                bannerView.Destroy();
            }

            bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);

            bannerView.LoadAd(CreateAdRequest());


            // Register for ad events.
            bannerView.OnAdLoaded += this.HandleOnBannerAdLoaded;
            bannerView.OnAdFailedToLoad += this.HandleOnBannerAdFailedToLoad;
            bannerView.OnAdOpening += this.HandleOnAdOpened;
            bannerView.OnAdClosed += this.HandleOnBannerAdClosed;
            bannerView.OnAdLeavingApplication += this.HandleOnAdLeftApplication;

            _pendingBanner = false;
        }

        public void CloseBanner()
        {
            if (bannerView != null)
            {
                CDebug.Log("CloseBanner");
                bannerView.Destroy();
                bannerView = null;
            }
        }

        public void HideBanner()
        {
            if (bannerView != null)
            {
                CDebug.Log("HideBanner");
                _pendingBanner = true;
                bannerView.Hide();
            }
        }

        public void RequestInterstitial()
        {
            if (GameManager.Instance.GameData.proVersion)
            {
                return;
            }

#if UNITY_ANDROID
            string adUnitId = devMode ? androidMainUnitIdDev : androidMainUnitId;
#elif UNITY_IPHONE
            string adUnitId = devMode ? iosMainUnitIdDev : iosMainUnitId;
#else
            string adUnitId = "unexpected_platform";
#endif
            adUnitId = adUnitId.Trim();

            // Clean up interstitial before using it
            if (interstitial != null)
            {
                interstitial.Destroy();
            }

            // Initialize an InterstitialAd.
            interstitial = new InterstitialAd(adUnitId);
            // Load the interstitial with the request.
            interstitial.LoadAd(CreateAdRequest());


            // Called when an ad request has successfully loaded.
            interstitial.OnAdLoaded += HandleOnAdLoaded;
            // Called when an ad request failed to load.
            interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
            // Called when an ad is shown.
            interstitial.OnAdOpening += HandleOnAdOpened;
            // Called when the ad is closed.
            interstitial.OnAdClosed += HandleOnAdClosed;
            // Called when the ad click caused the user to leave the application.
            interstitial.OnAdLeavingApplication += HandleOnAdLeftApplication;
        }

        public void ShowInterstitial()
        {
            if (GameManager.Instance.GameData.proVersion)
            {
                return;
            }

            if (interstitial != null)
            {
                if (interstitial.IsLoaded())
                {
                    StatApiHandler.ShowInterstitialAd();
                    interstitial.Show();
                }
            }
        }


        public void DestoryInterstitial()
        {
            if (interstitial != null)
            {
                interstitial.Destroy();
                interstitial = null;
            }
        }

        public void DestoryAll()
        {
            CloseBanner();
            DestoryInterstitial();
            UIController.Instance.SetBannerHeight(true);
        }


        void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus && bannerView != null)
            {
                Invoke("DownBannerPosition", 0.4f);
            }
        }




        #region Reward

        private void RequestReward()
        {
#if UNITY_ANDROID
            string adUnitId = devMode ? androidRewardUnitIdDev : androidRewardUnitId;
#elif UNITY_IPHONE
            string adUnitId = devMode ? iosRewardUnitIdDev : iosRewardUnitId;
#else
            string adUnitId = "unexpected_platform";
#endif
            adUnitId = adUnitId.Trim();


            this.rewardBasedVideo.LoadAd(CreateAdRequest(), adUnitId);
        }

        private void InitReward()
        {

            // Get singleton reward based video ad reference.
            this.rewardBasedVideo = RewardBasedVideoAd.Instance;

            // Called when an ad request has successfully loaded.
            rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
            // Called when an ad request failed to load.
            rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
            // Called when an ad is shown.
            rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
            // Called when the ad starts to play.
            rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
            // Called when the user should be rewarded for watching a video.
            rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
            // Called when the ad is closed.
            rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
            // Called when the ad click caused the user to leave the application.
            rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;

            RequestReward();

        }

        /// <summary>
        /// 顯示視訊廣告
        /// </summary>
        public void ShowReward(string type, string id = null, GameObject gameObject = null)
        {
            if (rewardBasedVideo.IsLoaded())
            {
                rewardType = type;
                disableButton = gameObject;
                this.id = id;
                rewardBasedVideo.Show();

            }
            else
            {
                UIController.Instance.ShowPopUp(Snow.Main.PopUpType.NETWORK_FAIL, (int num) =>
                {
                    UIController.Instance.HidePopUp();
                    return;
                }, UIController.Instance.HidePopUp);

                RequestReward();
            }
        }
        #endregion


        #region Banner callback handlers

        public void HandleOnBannerAdLoaded(object sender, EventArgs args)
        {
            CDebug.Log("HandleOnBannerAdLoaded event received");
            UIController.Instance.SetBannerHeight(false);
        }



        #endregion

        #region Interstitial callback handlers

        public void HandleOnAdLoaded(object sender, EventArgs args)
        {
            CDebug.Log("HandleAdLoaded event received");
        }

        public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            CDebug.LogError("HandleFailedToReceiveAd event received with message: "
              + args.Message);
        }


        public void HandleOnBannerAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            CDebug.LogError("HandleOnBannerAdFailedToLoad event received with message: "
              + args.Message);
        }

        public void HandleOnAdOpened(object sender, EventArgs args)
        {
        }
        public void HandleOnBannerAdClosed(object sender, EventArgs args)
        {
            CDebug.Log("HandleOnBannerAdClosed event received");
        }
        public void HandleOnAdClosed(object sender, EventArgs args)
        {
            CDebug.Log("HandleAdClosed event received");
        }
        public void HandleOnAdLeftApplication(object sender, EventArgs args)
        {
        }

        #endregion


        #region RewardBasedVideo callback handlers

        public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
        {
            CDebug.Log("HandleRewardBasedVideoLoaded event received");
        }

        public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            CDebug.LogError("HandleRewardBasedVideoFailedToLoad event received with message: "
                             + args.Message);
        }

        public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
        {
            CDebug.Log("HandleRewardBasedVideoOpened event received : " + rewardBasedVideo.getMediationAdapterClassName());
            Time.timeScale = 0f;
        }

        public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
        {
            CDebug.Log("HandleRewardBasedVideoStarted event received");
        }

        public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
        {
            CDebug.Log("HandleRewardBasedVideoClosed event received : " + sender);
            Time.timeScale = 1f;
            rewardType = string.Empty;
            RequestReward();
        }

        public void HandleRewardBasedVideoRewarded(object sender, Reward args)
        {
            string tag = string.Empty;
            if (disableButton != null)
            {
                tag = disableButton.tag;
                disableButton.SetActive(false);
                disableButton = null;
            }
            else if (id != null)
            {
                tag = id;
            }
            if (rewardType == Constants.GEM_REWARD)
            {
                GameManager.Instance.OnGemRewardWatched(20);
                StatApiHandler.ShowReward(tag);

            }
            else if (rewardType == Constants.CONTINUE_REWARD)
            {
                GameManager.Instance.OnContinueRewardWatched();
            }
            else if (rewardType == Constants.TRYAGAIN_REWARD)
            {
                GameManager.Instance.OnTryAgainRewardWatched();
            }
            else
            {
                // do nothing
            }
        }

        public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
        {
        }

        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();
            DestoryInterstitial();
            CloseBanner();
        }

        void DownBannerPosition()
        {
            if (bannerView != null)
            {
                bannerView.SetPosition(AdPosition.Bottom);
            }
        }


        public float GetBannerHeight()
        {
            if (bannerView != null)
            {

                return bannerView.GetHeightInPixels();
            }
            return 0;
        }

    }
}
