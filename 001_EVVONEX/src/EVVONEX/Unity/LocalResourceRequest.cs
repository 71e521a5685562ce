/*
 * Loads from Unity Resources synchronously inside Start. The request is already Succeeded or
 * Failed when Start returns, because it never enters Processing.
 */
using System;
using UnityEngine;

namespace EVVONEX.Unity
{
	/// <summary>
	/// Loads from the game's built-in Resources.
	/// </summary>
	public class LocalResourceRequest<T> : AssetRequest<T> where T : class
	{
		public LocalResourceRequest( string assetName, Action<IAssetRequest<T>> callback ) : base( assetName, callback )
		{
		}

		public override void Start()
		{
			// The as-cast gives null both for a missing resource and for one of another type, and
			// both end in Failed.
			asset = Resources.Load( assetName, typeof(T) ) as T;
			Finish( asset == null ? "No resource " + assetName + " of type " + typeof(T).Name : null );
		}
	}
}
