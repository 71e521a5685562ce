using System;
using UnityEngine;

namespace EVVONEX.Unity
{
	/// <summary>
	/// Fetches a URL (a file:// one for the cache and StreamingAssets) and makes the asset from the
	/// bytes: raw bytes, text or an asset bundle.
	/// </summary>
	public class WWWAssetRequest<T> : AssetRequest<T> where T : class
	{
		private string _url;
		private string _cacheKey;
		private WWW _www;

		/// <summary>
		/// A download of a manifest bundle is kept under the bundle's cache key for the next request; an asset named by its URL under that name.
		/// </summary>
		public WWWAssetRequest( string assetName, string url, Action<IAssetRequest<T>> callback ) : base( assetName, callback )
		{
			_url = url;
			var entry = AssetManager.Manifest != null ? AssetManager.Manifest.GetBundleByName( assetName ) : null;
			_cacheKey = entry != null ? AssetManager.GetCacheKey( entry, true ) : null;
		}

		public override bool isRemoteRequest { get { return !_url.StartsWith( "file://" ); } }
		public override int numBytesLoaded { get { return _www != null ? _www.bytes.Length : 0; } }

		public override void Start()
		{
			base.Start();
			_www = new WWW( _url );
		}

		public override void Update()
		{
			if( _status != AssetRequestStatus.Processing || !_www.isDone )
				return;
			if( !string.IsNullOrEmpty( _www.error ) )
			{
				Finish( _www.error );
				return;
			}
			byte[] bytes = _www.bytes;
			// Downloads are kept where the next request looks: under the cache key, or an asset named by its URL under that name.
			if( isRemoteRequest && ( _cacheKey != null || assetName.Contains( "://" ) ) )
				AssetManager.CacheDownloadedAsset( this, bytes, _cacheKey );
			object made =
				typeof(T) == typeof(byte[]) ? bytes :
				typeof(T) == typeof(string) ? _www.text :
				typeof(T) == typeof(AssetBundle) ? (object)AssetBundle.LoadFromMemory( bytes ) : null;
			asset = made as T;
			Finish( asset == null ? "Cannot make a " + typeof(T).Name + " from " + _url : null );
		}

		public override void Cancel()
		{
			base.Cancel();
			if( _www != null )
				_www.Dispose();
		}
	}
}
