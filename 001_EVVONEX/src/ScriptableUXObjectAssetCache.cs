/*
 * Groups three ref-counting AutoSizingAssetCache instances, for base, attachment and animation
 * prefabs. It exposes them to ScriptableUXObject only as AssetCache, through the provider
 * interface. Each cache trims itself when a load or add pushes Count above its Limit, and reports
 * that through this class's single OnFlushCache event, passing the cache that flushed. The bulk
 * methods act on all three caches in the same order: base, attachment, animation.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.Unity;
using UnityEngine;

public class ScriptableUXObjectAssetCache : ScriptableUXObject.ICacheProvider
{
	private AutoSizingAssetCache BasePrefabCache;
	private AutoSizingAssetCache AttachmentPrefabCache;
	private AutoSizingAssetCache AnimationPrefabCache;

    public Action< AutoSizingAssetCache > OnFlushCache;

	public ScriptableUXObjectAssetCache()
	{
		BasePrefabCache = new AutoSizingAssetCache( true );
		AttachmentPrefabCache = new AutoSizingAssetCache( true );
		AnimationPrefabCache = new AutoSizingAssetCache( true );

		// One handler on OnFlushCache sees automatic flushes from any of the three caches; the
		// argument tells which one.
		BasePrefabCache.OnFlushCache += CacheAutoFlushed;
		AttachmentPrefabCache.OnFlushCache += CacheAutoFlushed;
		AnimationPrefabCache.OnFlushCache += CacheAutoFlushed;

		BasePrefabCache.DebugName = "BasePrefabCache";
		AttachmentPrefabCache.DebugName = "AttachmentPrefabCache";
		AnimationPrefabCache.DebugName = "AnimationPrefabCache";
	}

	private void CacheAutoFlushed( AutoSizingAssetCache cache_ )
    {
		OnFlushCache?.Invoke( cache_ );
    }

	/// <summary>
	/// Until a setter runs, a cache's Limit is 0, so any load or add that leaves it non-empty
	/// attempts a flush. A negative limit turns automatic flushing off. flushToSize_ is clamped:
	/// limit 50 with -1 gives 50, with 80 gives 50, and with 30 gives 30.
	/// </summary>
	public void SetBasePrefabCacheSizes( int limit_, int flushToSize_ = -1 )
	{
		BasePrefabCache.SetLimits( limit_, flushToSize_ );
	}

	public void SetAttachmentPrefabCacheSizes( int limit_, int flushToSize_ = -1 )
	{
		AttachmentPrefabCache.SetLimits( limit_, flushToSize_ );
	}

	public void SetAnimationPrefabCacheSizes( int limit_, int flushToSize_ = -1 )
	{
		AnimationPrefabCache.SetLimits( limit_, flushToSize_ );
	}

    /// <summary>
    /// Each cache passes max(FlushToSize + LRUCount - Count, 0) to Flush. For example, FlushToSize
    /// 30, LRUCount 25 and Count 50 gives 5. Unlike an automatic flush, this does not raise
    /// OnFlushCache.
    /// </summary>
    public void FlushToFlushSize()
    {
		BasePrefabCache.FlushToFlushSize();
		AttachmentPrefabCache.FlushToFlushSize();
		AnimationPrefabCache.FlushToFlushSize();
    }

	// Only use this if your managing refs in this cache yourself
	public void ForceReleaseAllReferences( bool flush_ )
	{
		BasePrefabCache.ForceReleaseAllReferences( flush_ );
		AttachmentPrefabCache.ForceReleaseAllReferences( flush_ );
		AnimationPrefabCache.ForceReleaseAllReferences( flush_ );
	}

	public bool CleanUp()
	{
		bool flushed_ = false;
		// The Flush() call comes before || so every cache is flushed even after an earlier one has
		// returned true.
		flushed_ = BasePrefabCache.Flush() || flushed_;
		flushed_ = AttachmentPrefabCache.Flush() || flushed_;
		flushed_ = AnimationPrefabCache.Flush() || flushed_;
		return flushed_;
	}

    /// <summary>
    /// Explicit implementation: these properties are visible only through ICacheProvider and expose
    /// the caches as plain AssetCache.
    /// </summary>
    AssetCache ScriptableUXObject.ICacheProvider.BasePrefabCache => BasePrefabCache;
    AssetCache ScriptableUXObject.ICacheProvider.AttachmentPrefabCache => AttachmentPrefabCache;
    AssetCache ScriptableUXObject.ICacheProvider.AnimationPrefabCache => AnimationPrefabCache;
    
    public void ReleaseReferences( object refHolder_ )
    {
		BasePrefabCache?.ReleaseReferences( refHolder_ );
		AttachmentPrefabCache?.ReleaseReferences( refHolder_ );
		AnimationPrefabCache?.ReleaseReferences( refHolder_ );
    }

	// Dump for debugging LRU count issues
	public void Dump( bool verbose_ = false )
	{
		BasePrefabCache.DebugDump( verbose_ );
		AttachmentPrefabCache.DebugDump( verbose_ );
		AnimationPrefabCache.DebugDump( verbose_ );
	}

	// Log cache sizes to whatever you want.
	public void LogCacheSizes( Action< string > logger_ )
	{
		// A null logger means nothing is logged.
		if ( logger_ != null )
		{
			logger_( BasePrefabCache.LogCacheSizes() );
			logger_( AttachmentPrefabCache.LogCacheSizes() );
			logger_( AnimationPrefabCache.LogCacheSizes() );
		}
    }
}
