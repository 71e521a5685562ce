/*
 * Test provider driven by one flag, errorOnLoad, which is true for the parameterless constructor
 * and for a config lacking the key. With the flag set, loads report failure, no ad is ever ready
 * and showing throws. Otherwise a load records the identifier as the active ad and reports success
 * at once, and showing reports a complete view and clears it.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace EVVONEX.Ads
{
    public class DummyAdProvider : IBFAdProvider
    {
        public const string cProviderKey = "dummyAdProvider";

        private readonly bool _errorOnLoad;

        public DummyAdProvider()
        {
            _errorOnLoad = true;
        }

        public DummyAdProvider(Dictionary<string, object> config)
        {
            _errorOnLoad = Json.GetValue<bool>(config, "errorOnLoad", true);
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
                return !_errorOnLoad && !String.IsNullOrEmpty(ActiveAd);
            }
        }

        public void LoadAd(string adIdentifier, Action<LoadAdResponse> onLoaded)
        {
            // With a null callback nothing happens, so ActiveAd is not set either.
            if (onLoaded != null)
            {
                if (_errorOnLoad)
                {
                    onLoaded(LoadAdResponse.FromException(adIdentifier, new InvalidOperationException(cProviderKey)));
                }
                else
                {
                    ActiveAd = adIdentifier;
                    onLoaded(LoadAdResponse.Success(this, adIdentifier));
                }
            }
        }

        public void ShowActiveAd(Action<AdViewStatus> onAdViewed)
        {
            if (_errorOnLoad)
            {
                throw new InvalidOperationException(cProviderKey);
            }

            // ActiveAd is cleared only after a non-null callback has been called.
            if (onAdViewed != null)
            {
                onAdViewed(AdViewStatus.WatchedComplete);
                ActiveAd = null;
            }
        }
    }
}
