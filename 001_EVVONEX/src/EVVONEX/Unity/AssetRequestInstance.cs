using System;

namespace EVVONEX.Unity
{
	/// <summary>
	/// One caller's view of a shared base request: holds the base while alive and calls its own
	/// callback, so cancelling it leaves the base and its other users alone.
	/// </summary>
	public class AssetRequestInstance<T> : AssetRequest<T> where T : class
	{
		private IAssetRequest<T> _request;

		public AssetRequestInstance( IAssetRequest<T> request, Action<IAssetRequest<T>> callback ) : base( request.assetName, callback )
		{
			_request = request;
		}

		public override T asset { get { return _request.asset; } }
		public override string error { get { return _request.error; } }
		public override int numBytesLoaded { get { return _request.numBytesLoaded; } }

		public override AssetRequestStatus status
		{
			get { return _status == AssetRequestStatus.Cancelled ? _status : _request.status; }
		}

		public override void Start()
		{
			_request.Retain();
		}

		public override void Cleanup()
		{
			_request.Release();
		}
	}
}
