// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api, v3 API): no network, every ad loads and is watched to the end.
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
            /// <summary>
            /// The device id is ignored here, whereas the real builder adds it to the request's
            /// test devices.
            /// </summary>
            public Builder AddTestDevice(string deviceId)
            {
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
    }

    public class RewardBasedVideoAd
    {
        public static readonly RewardBasedVideoAd Instance = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        string _userId;
        bool _loaded;

        RewardBasedVideoAd() { }

        public void SetUserId(string userId)
        {
            _userId = userId;
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (request == null || string.IsNullOrEmpty(adUnitId))
            {
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "Invalid request" });
                return;
            }
            // Succeeds at once and raises OnAdLoaded inside this call, whereas the SDK loads over
            // the network and raises the event later.
            _loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Plays the loaded ad through: rewarded, then closed; the ad is used up.</summary>
        public void Show()
        {
            if (!_loaded) return;
            _loaded = false;
            OnAdRewarded?.Invoke(this, new Reward());
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
