/*
 * Provider used when ads are off or no provider was created. It never has an active or ready ad.
 * Each load reports failure through the callback with an InvalidOperationException whose message
 * is its key, and showing always throws. One shared instance is exposed as Instance.
 */
using System;

namespace EVVONEX.Ads
{
    public class NullAdProvider : IBFAdProvider
    {
        public const string cProviderKey = "nullAdProvider";
        public static readonly NullAdProvider Instance = new NullAdProvider();

        public string ProviderKey
        {
            get { return cProviderKey; }
        }

        public string ActiveAd
        {
            get { return null; }
        }

        public bool IsAdReadyToShow
        {
            get { return false; }
        }

        public void LoadAd(string adIdentifier, Action<LoadAdResponse> onLoaded)
        {
            // With a null callback the failure is not reported at all.
            if (onLoaded != null)
            {
                onLoaded(LoadAdResponse.FromException(adIdentifier, new InvalidOperationException(cProviderKey)));
            }
        }

        public void ShowActiveAd(Action<AdViewStatus> onAdViewed)
        {
            throw new InvalidOperationException(cProviderKey);
        }
    }
}
