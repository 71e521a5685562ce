/*
 * Declares what an asset request exposes (name, error, status, reference count, bytes loaded,
 * remote flag) and its lifecycle methods, from Start through Cleanup.
 */
using UnityEngine;

namespace EVVONEX.Unity
{
    public interface IAssetRequest
    {
        string assetName { get; }
        string error { get; }
        AssetRequestStatus status { get; }
        int refCount { get; }
        int numBytesLoaded { get; }
        bool isRemoteRequest { get; }
        void Retain();
        void Release();
        void Start();
        void Update();
        void Notify();
        void Cancel();
        void Cleanup();
    }
}
