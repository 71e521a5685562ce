using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

public class BundleComp
{
	private const string DLLImportName = "bundlecomp_android";

	[DllImport( DLLImportName, EntryPoint = "HelloFromBundleComp" )]
	public static extern int HelloFromBundleComp( int a_ );

	// begin UnpackArchive related

	// C++ equivalent is function pointer typedef void (*UnpackArchiveCallback)( void* userdata, const char* filename );
	private delegate void UnpackArchiveCallbackDelegate( IntPtr context, IntPtr filename );

	[DllImport( DLLImportName, EntryPoint = "bcunity_create_unpack_bundle_archive_context" )]
	private static extern IntPtr bcunity_create_unpack_bundle_archive_context( UnpackArchiveCallbackDelegate callback );

	[DllImport( DLLImportName, EntryPoint = "bcunity_free" )]
	private static extern void bcunity_free( IntPtr ptr );

	[DllImport( DLLImportName, EntryPoint = "bcunity_unpack_archive" )]
	private static extern bool bcunity_unpack_archive( [MarshalAs(UnmanagedType.LPStr)] string inputPath, [MarshalAs(UnmanagedType.LPStr)] string outputPath, IntPtr context );

	// --

	public class UnpackRequest
	{
		public readonly string inputPath;
		public readonly string outputPath;

		public List<string> outputFilenames;
		public UnpackResult status;
		public UnpackRequest( string inputPath, string outputPath )
		{
			this.inputPath = inputPath;
			this.outputPath = outputPath;
			outputFilenames = new List<string>();
			status = UnpackResult.Created;
		}

		/// <summary>
		/// Runs synchronously on the calling thread and does nothing unless the status is Created.
		/// The native library calls back once per extracted file while bcunity_unpack_archive is
		/// running.
		/// </summary>
		public void Execute()
		{
			if( status == UnpackResult.Created )
			{
				status = UnpackResult.Unpacking;
				var context = bcunity_create_unpack_bundle_archive_context( _handleUnpackArchiveCallback );
				// The request must be registered before unpacking starts, so the static callback
				// can find it by its context. The entry is removed before the context is freed, so
				// a freed pointer is never left as a key.
				_unpackRequestsByContext[context] = this;
				bool result = bcunity_unpack_archive( inputPath, outputPath, context );
				_unpackRequestsByContext.Remove( context );
				bcunity_free( context );
				status = result ? UnpackResult.Succeeded : UnpackResult.Failed;
			}
		}

		static Dictionary<IntPtr, UnpackRequest> _unpackRequestsByContext = new Dictionary<IntPtr, UnpackRequest>();

		// The native context keeps the callback's pointer past the call that hands it over, so its delegate is kept alive here.
		static readonly UnpackArchiveCallbackDelegate _handleUnpackArchiveCallback = HandleUnpackArchiveCallback;

		// AOT compilation only supports static functions, due to the way it prepares the delegates ahead of time, so that's why this is static.
		// If you need to be able to make this function work for non-static functions too, you can write your own proxy function that dereferences the user_data pointer handed back to the function to call your non-static function.
		[AOT.MonoPInvokeCallback( typeof(UnpackArchiveCallbackDelegate) )]
		static void HandleUnpackArchiveCallback( IntPtr context, IntPtr filename )
		{
			// Runs on the unpack thread while bcunity_unpack_archive is still running.
			_unpackRequestsByContext[context].outputFilenames.Add( Marshal.PtrToStringAuto(filename) );
		}
	}

	public enum UnpackResult
	{
		Created,
		Unpacking,
		Succeeded,
		Failed
	}
	static Queue<UnpackRequest> _unpackRequests = new Queue<UnpackRequest>();

	/// <summary>
	/// Returns at once. The caller polls status, and reads outputFilenames once it is Succeeded or
	/// Failed: until then the unpack thread adds to it. When AutoStartUnpackThread is false, the
	/// caller must call StartUnpackThread.
	/// </summary>
	public static UnpackRequest UnpackArchiveAsync( string inputPath, string outputPath )
	{
		var req = new UnpackRequest( inputPath, outputPath );
		lock( _unpackRequests )
		{
			_unpackRequests.Enqueue( req );
		}

		if( AutoStartUnpackThread ) StartUnpackThread();

		return req;
	}

	public static bool AutoStartUnpackThread = true;


	public static int NumUnpackRequests
	{
		get
		{
			lock( _unpackRequests )
			{
				return _unpackRequests.Count;
			}
		}
	}

	static Thread _unpackThread;
	static bool _stopUnpackThread;

	public static bool IsUnpacking
	{
		// Returns false as soon as a stop is requested, even though the thread may still be
		// finishing its current request.
		get { return (_unpackThread != null && !_stopUnpackThread); }
	}

	public static void StartUnpackThread()
	{
		// Joining a thread that was told to stop means two workers never drain the queue at the
		// same time. The join blocks until the request in progress has finished.
		if( _stopUnpackThread )
		{
			if( _unpackThread != null )
			{
				_unpackThread.Join(); // wait for it to finish
				_unpackThread = null;
			}
			_stopUnpackThread = false;
		}

		if( _unpackThread == null )
		{
			_unpackThread = new Thread( () =>
			{
				UnpackRequest req = null;
				while( !_stopUnpackThread )
				{
					lock( _unpackRequests )
					{
						req = _unpackRequests.Count > 0 ? _unpackRequests.Dequeue() : null;
					}

					if( req == null )
					{
						// Polls every 200 ms while the queue is empty.
						Thread.Sleep( 200 );
					}
					else
					{
						req.Execute();
					}
				}
			} );
			_unpackThread.Name = "bundlecomp";
			_unpackThread.Start();
		}
	}

	public static void StopUnpackThread()
	{
		// Only raises the flag. The worker exits after its current request, and any remaining
		// queued requests stay queued.
		_stopUnpackThread = true;
	}

	public static void CancelAllUnpackRequests()
	{
		StopUnpackThread();
		lock( _unpackRequests )
		{
			// A request that is already executing is not affected. Cleared requests keep the
			// status Created.
			_unpackRequests.Clear();
		}
	}
}
