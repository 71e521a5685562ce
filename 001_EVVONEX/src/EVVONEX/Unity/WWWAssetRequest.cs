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
		private WWW _www;

		public WWWAssetRequest( string assetName, string url, Action<IAssetRequest<T>> callback ) : base( assetName, callback )
		{
			_url = url;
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
			// Assets named by their URL are kept under that name, where the next request looks.
			if( isRemoteRequest && assetName.Contains( "://" ) )
				AssetManager.CacheDownloadedAsset( this, bytes );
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
