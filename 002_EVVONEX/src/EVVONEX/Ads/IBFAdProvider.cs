/*
 * A single ad source: LoadAd reports its outcome through a callback, and ShowActiveAd reports how
 * the active ad was viewed.
 */
using System;

namespace EVVONEX.Ads
{
    public interface IBFAdProvider
    {
        string ProviderKey { get; }

        string ActiveAd { get; }

        bool IsAdReadyToShow { get; }

        void LoadAd(string adIdentifier, Action<LoadAdResponse> onLoaded);

        void ShowActiveAd(Action<AdViewStatus> onAdViewed);
    }
}
