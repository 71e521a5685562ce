/*
 * Immutable result of one ad load: Success keeps the provider and identifier, while FromException
 * keeps the identifier and error with no provider. TryShowAd returns false and ShowAd throws when
 * the ad is not ready.
 */
using System;

namespace EVVONEX.Ads
{
    public struct LoadAdResponse
    {
        private readonly IBFAdProvider _provider;
        public readonly string AdIdentifier;
        public readonly Exception Exception;

        public LoadAdResponse(IBFAdProvider provider, string adIdentifier, Exception ex)
        {
            _provider = provider;
            AdIdentifier = adIdentifier;
            Exception = ex;
        }

        public bool WasLoadSuccessful
        {
            get { return Exception == null; }
        }

        public bool IsLoadedAndReady
        {
            // Ready only while the provider's active ad is still this identifier; after loading
            // "a" then "b" on the dummy provider, the response for "a" is not ready.
            // default(LoadAdResponse) has no exception but is never ready, since its provider is
            // null.
            get { return WasLoadSuccessful && _provider != null && _provider.ActiveAd == AdIdentifier && _provider.IsAdReadyToShow; }
        }

        public bool TryShowAd(Action<AdViewStatus> onAdViewed)
        {
            if (IsLoadedAndReady)
            {
                _provider.ShowActiveAd(onAdViewed);
                return true;
            }

            return false;
        }

        public void ShowAd(Action<AdViewStatus> onAdViewed)
        {
            if (Exception != null)
            {
                // A failed load throws its stored exception rather than a new one.
                throw Exception;
            }

            if (!IsLoadedAndReady)
            {
                throw new InvalidOperationException(
                    string.Format("Ad '{0}' was not loaded or is no longer ready to show", AdIdentifier));
            }

            _provider.ShowActiveAd(onAdViewed);
        }

        public static LoadAdResponse Success(IBFAdProvider provider, string adIdentifier)
        {
            return new LoadAdResponse(provider, adIdentifier, null);
        }

        public static LoadAdResponse FromException(string adIdentifier, Exception ex)
        {
            return new LoadAdResponse(null, adIdentifier, ex);
        }
    }

}
