using System;
using EVVONEX.Unity;
using UnityEngine;

public class AutoSizingAssetCache : AssetCache
{
	public Action< AutoSizingAssetCache > OnFlushCache;
	
	public AutoSizingAssetCache( bool useRefCounting_ ) : base( useRefCounting_ )	{}
	public int Limit				{ get; private set; }
	public int FlushToSize									{ get; private set; }
	/// <summary>
	/// A negative Limit means no limit, so the cache never counts as full.
	/// </summary>
	public bool IsFull										{ get { return Limit >= 0 && Count >= Limit; } }

	// Max LRU value to retain so that flushing on changes to hitting resource max is done to a proper size
	private int MaxLRUToKeep						{ get { return System.Math.Max( FlushToSize + LRUCount - Count, 0 ); } }

    public void SetLimits( int limit_, int flushToSize_ )
	{
		Limit = limit_;
		// Flush size is clamped to at most Limit; a negative value means flush down to Limit.
		FlushToSize = ( flushToSize_ < 0 ) ? limit_ : ( flushToSize_ > limit_ ) ? limit_ : flushToSize_;
	}

	public string LogCacheSizes()
	{
		return $"{DebugName}:  Limit: {Count} / {Limit} (Flush: {FlushToSize}, LRU Count: {LRUCount})";
	}

	public override void LoadAsset<T>(string name, object listener, Action<string, T> callback = null)
	{
		base.LoadAsset<T>(name, listener, callback);
		EnsureCacheLimits();
	}

    public override void AddAsset<T>( string name, T asset )
	{
		base.AddAsset( name, asset );
		EnsureCacheLimits();
	}

    public bool FlushToFlushSize()
    {
		return Flush( MaxLRUToKeep );
    }

	// Ensure the cache is within its flush size, if it has the event is triggered if assigned
	private bool EnsureCacheLimits()
	{
		bool flushed_ = false;
		// Flushing starts only once Count is above Limit, not when it equals it.
		if ( ( Count > Limit ) && ( Limit >= 0 ) )
		{
			flushed_ = Flush( MaxLRUToKeep );
            // Listeners are told only when something was actually removed.
            if ( flushed_ )
			    OnFlushCache?.Invoke( this );
		}
		return flushed_;
	}
}
