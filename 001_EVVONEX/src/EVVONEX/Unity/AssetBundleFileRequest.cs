/*
 * Brings a bundle to the point where it can be opened, in up to three stages. It downloads the
 * packed archive by its hash, unpacks it into the unpacked content cache, and then opens it with
 * AssetBundle.LoadFromFile. Start begins at whichever stage the cache already allows. Each later
 * Update call advances one stage and ends the request through Finish, with an error message if any
 * stage failed.
 */
using System;
using UnityEngine;

namespace EVVONEX.Unity
{
	/// <summary>
	/// Opens a packed bundle from the cache, unpacking the archive first when needed and downloading
	/// it by its hash before that.
	/// </summary>
	public class AssetBundleFileRequest : AssetRequest<AssetBundle>
	{
		private AssetManifest.BundleEntry _entry;
		private BundleComp.UnpackRequest _unpack;
		private bool _download;
		private WWW _www;

		public AssetBundleFileRequest( AssetManifest.BundleEntry entry, Action<IAssetRequest<AssetBundle>> callback ) : base( entry.name, callback )
		{
			_entry = entry;
			// Fixed at construction. The request counts as remote only when the cache has neither
			// the unpacked bundle nor the packed archive.
			_download = !AssetManager.IsUnpacked( entry ) && !AssetManager.IsReadyToUnpack( entry );
		}

		public override bool isRemoteRequest { get { return _download; } }

		public override void Start()
		{
			base.Start();
			if( AssetManager.IsUnpacked( _entry ) )
				Open();
			else if( AssetManager.IsReadyToUnpack( _entry ) )
				Unpack();
			else
				_www = new WWW( AssetManager.AssetUrlForHash( _entry.hash ) );
		}

		private void Unpack()
		{
			_unpack = BundleComp.UnpackArchiveAsync( AssetManager.GetCachePath( _entry, false ), AssetManager.UnpackedContentCachePath );
		}

		public override void Update()
		{
			if( _status == AssetRequestStatus.Processing && _www != null && _www.isDone )
			{
				// The archive is kept under its packed key, where the unpack reads it.
				string failure = _www.error;
				if( string.IsNullOrEmpty( failure ) )
					AssetManager.CacheDownloadedAsset( this, _www.bytes, AssetManager.GetCacheKey( _entry, false ) );
				_www = null;
				// The cache is checked again instead of trusting the error. This catches both a
				// download error and a failed cache write, and failure may then be empty.
				if( !AssetManager.IsReadyToUnpack( _entry ) )
				{
					Finish( "Bundle " + _entry.name + " not downloaded: " + failure );
					return;
				}
				Unpack();
			}
			// Waits until the unpack status reaches Succeeded or any later value. Success is then
			// judged by IsUnpacked, not by that status.
			if( _status != AssetRequestStatus.Processing || _unpack == null || _unpack.status < BundleComp.UnpackResult.Succeeded )
				return;
			AssetManager.OnUnpackRequestComplete( _unpack );
			_unpack = null;
			if( AssetManager.IsUnpacked( _entry ) )
				Open();
			else
				Finish( "Bundle " + _entry.name + " failed to unpack" );
		}

		private void Open()
		{
			asset = AssetBundle.LoadFromFile( AssetManager.GetCachePath( _entry, true ) );
			Finish( asset == null ? "Cannot open bundle " + _entry.name : null );
		}

		public override void Cancel()
		{
			base.Cancel();
			// Disposing the download stops Update from caching or unpacking it later.
			if( _www != null )
				_www.Dispose();
		}
	}
}
