using System;
using UnityEngine;

namespace EVVONEX.Unity
{
	/// <summary>
	/// Loads one asset out of a bundle once the bundle's own request has finished.
	/// </summary>
	public class AssetBundleItemRequest<T> : AssetRequest<T> where T : class
	{
		private IAssetRequest<AssetBundle> _bundleRequest;
		private string _itemName;

		public AssetBundleItemRequest( string assetName, IAssetRequest<AssetBundle> bundleRequest, string itemName, Action<IAssetRequest<T>> callback ) : base( assetName, callback )
		{
			_bundleRequest = bundleRequest;
			_itemName = itemName;
			bundleRequest.Retain();
		}

		public override void Update()
		{
			if( _status != AssetRequestStatus.Processing || _bundleRequest.status <= AssetRequestStatus.Processing )
				return;
			if( _bundleRequest.status != AssetRequestStatus.Succeeded )
			{
				Finish( "Bundle " + _bundleRequest.assetName + " not loaded: " + ( _bundleRequest.error ?? _bundleRequest.status.ToString() ) );
				return;
			}
			asset = _bundleRequest.asset.LoadAsset( _itemName, typeof(T) ) as T;
			Finish( asset == null ? "No " + _itemName + " in bundle " + _bundleRequest.assetName : null );
		}

		public override void Cleanup()
		{
			// Item assets belong to the bundle, which its own request unloads.
			asset = null;
			_bundleRequest.Release();
		}
	}
}
