/*
 * Waits on a group of requests and finishes only when every one of them has. It is Processing from
 * construction, so it needs no Start. It can retain its members for its lifetime and release them
 * in Cleanup.
 */
using System;

namespace EVVONEX.Unity
{
	/// <summary>
	/// Finishes once all its requests have; Failed when any of them did not succeed.
	/// </summary>
	public class MultiAssetRequest : AssetRequestBase
	{
		private IAssetRequest[] _requests;
		private bool _retainRequests;

		public MultiAssetRequest( IAssetRequest[] requests, bool retainRequests, Action<MultiAssetRequest> callback )
		{
			_requests = requests;
			_retainRequests = retainRequests;
			if( retainRequests )
				foreach( IAssetRequest r in requests )
					r.Retain();
			if( callback != null )
				_notify = () => callback( this );
			_status = AssetRequestStatus.Processing;
		}

		public override void Update()
		{
			if( _status != AssetRequestStatus.Processing )
				return;
			string failure = null;
			foreach( IAssetRequest r in _requests )
			{
				// Returns at the first unfinished member, so the request finishes only on an
				// Update where all members are done. It never starts them itself.
				if( r.status <= AssetRequestStatus.Processing )
					return;
				// Only the last unsuccessful member is reported. If a fails and b is cancelled,
				// the error is b's name with its error or "Cancelled".
				if( r.status != AssetRequestStatus.Succeeded )
					failure = r.assetName + ": " + ( r.error ?? r.status.ToString() );
			}
			Finish( failure );
		}

		public override void Cleanup()
		{
			if( _retainRequests )
				foreach( IAssetRequest r in _requests )
					r.Release();
			// Clearing the flag keeps a second Cleanup from releasing the members twice.
			_retainRequests = false;
		}
	}
}
