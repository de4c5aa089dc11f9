// Stand-in for the Google Mobile Ads plug-in (an ad service, not rebuilt): a load succeeds on the
// next frame; a shown rewarded video opens, starts, rewards and closes over the next frames; a
// shown interstitial opens and closes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        /// <summary>
        /// Does nothing in this stub, while the real SDK starts its ad services here.
        /// </summary>
        public static void Initialize(string appId) { }
        public static void SetiOSAppPauseOnBackground(bool pause) { }
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public int Height { get; }
        AdSize(int width, int height) { Height = height; }
        public static readonly AdSize Banner = new AdSize(320, 50);
    }

    public enum AdPosition { Bottom }

    public class AdFailedToLoadEventArgs : EventArgs { public string Message { get; set; } }
    public class Reward : EventArgs { }

    public class BannerView
    {
        /// <summary>Every banner made, newest last.</summary>
        public static readonly List<BannerView> All = new List<BannerView>();
        static BannerView() { Host.Resetting += () => All.Clear(); }

        readonly AdSize _size;
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        /// <summary>
        /// Loads never fail in this stub, so OnAdFailedToLoad is never raised, while the real SDK
        /// raises it when no ad can be served.
        /// </summary>
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public bool IsShowing { get; private set; }
        public bool IsDestroyed { get; private set; }

        public BannerView(string adUnitId, AdSize size, AdPosition position) { _size = size; All.Add(this); }
        public void LoadAd(AdRequest request) => Host.Post(() => { IsShowing = !IsDestroyed; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        public void Show() { IsShowing = true; }
        /// <summary>
        /// Ignored in this stub, while the real banner moves to the given position on screen.
        /// </summary>
        public void SetPosition(AdPosition position) { }
        public void Hide() { IsShowing = false; }
        public void Destroy() { IsShowing = false; IsDestroyed = true; }
        /// <summary>The banner's height in screen pixels, its size scaled to the screen width.</summary>
        public float GetHeightInPixels() => _size.Height * Screen.width / 360f;
    }

    public class InterstitialAd
    {
        public static int ShownCount { get; private set; }
        static InterstitialAd() { Host.Resetting += () => ShownCount = 0; }

        bool _loaded;
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string adUnitId) { }
        public void LoadAd(AdRequest request) => Host.Post(() => { _loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        public bool IsLoaded() => _loaded;
        public void Show()
        {
            _loaded = false;
            ShownCount++;
            Host.Post(() => { OnAdOpening?.Invoke(this, EventArgs.Empty); Host.Post(() => OnAdClosed?.Invoke(this, EventArgs.Empty)); });
        }
        public void Destroy() { _loaded = false; }
    }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd _instance = new RewardBasedVideoAd();
        static RewardBasedVideoAd() { Host.Resetting += () => _instance = new RewardBasedVideoAd(); }
        public static RewardBasedVideoAd Instance => _instance;

        bool _loaded;
        public int ShownCount { get; private set; }
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdStarted, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId) => Host.Post(() => { _loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        public bool IsLoaded() => _loaded;
        /// <summary>
        /// A fixed string in this stub, while the SDK names the adapter of the network that served
        /// the ad.
        /// </summary>
        public string getMediationAdapterClassName() => "stand-in";

        public void Show()
        {
            _loaded = false;
            ShownCount++;
            Host.Post(() =>
            {
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                Host.Post(() =>
                {
                    OnAdStarted?.Invoke(this, EventArgs.Empty);
                    Host.Post(() =>
                    {
                        OnAdRewarded?.Invoke(this, new Reward());
                        Host.Post(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
                    });
                });
            });
        }
    }
}
