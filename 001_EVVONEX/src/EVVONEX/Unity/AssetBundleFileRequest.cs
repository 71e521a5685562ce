using System;
using UnityEngine;

namespace EVVONEX.Unity
{
	/// <summary>
	/// Opens a packed bundle from the cache, unpacking the downloaded archive first when needed.
	/// </summary>
	public class AssetBundleFileRequest : AssetRequest<AssetBundle>
	{
		private AssetManifest.BundleEntry _entry;
		private BundleComp.UnpackRequest _unpack;

		public AssetBundleFileRequest( AssetManifest.BundleEntry entry, Action<IAssetRequest<AssetBundle>> callback ) : base( entry.name, callback )
		{
			_entry = entry;
		}

		public override void Start()
		{
			base.Start();
			if( AssetManager.IsUnpacked( _entry ) )
				Open();
			else if( AssetManager.IsReadyToUnpack( _entry ) )
				_unpack = BundleComp.UnpackArchiveAsync( AssetManager.GetCachePath( _entry, false ), AssetManager.UnpackedContentCachePath );
			else
				Finish( "Bundle " + _entry.name + " is not downloaded" );
		}

		public override void Update()
		{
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
	}
}
