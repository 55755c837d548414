// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api), compiled into Game beside src's AdFailedToLoadEventArgs:
// no ad ever loads, so no reward is paid; only a test's own call (the Raise* methods) raises the ad's events.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddExtra(string key, string value) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class Reward : EventArgs { }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd s_Instance;
        bool m_Loaded;
        public static RewardBasedVideoAd Instance => s_Instance ??= new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public void LoadAd(AdRequest request, string adUnitId) { }
        public bool IsLoaded() => m_Loaded;
        public void Show() { }

        // For tests only: what the ad service would do.
        public void RaiseAdLoaded() { m_Loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); }
        public void RaiseAdRewarded(Reward reward) => OnAdRewarded?.Invoke(this, reward);
        public void RaiseAdClosed() { m_Loaded = false; OnAdClosed?.Invoke(this, EventArgs.Empty); }
    }
}
