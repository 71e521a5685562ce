/*
 * Polls registered WWW objects once per frame from a lazily created host object. Each one is
 * completed by calling its callback exactly once, after which it is forgotten.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EVVONEX.Core;

namespace EVVONEX.Networking
{
	/// <summary>
	/// WWW request "suspense" utility.
	/// 
	/// var www = new WWW(url);
	/// BFWWWManager.Register(www, (w) => {
	///     resultText = w.text;
	/// });
	/// </summary>
	public class BFWWWManager : MonoBehaviour
	{
		private static BFWWWManager _instance;
		
		/// <summary>
		/// Keyed by WWW instance. Each instance may be registered only once at a time.
		/// </summary>
		private Dictionary<WWW, Action<WWW>> _callbacks = new Dictionary<WWW, Action<WWW>>();
		/// <summary>
		/// Collects finished requests first, so the callbacks run after the dictionary enumeration
		/// has ended.
		/// </summary>
		private List<WWW> _completed = new List<WWW>();
		
		public static BFWWWManager Instance
		{
			get
			{
				// The first access from anywhere creates the host GameObject, so Register needs no
				// setup call.
				if (_instance == null)
				{
					var go = new GameObject("BFWWWManager");
					_instance = go.AddComponent<BFWWWManager>();
				}
				
				return _instance;
			}
		}
		
		public static void Register(WWW www, Action<WWW> callback)
		{
			if (Instance._callbacks.ContainsKey(www))
			{
				throw new Exception("Attemping to register the same WWW twice");
			}

			Instance._callbacks.Add(www, callback);
		}
		
		public static void Unregister(WWW www)
		{
			Instance._callbacks.Remove(www);
		}

		void Update()
		{
			foreach (var pair in _callbacks)
			{
				// The Contains check keeps a request from being queued twice.
				if (pair.Key.isDone && !_completed.Contains(pair.Key))
				{
					_completed.Add(pair.Key);
				}
			}
			
			while (_completed.Count > 0)
			{
				var finished = _completed[0];
				// An earlier callback this frame may have unregistered it: then nothing is called.
				var callback = _callbacks.GetOrDefault(finished);
				
				// The entry is removed before the callback runs, so the callback can register new
				// requests without a duplicate error.
				_callbacks.Remove(finished);
				_completed.RemoveAt(0);
				
				if (callback != null) callback(finished);
			}
		}
	}
}
