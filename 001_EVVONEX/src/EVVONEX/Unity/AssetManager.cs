/*
 * Static loader that turns asset names into shared load requests, runs them each frame, and keeps
 * a download cache under the persistent data path. RequestAsset and LoadAssetBundle go through
 * FindOrCreateBaseAssetRequest, which picks a request kind from the manifest or the name's URL
 * form, registers it in _baseRequests and queues it in _pendingRequests. Update advances active
 * requests, per-caller instances and multi-requests, notifies the finished ones, drops them from
 * their lists, and then starts pending requests under a cap on remote ones. Cleanup passes,
 * Resources.UnloadUnusedAssets and GC are only flagged by callers and carried out in LateUpdate.
 * Retain/Release reference counts, partly taken through the scope stack, decide which finished
 * requests survive a cleanup pass.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;

namespace EVVONEX.Unity
{
	public static class AssetManager
	{
		/// <summary>
		/// Cap on remote requests in _activeRequests; Update stops starting pending requests at the
		/// first remote one that would go past it.
		/// </summary>
		public const int MaxActiveWWWRequests = 4;
		/// <summary>
		/// Incremented when a pending remote request starts, decremented when it leaves
		/// _activeRequests, reset to zero by Cleanup.
		/// </summary>
		private static int _numWWWRequests = 0;
		
		private static bool _runCleanupPass = false;
		private static bool _runGarbageCollection = false;
		/// <summary>
		/// Keyed "_package:name" or "_asset:name", so repeated requests for the same asset share
		/// one loader until a cleanup pass removes it.
		/// </summary>
		private static Dictionary<string, IAssetRequest> _baseRequests = new Dictionary<string, IAssetRequest>();
		/// <summary>
		/// Created but not yet started, in FIFO order.
		/// </summary>
		private static List<IAssetRequest> _pendingRequests = new List<IAssetRequest>();
		private static List<IAssetRequest> _activeRequests = new List<IAssetRequest>();
		private static List<IAssetRequest> _requestInstances = new List<IAssetRequest>();
		private static List<IAssetRequest> _multiAssetRequests = new List<IAssetRequest>();
		/// <summary>
		/// Scratch list filled and emptied within each Update.
		/// </summary>
		private static List<IAssetRequest> _notifiers = new List<IAssetRequest>();
		private static List<IAssetRequest> _removalsToCleanup = new List<IAssetRequest>();
		/// <summary>
		/// Finished requests still referenced when removed; the cleanup pass cleans them once their
		/// refCount drops to zero.
		/// </summary>
		private static List<IAssetRequest> _retainedRequests = new List<IAssetRequest>();
		/// <summary>
		/// Scopes from PushCache; RequestAsset retains each base request into the top scope.
		/// </summary>
		private static Stack<RequestCache> _cacheStack = new Stack<RequestCache>();

		private static bool _unloadUnusedResources = false;
		
		private static AsyncOperation _unloadUnusedResourcesOp = null;

		/// <summary>
		/// Holds one Retain per added request and releases them all on Cleanup, so those base
		/// requests survive cleanup passes while the scope lives.
		/// </summary>
		private class RequestCache
		{
			public object owner {get; private set;}
			List<IAssetRequest> requests = new List<IAssetRequest>();
			
			public RequestCache(object owner)
			{
				this.owner = owner;
			}
			
			public void AddRequest(IAssetRequest request)
			{
				request.Retain();
				requests.Add(request);
			}
			
			public void Cleanup()
			{
				foreach(IAssetRequest r in requests)
					r.Release();
				requests.Clear();
			}
		}
		
		/// <summary>
		/// Stored in PlayerPrefs, so the setting persists between runs and is read again on every
		/// check.
		/// </summary>
		public static bool EnableLog
		{
			get { return PlayerPrefs.GetInt("BFAssetManagerEnableLog", 0) != 0; }
			set { PlayerPrefs.SetInt("BFAssetManagerEnableLog", value ? 1 : 0); }
		}

		public static string AssetUrlBase { get; set; }
		
		public static AssetManifest Manifest { get; set; }

		private static string _persistentDataPath;

		private static HashSet<string> _builtInAssets = new HashSet<string>();

		private static Stopwatch _stopwatch = Stopwatch.StartNew();
		
		/// <summary>
		/// Milliseconds since the class was first used, shown in log lines.
		/// </summary>
		public static long Timestamp
		{
			get { return _stopwatch.ElapsedMilliseconds; }
		}
		
		/// <summary>
		/// The persistent path must be set first, because InitializeDownloadDirectory builds its
		/// paths on it through GetCachePath.
		/// </summary>
		static AssetManager()
		{
			_persistentDataPath = GetPersistentDataPath();
			InitializeDownloadDirectory();
			InitializeBuiltInAssets();
		}
		
		private static string GetPersistentDataPath()
		{
			return Application.persistentDataPath;
		}

		public static void InitializeBuiltInAssets()
		{
			BuiltInAssetPath = Application.streamingAssetsPath;
			BuiltInAssetUrl = "file://" + BuiltInAssetPath;
			if( Directory.Exists( BuiltInAssetPath ) )
			{
				string[] files = Directory.GetFiles( BuiltInAssetPath );
				for( int i = 0; i < files.Length; i++ )
				{
					string fileName = Path.GetFileName( files[ i ] );
					_builtInAssets.Add( fileName );
				}
			}
		}
		
		/// <summary>
		/// CreateDirectory is a no-op for directories that already exist, so this can run again
		/// after ClearCache.
		/// </summary>
		public static void InitializeDownloadDirectory()
		{
			Directory.CreateDirectory( GetCachePath( "meta/unpacked" ) );
			Directory.CreateDirectory( UnpackedContentCachePath );
			Directory.CreateDirectory( PackedContentCachePath );
		}
		
		public static string PlatformTag
		{
			get { return "android"; }
		}
		
		public static void PushCache( object owner )
		{
			_cacheStack.Push( new RequestCache( owner ) );
		}
		
		/// <summary>
		/// Pops and releases scopes until the one pushed with this owner, compared by reference,
		/// has been released; an owner that was never pushed empties the whole stack.
		/// </summary>
		public static void PopCache( object owner )
		{
			while( _cacheStack.Count > 0 )
			{
				RequestCache cache = _cacheStack.Pop();
				cache.Cleanup();
				if( cache.owner == owner )
					break;
			}
		}
		
		/// <summary>
		/// Returns the shared base request itself with the callback attached to it, with no
		/// instance wrapper and no scope retain.
		/// </summary>
		public static IAssetRequest<AssetBundle> LoadAssetBundle( string assetName, Action<IAssetRequest<AssetBundle>> callback = null )
		{
			if( EnableLog )
				UnityEngine.Debug.Log( string.Format( "Requesting asset bundle {0} - {1}", assetName, Timestamp ) );
			return FindOrCreateBaseAssetRequest<AssetBundle>( assetName, callback );
		}
		
		/// <summary>
		/// The base request is created without a callback; the per-caller instance carries it,
		/// starts at once, and is notified by Update when its status passes Processing.
		/// </summary>
		public static IAssetRequest<T> RequestAsset<T>( string assetName, Action<IAssetRequest<T>> callback = null ) where T : class
		{
			if( EnableLog )
				UnityEngine.Debug.Log( string.Format( "Requesting asset {0}<{1}> - {2}", assetName, typeof(T).Name, Timestamp ) );
			IAssetRequest<T> req = FindOrCreateBaseAssetRequest<T>( assetName, null );
			if( _cacheStack.Count > 0 )
				_cacheStack.Peek().AddRequest( req );
			
			AssetRequestInstance<T> inst = new AssetRequestInstance<T>( req, callback );
			if( inst != null )
			{
				if( EnableLog )
					UnityEngine.Debug.Log( string.Format( "Created asset request instance {0}<{1}> - {2}", assetName, typeof(T).Name, Timestamp ) );
				inst.Start();
				_requestInstances.Add( inst );
			}
			return inst;
		}

		public static void CancelAssetRequest( IAssetRequest request )
		{
			if( request != null )
			{
				request.Cancel();
			}
		}

		/// <summary>
		/// These three only set flags; LateUpdate does the work.
		/// </summary>
		public static void RunCleanupPass()
		{
			_runCleanupPass = true;
		}

		public static void RunGarbageCollection()
		{
			_runGarbageCollection = true;
		}

		public static void RunUnloadUnusedResources()
		{
			_unloadUnusedResources = true;
		}
		
		/// <summary>
		/// Updated and notified by Update, and removed once finished and unreferenced.
		/// </summary>
		public static MultiAssetRequest WaitForAssets( IAssetRequest[] requests, bool retainRequests, Action< MultiAssetRequest > callback = null )
		{
			MultiAssetRequest req = new MultiAssetRequest( requests, retainRequests, callback );
			_multiAssetRequests.Add( req );
			return req;
		}

		/// <summary>
		/// Statuses ordered after Processing count as finished.
		/// </summary>
		private static void UpdateNotifyList( List<IAssetRequest> requests, List<IAssetRequest> notifiers )
		{
			for( int i = 0, count = requests.Count; i < count; ++i )
			{
				var request = requests[i];
				if( request.status > AssetRequestStatus.Processing )
				{
					notifiers.Add( request );
				}
			}
		}

		/// <summary>
		/// Keys are gathered first and removed afterwards, because removing from a Dictionary while
		/// enumerating it throws; with no match nothing is allocated and 0 is returned.
		/// </summary>
		private static int UpdateRemovalList( Dictionary<string, IAssetRequest> requests, List<IAssetRequest> removalList, Predicate<IAssetRequest> predicate )
		{
			List<string> cleanupList = null;
			foreach( var req in requests )
			{
				if( predicate(req.Value) )
				{
					cleanupList = cleanupList ?? new List<string>();
					cleanupList.Add( req.Key );
					removalList.Add( req.Value );
				}
			}

			if( cleanupList == null )
				return 0;

			for( int i = 0; i < cleanupList.Count; ++i )
			{
				requests.Remove( cleanupList[i] );
			}
			return cleanupList.Count;
		}

		/// <summary>
		/// i advances only when the item stays, since RemoveAt shifts the next item into slot i.
		/// </summary>
		private static int UpdateRemovalList( List<IAssetRequest> requests, List<IAssetRequest> removalList, Predicate<IAssetRequest> predicate )
		{
			int i = 0;
			int removedCount = 0;
			IAssetRequest multiRequest = null;
			
			while( i < requests.Count )
			{
				multiRequest = requests[i];
				if( !predicate( multiRequest ) )
				{
					++i;
					++removedCount;
				}
				else
				{
					removalList.Add( multiRequest );
					requests.RemoveAt( i );
				}
			}

			return removedCount;
		}

		private static void UpdateRequests( List<IAssetRequest> requests )
		{
			for( int i = 0, count = requests.Count; i < count; ++i )
			{
				requests[i].Update();
			}
		}

		/// <summary>
		/// Requests with refCount above zero go to retainedRequests; with a null retained list
		/// every request is cleaned up. The input list is always emptied.
		/// </summary>
		private static void CleanupRequests( List<IAssetRequest> requests, List<IAssetRequest> retainedRequests )
		{
			int removalCount = requests.Count;
			if( removalCount > 0 )
			{
				for( int i = 0; i < removalCount; ++i )
				{
					IAssetRequest request = requests[i];
					if( request.refCount > 0 && retainedRequests != null )
					{
						retainedRequests.Add( request );
					}
					else
					{
						request.Cleanup();
					}

				}
				requests.Clear();
			}
		}

		/// <summary>
		/// Each request is notified in its own try/catch so one throwing callback does not skip the
		/// rest; failures carrying an error text are logged first.
		/// </summary>
		private static void NotifyRequestListeners( List<IAssetRequest> requests )
		{
			for( int i = 0, notifierCount = requests.Count; i < notifierCount; ++i )
			{
				try
				{
					IAssetRequest req = requests[i];
					if( req.status == AssetRequestStatus.Failed && !string.IsNullOrEmpty( req.error ) )
					{
						UnityEngine.Debug.LogException( new Exception( "Failed to load asset: " + req.assetName + "\n" + req.error ) );
					}

					requests[i].Notify();
				}
				catch( Exception ex )
				{
					UnityEngine.Debug.LogException( ex );
				}
			}
			requests.Clear();
		}

		/// <summary>
		/// Cancels and cleans every base request, empties the request lists, and schedules a
		/// resource unload and GC for the next LateUpdate.
		/// </summary>
		public static void Cleanup()
		{
			foreach( var notRequestKVP in _baseRequests )
			{
				IAssetRequest notRequest = notRequestKVP.Value;
				notRequest.Cancel();
				notRequest.Cleanup();
			}

			_multiAssetRequests.Clear();
			_activeRequests.Clear();
			_numWWWRequests = 0;
			_pendingRequests.Clear();
			_baseRequests.Clear();
			_requestInstances.Clear();
			_retainedRequests.Clear();

			RunUnloadUnusedResources();
			RunGarbageCollection();
		}

		/// <summary>
		/// The first removal drops retained requests whose refCount reached zero, the second drops
		/// finished, unreferenced base requests.
		/// </summary>
		private static void CleanupAndGarbageCollect()
		{
			if( _runCleanupPass )
			{
				_runCleanupPass = false;
				UpdateRemovalList(_retainedRequests, _removalsToCleanup, req => ( req.refCount <= 0 ));
				CleanupRequests( _removalsToCleanup, null );

				UpdateRemovalList(_baseRequests, _removalsToCleanup, req => ( req.status > AssetRequestStatus.Processing && !(req.refCount > 0) ));
				CleanupRequests( _removalsToCleanup, null );
			}

			// A finished unload operation is cleared so a new one can start.
			if( _unloadUnusedResourcesOp != null && _unloadUnusedResourcesOp.isDone )
			{
				_unloadUnusedResourcesOp = null;
			}

			if( _unloadUnusedResources && _unloadUnusedResourcesOp == null )
			{
				_unloadUnusedResourcesOp = Resources.UnloadUnusedAssets();
				_unloadUnusedResources = false;
			}

			// GC waits while an unload operation is in flight, so a GC flagged together with an
			// unload runs on a later frame; the second Collect reclaims objects whose finalizers
			// just ran.
			if( _runGarbageCollection && _unloadUnusedResourcesOp == null )
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				System.GC.Collect();
				_runGarbageCollection = false;
			}
		}
		
		public static void Update()
		{
			// Nothing to do when every list is empty, which skips the flag-free work on idle
			// frames.
			if( _activeRequests.Count == 0 && _requestInstances.Count == 0 && _multiAssetRequests.Count == 0 && _pendingRequests.Count == 0 )
			{
				return;
			}

			UpdateRequests(_activeRequests);
			UpdateRequests(_requestInstances);
			UpdateRequests(_multiAssetRequests);

			UpdateNotifyList(_activeRequests, _notifiers);
			UpdateNotifyList(_requestInstances, _notifiers);
			// Pending requests are included so ones cancelled before starting are still notified.
			UpdateNotifyList(_pendingRequests, _notifiers);
			UpdateNotifyList(_multiAssetRequests, _notifiers);

			// Finished but still referenced instances and multi-requests stay in their lists.
			UpdateRemovalList(_multiAssetRequests, _removalsToCleanup, req => ( req.status > AssetRequestStatus.Processing && !(req.refCount > 0) ));
			UpdateRemovalList(_requestInstances, _removalsToCleanup, req => ( req.status > AssetRequestStatus.Processing && !(req.refCount > 0) ));
			// Pending requests whose status moved past Pending leave the queue without being
			// started.
			_pendingRequests.RemoveAll(req => ( req.status > AssetRequestStatus.Pending ));
			// Finished requests leave the active list, and remote ones free a slot under the cap.
			_activeRequests.RemoveAll(req =>
			{
				if( req.status > AssetRequestStatus.Processing )
				{
					if( req.isRemoteRequest )
					{
						--_numWWWRequests;
					}

					return true;
				}

				return false;
			});

			NotifyRequestListeners(_notifiers);

			// Removed instances and multi-requests are cleaned up, or moved to _retainedRequests
			// if still referenced.
			CleanupRequests(_removalsToCleanup, _retainedRequests);

			// Example: cap 4, three remote active, pending [local A, remote B, remote C, local D]:
			// A starts, B starts (count 4), C hits the cap and the loop stops, D waits behind it,
			// and RemoveRange(0,2) drops A and B.
			int pendingRequestsToRemove = 0;
			for( int i = 0; i < _pendingRequests.Count; ++i )
			{
				var pendingRequest = _pendingRequests[i];
				if( pendingRequest.isRemoteRequest )
				{
					if( _numWWWRequests == MaxActiveWWWRequests )
					{
						break;
					}
					++_numWWWRequests;
				}

				_activeRequests.Add( pendingRequest );
				pendingRequest.Start();
				++pendingRequestsToRemove;
			}
			if( pendingRequestsToRemove > 0 )
			{
				_pendingRequests.RemoveRange(0, pendingRequestsToRemove);
			}
		}
		
		public static void LateUpdate()
		{
			CleanupAndGarbageCollect();
		}

		/// <summary>
		/// The key prefix keeps a bundle and an asset with the same name apart; byte[] gets
		/// "_asset:" but is looked up in the manifest like a bundle.
		/// </summary>
		public static IAssetRequest<T> FindOrCreateBaseAssetRequest<T>(string assetName, Action<IAssetRequest<T>> callback = null) where T : class
		{
			string requestKey = typeof(AssetBundle).IsAssignableFrom(typeof(T)) ?
				"_package:" + assetName :
				"_asset:" + assetName;
			IAssetRequest<T> req = FindBaseAssetRequest<T>(requestKey);
			if( req == null )
			{
				AssetManifest.BundleEntry entry = null;
				if( Manifest != null )
				{
					if( typeof(AssetBundle) == typeof(T) ||
						typeof(byte[]) == typeof(T) )
						entry = Manifest.GetBundleByName( assetName );
					else
						entry = Manifest.GetBundleContainingAsset( assetName );
				}
				
				// Manifest hits: packed bundles load from file, other bundles and byte[] download
				// by hash with cache key assets/hash, and other assets wrap the base request of
				// their containing bundle, named by file name without extension.
				if( entry != null )
				{
					if( typeof(AssetBundle) == typeof(T) ||
						typeof(byte[]) == typeof(T) )
					{
						if( typeof(AssetBundle) == typeof(T) &&
							entry.packed )
						{
							req = new AssetBundleFileRequest( entry, bundleReq =>
							{
								if( callback != null )
									callback( (IAssetRequest<T>)(object)bundleReq );
							} ) as IAssetRequest<T>;
						}
						else
						{
							req = RequestFromCacheOrDownload<T>( assetName, AssetUrlForHash( entry.hash ), GetCacheKey( entry, true ), callback );
						}
					}
					else
					{
						IAssetRequest<AssetBundle> bundleRequest = FindOrCreateBaseAssetRequest<AssetBundle>(entry.name);
						if( bundleRequest != null )
							req = new AssetBundleItemRequest<T>(assetName, bundleRequest, Path.GetFileNameWithoutExtension( assetName ), callback);
					}
				}
				else if( assetName.StartsWith("file://") )
				{
					string fullPath = string.Format("file://{0}", Path.GetFullPath( assetName.Remove(0,7) ) );
					req = RequestFromCacheOrDownload<T>(assetName, fullPath, null, callback);
				}
				else if( assetName.Contains("://") )
				{
					// Probably a web url, so go ahead and just try to download it.
					// ex: http://server.example/files/splashscreen.png
					req = RequestFromCacheOrDownload<T>( assetName, null, null, callback );
				}
				else
				{
					// Names with no manifest entry and no scheme load through
					// LocalResourceRequest.
					req = new LocalResourceRequest<T>(assetName, callback);
				}

				if( req != null )
				{
					if( EnableLog )
						UnityEngine.Debug.Log( string.Format( "Created base asset request {0}<{1}> - {2}", assetName, typeof(T).Name, Timestamp ) );
					// Indexer assignment replaces any entry under this key, including one of
					// another type that FindBaseAssetRequest returned as null.
					_baseRequests[requestKey] = req;
					_pendingRequests.Add( req );
				}
			}
			else if( EnableLog )
			{
				UnityEngine.Debug.Log( string.Format( "Found base asset request {0}<{1}> - {2}", assetName, typeof(T).Name, Timestamp ) );
			}
			
			return req;
		}

		/// <summary>
		/// The as-cast returns null when the stored request has a different type parameter.
		/// </summary>
		private static IAssetRequest<T> FindBaseAssetRequest<T>(string assetName) where T : class
		{
			IAssetRequest request;
			if( _baseRequests.TryGetValue(assetName, out request ) )
				return request as IAssetRequest<T>;
			return null;
		}

		private static WWWAssetRequest<T> RequestFromCacheOrDownload<T>(string assetName, string url, string cacheKey, Action<IAssetRequest<T>> callback) where T : class
		{
			string actualUrl =
				IsCached( cacheKey ?? assetName, true ) ? "file://" + GetCachePath( cacheKey ?? assetName ) :
				(url ?? assetName);
			return new WWWAssetRequest<T>(assetName, actualUrl.Replace(" ", "%20"), callback);
		}

		public static string AssetUrlForHash( string hash )
		{
			if( _builtInAssets.Contains( hash ) )
			{
				return BuiltInAssetUrl + "/" + hash;
			}
			return AssetUrlBase + "/" + hash;
		}

		/// <summary>
		/// Deletes the whole persistent data directory recursively, then recreates the cache
		/// subdirectories.
		/// </summary>
		public static void ClearCache()
		{
			Directory.Delete( GetCacheDir(), true );
			InitializeDownloadDirectory();
		}
		
		/// <summary>
		/// The unpacked file must be non-empty, while the meta/unpacked marker only has to exist,
		/// since markers are zero-length.
		/// </summary>
		public static bool IsUnpacked( AssetManifest.DownloadEntry entry )
		{
			return IsCached( GetCacheKey( entry, true ), true ) &&
				(!entry.packed || IsCached( "meta/unpacked/" + entry.hash, false ));
		}
		
		public static bool IsReadyToUnpack( AssetManifest.DownloadEntry entry )
		{
			return entry.packed && IsCached( GetCacheKey( entry, false ), true );
		}

		public static bool IsCached( string key, bool rejectZeroLength )
		{
			string path = GetCachePath( key );
			if(File.Exists( path ) )
			{
				FileInfo info = new FileInfo( path );
				if( !rejectZeroLength || info.Length > 0 )
				{
					return true;
				}
			}
			return false;
		}
		
		public static string GetCacheDir()
		{
			return _persistentDataPath;
		}
		
		public static string UnpackedContentCachePath
		{
			get { return GetCachePath( "assets" ); }
		}
		
		public static string PackedContentCachePath
		{
			get { return GetCachePath( "packed" ); }
		}

		public static string BuiltInAssetPath
		{
			get;
			private set;
		}

		public static string BuiltInAssetUrl
		{
			get;
			private set;
		}

		public static string GetCacheKey( AssetManifest.DownloadEntry entry, bool unpacked )
		{
			return ( unpacked ? "assets/" : "packed/" ) + entry.hash;
		}
		
		public static string GetCachePath( AssetManifest.DownloadEntry entry, bool unpacked )
		{
			return GetCachePath( GetCacheKey( entry, unpacked ) );
		}
		
		public static string GetCachePath( string url )
		{
			if( url.Contains( "://" ) )
			{
				url = url.Split( new string[] { "://" }, StringSplitOptions.None )[1];
			}
			return GetCacheDir() + "/" + url;
		}
		
		public static void CacheDownloadedAsset( IAssetRequest request, byte[] bytes, string key = null )
		{
			key = key ?? request.assetName;
			if( bytes != null &&
				!string.IsNullOrEmpty( key ) &&
				!key.StartsWith( "file://" ) )
			{
				string path = GetCachePath( key );
				string dir = Path.GetDirectoryName( path );
				Directory.CreateDirectory( dir );
				try
				{
					File.WriteAllBytes( path, bytes );
				}
				catch( System.Exception ex )
				{
					if( File.Exists( path ) )
					{
						File.Delete( path );
					}
					throw ex;
				}
			}
		}
		
		/// <summary>
		/// Writes one zero-length marker per output file, named without extension, which IsUnpacked
		/// checks by hash; the packed input is deleted whether or not unpacking succeeded.
		/// </summary>
		public static void OnUnpackRequestComplete( BundleComp.UnpackRequest unpackRequest )
		{
			if( unpackRequest.status == BundleComp.UnpackResult.Succeeded )
			{
				string dir = GetCachePath( "meta/unpacked/" );
				foreach( var filename in unpackRequest.outputFilenames )
				{
					string dstPath = dir + Path.GetFileNameWithoutExtension( filename );
					File.Create( dstPath ).Dispose();
				}
			}

			File.Delete( unpackRequest.inputPath );
		}

		/// <summary>
		/// The predicate receives each file's path relative to the cache directory in URI form,
		/// e.g. "assets/abc"; files it rejects are deleted.
		/// </summary>
		public static void CleanupCache( Func<string, bool> predicate )
		{
			string dir = GetCacheDir();
			Uri uri = new Uri( dir + '/' );
                        foreach(var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
			{
				string url = uri.MakeRelativeUri( new Uri( file ) ).ToString();
				if( !predicate( url ) )
				{
					if( EnableLog )
                        UnityEngine.Debug.Log( "Deleting " + url + " from the cache." );
					File.Delete( file );
				}
			}
		}
	}
}
