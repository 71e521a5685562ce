/*
 * Shared request state machine. Status starts Pending, Start moves it to Processing, and a
 * subclass calls Finish to reach Succeeded or Failed. Cancel turns only unfinished requests into
 * Cancelled. The generic class holds the loaded asset, and its Cleanup unloads the asset when it
 * is an AssetBundle.
 */
using System;
using UnityEngine;

namespace EVVONEX.Unity
{
	/// <summary>
	/// What every request shares: status, error, reference count and a callback run once.
	/// </summary>
	public abstract class AssetRequestBase : IAssetRequest
	{
		protected AssetRequestStatus _status = AssetRequestStatus.Pending;
		protected Action _notify;

		public string assetName { get; protected set; }
		public virtual string error { get; protected set; }
		public virtual AssetRequestStatus status { get { return _status; } }
		public int refCount { get; private set; }
		public virtual int numBytesLoaded { get { return 0; } }
		public virtual bool isRemoteRequest { get { return false; } }

		public void Retain()
		{
			// The count is only kept here. Nothing in these classes acts on it reaching zero.
			++refCount;
		}

		public void Release()
		{
			--refCount;
		}

		public virtual void Start()
		{
			_status = AssetRequestStatus.Processing;
		}

		public virtual void Update()
		{
		}

		/// <summary>
		/// Runs the callback once; a cancelled request calls nobody back.
		/// </summary>
		public void Notify()
		{
			// The field is cleared before the callback runs, so a Notify made from inside the
			// callback finds nothing to run.
			Action notify = _notify;
			_notify = null;
			if( notify != null && status != AssetRequestStatus.Cancelled )
				notify();
		}

		public virtual void Cancel()
		{
			// Relies on the enum order putting Pending and Processing first. Finished requests
			// keep their status.
			if( _status <= AssetRequestStatus.Processing )
				_status = AssetRequestStatus.Cancelled;
		}

		public virtual void Cleanup()
		{
		}

		protected void Finish( string failure )
		{
			error = failure;
			_status = failure == null ? AssetRequestStatus.Succeeded : AssetRequestStatus.Failed;
		}
	}

	public abstract class AssetRequest<T> : AssetRequestBase, IAssetRequest<T> where T : class
	{
		public virtual T asset { get; protected set; }

		protected AssetRequest( string assetName, Action<IAssetRequest<T>> callback )
		{
			this.assetName = assetName;
			if( callback != null )
				_notify = () => callback( this );
		}

		public override void Cleanup()
		{
			AssetBundle bundle = asset as AssetBundle;
			if( bundle != null )
				bundle.Unload( false );
			asset = null;
		}
	}
}
