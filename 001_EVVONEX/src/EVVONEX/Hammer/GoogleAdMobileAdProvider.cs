/*
 * Wraps the Google Mobile Ads rewarded video singleton behind IBFAdProvider. Initialize starts the
 * SDK with the configured app id, tags the ad object with the player's id and subscribes four
 * event handlers; LoadAd and ShowActiveAd rely on the instance it stores. LoadAd records the
 * identifier as ActiveAd and keeps the load callback until OnAdLoaded or OnAdFailedToLoad takes
 * it. ShowActiveAd sets the PlayingAd flag, and OnAdRewarded or OnAdClosed clears it, reports the
 * view result and resets ActiveAd, so one load or one playback is in flight at a time.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Ads;
using EVVONEX.Config;
using GoogleMobileAds.Api;

namespace EVVONEX.Hammer
{
    public class GoogleAdMobileAdProvider : IBFAdProvider
    {
        public const string cProviderKey = "googleAdMobile";

        private readonly BuildConfig _config;
        private readonly string _testDeviceId;

        private RewardBasedVideoAd _rewardBasedAd;
        private StateFlags _currentState = StateFlags.None;
        private Action<LoadAdResponse> _adLoadedCallback;
        private Action<AdViewStatus> _onAdViewedCallback;

        public GoogleAdMobileAdProvider(Dictionary<string, object> config)
        {
            _config = new BuildConfig(config);
            // Defaults to null; when set, LoadAd registers it as a test device on every request it
            // builds.
            _testDeviceId = _config.GetValue<string>("testDeviceId", null);
        }

        /// <summary>
        /// Used as bit flags, set with |= and cleared with &amp;= ~, so further states could share
        /// the one field.
        /// </summary>
        private enum StateFlags
        {
            None = 0,
            PlayingAd = 1,
        }

        private bool IsPlayingAd
        {
            get { return (_currentState & StateFlags.PlayingAd) != 0; }
        }

        private bool IsLoadingAd
        {
            // Loading is inferred from the pending callback alone, so a LoadAd call with a null
            // onLoaded leaves this false and a second LoadAd is not rejected.
            get { return _adLoadedCallback != null; }
        }

        public string ProviderKey
        {
            get { return cProviderKey; }
        }

        public string ActiveAd { get; private set; }

        public bool IsAdReadyToShow
        {
            get
            {
                // ActiveAd is cleared after every view, so a new LoadAd is needed before each
                // show.
                return IsPlayingAd == false && String.IsNullOrEmpty(ActiveAd) == false && _rewardBasedAd.IsLoaded();
            }
        }

        public void Initialize(long bfid)
        {
            var appId = _config.GetValue<string>("adsAppId", null); 

            MobileAds.Initialize(appId);

            _rewardBasedAd = RewardBasedVideoAd.Instance;
            _rewardBasedAd.SetUserId(bfid.ToString());
            _rewardBasedAd.OnAdLoaded += OnAdLoaded;
            _rewardBasedAd.OnAdFailedToLoad += OnAdFailedToLoad;
            _rewardBasedAd.OnAdRewarded += OnAdRewarded;
            _rewardBasedAd.OnAdClosed += OnAdClosed;
        }

        public void LoadAd(string adIdentifier, Action<LoadAdResponse> onLoaded)
        {
            if (String.IsNullOrEmpty(adIdentifier))
            {
                throw new ArgumentException("Argument 'adIdentifier' is null or empty");
            }

            if (IsLoadingAd)
            {
                throw new InvalidOperationException(string.Format("New load request for ad '{0}' while ad '{1}' was being loaded.",
                    adIdentifier, ActiveAd));
            }

            if (IsPlayingAd)
            {
                throw new InvalidOperationException(string.Format("Attempt to load a new ad '{0}' while ad '{1}' is actively playing",
                    adIdentifier, ActiveAd));
            }

            // Stored before the request so the load handlers can name the ad in their response.
            ActiveAd = adIdentifier;
            _adLoadedCallback = onLoaded;

            var webRequest = new AdRequest.Builder();

            if (string.IsNullOrEmpty(_testDeviceId) == false)
            {
                webRequest.AddTestDevice(_testDeviceId);
            }

            _rewardBasedAd.LoadAd(webRequest.Build(), adIdentifier);
        }

        public void ShowActiveAd(Action<AdViewStatus> onAdViewed)
        {
            if (IsAdReadyToShow == false)
            {
                throw new InvalidOperationException("Call to ShowActiveAd() when IsAdReadyToShow is false");
            }

            _onAdViewedCallback = onAdViewed;
            // Set before Show so IsAdReadyToShow turns false and LoadAd is refused while the ad
            // plays.
            _currentState |= StateFlags.PlayingAd;
            _rewardBasedAd.Show();
        }

        private void OnAdLoaded(object sender, EventArgs args)
        {
            // The field is cleared before the callback runs, so the callback itself can start a
            // new LoadAd without tripping the IsLoadingAd check.
            var onLoaded = _adLoadedCallback;
            _adLoadedCallback = null;
            if (onLoaded != null)
            {
                onLoaded(LoadAdResponse.Success(this, ActiveAd));
            }
        }

        private void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            var onLoaded = _adLoadedCallback;
            _adLoadedCallback = null;
            if (onLoaded != null)
            {
                onLoaded(LoadAdResponse.FromException(ActiveAd,new AdFailedToLoadException(args.Message)));
            }
        }

        private void OnAdRewarded(object sender, Reward args)
        {
            // If a close event follows the reward, the callback is already null here, so a
            // completed view is not also reported as DidNotWatch.
            _currentState &= ~StateFlags.PlayingAd;

            var callback = _onAdViewedCallback;
            _onAdViewedCallback = null;
            if (callback != null)
            {
                callback(AdViewStatus.WatchedComplete);
            }

            ActiveAd = null;
        }

        private void OnAdClosed(object sender, EventArgs args)
        {
            _currentState &= ~StateFlags.PlayingAd;

            var callback = _onAdViewedCallback;
            _onAdViewedCallback = null;
            if (callback != null)
            {
                callback(AdViewStatus.DidNotWatch);
            }

            ActiveAd = null;
        }
    }
}
