/*
 * Same per-frame polling as BFWWWManager, but for UnityWebRequest. Callers must call
 * SendWebRequest before registering. A request counts as finished once it is done or reports a
 * network or HTTP error. Its callback then runs once and the request is forgotten.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;

namespace EVVONEX.Networking
{
	/// <summary>
	/// UnityWebRequest "suspense" utility.
	/// 
	/// var request = UnityWebRequest.Get(url);
	/// request.SendWebRequest();
	/// BFWebRequestManager.Register(request, (r) => {
	///     resultText = r.downloadHandler.text;
	/// });
	/// </summary>
	public class BFWebRequestManager : MonoBehaviour
	{
		private static BFWebRequestManager _instance;
		
		/// <summary>
		/// Only one entry per request is allowed; registering the same request again throws.
		/// </summary>
		private Dictionary<UnityWebRequest, Action<UnityWebRequest>> _callbacks = new Dictionary<UnityWebRequest, Action<UnityWebRequest>>();
		private List<UnityWebRequest> _completed = new List<UnityWebRequest>();
		
		public static BFWebRequestManager Instance
		{
			get
			{
				if (_instance == null)
				{
					var go = new GameObject("BFWebRequestManager");
					_instance = go.AddComponent<BFWebRequestManager>();
				}
				
				return _instance;
			}
		}
		
		public static void Register(UnityWebRequest  www, Action<UnityWebRequest> callback)
		{
			if (Instance._callbacks.ContainsKey(www))
			{
				throw new Exception("Attemping to register the same UnityWebRequest twice");
			}

			Instance._callbacks.Add(www, callback);
		}
		
		public static void Unregister(UnityWebRequest www)
		{
			Instance._callbacks.Remove(www);
		}

		void Update()
		{
			var enumerator = _callbacks.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var www = enumerator.Current.Key;
				// Error flags are checked as well as isDone, so failed requests are reported the
				// same frame.
				if (www.isDone || www.isNetworkError || www.isHttpError)
				{
					_completed.Add(www);
				}
			}
			
			while (_completed.Count > 0)
			{
				var www = _completed[0];
				Action<UnityWebRequest> callback;
				// A request unregistered by an earlier callback in this loop is skipped without a
				// call.
				if (!_callbacks.TryGetValue(www, out callback))
				{
					_completed.RemoveAt(0);
					continue;
				}
				
				// Removed before the callback runs, so the callback may register the same request
				// again without throwing.
				_callbacks.Remove(www);
				_completed.RemoveAt(0);
				
				callback(www);
			}
		}
	}
}
