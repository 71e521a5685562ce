/*
 * Static front end that forwards every ad query and call to one current provider, which starts as
 * the shared NullAdProvider. Initialize reads the config's enabled flag and, when true, asks the
 * current factory for a provider; otherwise it resets to NullAdProvider.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Config;

namespace EVVONEX.Ads
{
    public static class BFAds
    {
        /// <summary>
        /// Used only by later Initialize calls; replacing it leaves a provider already created in
        /// place.
        /// </summary>
        private static IBFAdProviderFactory _sAdProviderFactory = new ConfigDrivenAdProviderFactory();
        private static IBFAdProvider _sInstance = NullAdProvider.Instance;

        public static bool AreAdsEnabled { get; private set; }

        public static string ProviderKey
        {
            get { return _sInstance.ProviderKey; }
        }

        public static string ActiveAd
        {
            get { return _sInstance.ActiveAd; }
        }

        public static bool IsAdReadyToShow
        {
            get { return _sInstance.IsAdReadyToShow; }
        }

        public static void SetAdProviderFactory(IBFAdProviderFactory factory)
        {
            // A null factory becomes NullAdProviderFactory, so Initialize never calls Create on
            // null.
            _sAdProviderFactory = factory ?? new NullAdProviderFactory();
        }

        public static void Initialize(Dictionary<string, object> config, long bfid)
        {
            // A missing enabled key counts as false. AreAdsEnabled is set before Create runs, so
            // if Create throws it stays true while the previous provider remains.
            AreAdsEnabled = MiniJSON.Json.GetValue<bool>(config, "enabled", false);
            if (AreAdsEnabled)
            {
                _sInstance = _sAdProviderFactory.Create(config, bfid);
            }
            else
            {
                _sInstance = NullAdProvider.Instance;
            }
        }

        public static void LoadAd(string adIdentifier, Action<LoadAdResponse> onLoaded)
        {
            _sInstance.LoadAd(adIdentifier, onLoaded);
        }

        public static void ShowActiveAd(Action<AdViewStatus> onAdViewed)
        {
            _sInstance.ShowActiveAd(onAdViewed);
        }
    }
}
