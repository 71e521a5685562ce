/*
 * Relays messages from native plugins and from background threads to the Unity main thread. A
 * caller registers an Action<string> and gets back a numeric string id. Native code later sends
 * "id:data" to HandleUnityMessage, which only queues it; Update then looks up the id and runs the
 * callback. CallOnUnityThread works alongside this: when called off the main thread it queues an
 * action under a lock, and Update runs the whole batch. Initialize must run before Instance is
 * read.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

/// <summary>
/// プラグインとのデータ送受信を担う
/// </summary>
public class BFPluginListener : MonoBehaviour
{
    #region ユーティリティメソッド

	/// <summary>
	/// Creates the host object once. It is named ListenerName because that name, together with
	/// ListenerCallbackMethod, is handed to native code as the message target (see
	/// ShowNativeAlert).
	/// </summary>
	public static void Initialize()
	{
		if (_instance == null)
        {
            var go = new GameObject(ListenerName);
            _instance = go.AddComponent<BFPluginListener>();
        }
	}
    
    public static BFPluginListener Instance
    {
        get
        {
            if (_instance == null)
            {
                throw new Exception("BFPluginListener is not initialized");
            }
            
            return _instance;
        }
    }

    #endregion

    #region 定数定義

    /// <summary>
    /// Returned for a null callback. Registered ids start at 1, so "0" never matches an entry, and
    /// Update drops any message sent for it.
    /// </summary>
    public const string NullCallbackId = "0";

    #endregion



	// Unity スレッド内で実行するデリゲートのキュー
	readonly static Queue<Action> _pendingUnityThreadCalls = new Queue<Action>();



    # region Callback管理

    /// <summary>
    /// データ受信時に呼ばれるアウターメソッドの名前空間
    /// </summary>
    public const string ListenerName = "BFPluginListener";
    /// <summary>
    /// データ受信時に呼ばれるメソッド名
    /// </summary>
    public const string ListenerCallbackMethod = "HandleUnityMessage";

    public static BFPluginListener _instance;

	private static Thread _unityThread;

    private long _nextCallbackId = 1;
    private Queue<CallbackInvocation> _callbackInvocations =
        new Queue<CallbackInvocation>();

    private class CallbackInvocation
    {
        public string callbackId;
        public string data;
    }
    private Dictionary<string, Callback> _callbacks =
        new Dictionary<string, Callback>();

    private class Callback
    {
        public bool isOneShot;
        public Action<string> callback;
    }

	// Use this for initialization
	void Start()
	{
		// Until Start runs, _unityThread is null, so CallOnUnityThread queues the action even when
		// called on the main thread.
		_unityThread = Thread.CurrentThread;
	}

    /// <summary>
    /// コールバックを登録する
    /// </summary>
    /// <returns>登録したコールバックのID</returns>
    /// <param name="callback">Callback.</param>
    /// <param name="isOneShot">If set to <c>true</c> コールバック後に登録解除される</param>
    public string RegisterCallback(Action<string> callback, bool isOneShot = true)
    {
        if (callback == null)
        {
            return NullCallbackId;
        }
        
        // Ids come from a per-instance counter: the first call gets "1" and the next "2". With
        // isOneShot false the entry stays until UnregisterCallback removes it.
        string callbackId = (_nextCallbackId++).ToString();
        _callbacks[callbackId] = new Callback
        {
            isOneShot = isOneShot,
            callback = callback
        };   
        
        return callbackId;
    }

	public void UnregisterCallback(string callbackId)
	{
		_callbacks.Remove(callbackId);
	}

	void HandleUnityMessage(string data)
	{
        // Splits at the first colon only: "5:a:b" gives id "5" and data "a:b", while "5" alone
        // gives empty data.
        string[] parts = data.Split(new char[]{':'}, 2);

        _callbackInvocations.Enqueue(new CallbackInvocation {
            callbackId = parts[0],
            data = parts.Length > 1 ? parts[1] : string.Empty
        });
    }

	// Update is called once per frame
	void Update () 
	{
        // 登録したコールバックの実行
        while (_callbackInvocations.Count > 0)
        {
            CallbackInvocation callbackInvocation = _callbackInvocations.Dequeue();

            Callback callback;
            // Ids that are unknown or already unregistered are dropped silently.
            if (_callbacks.TryGetValue(callbackInvocation.callbackId, out callback))
            {
                if (callback.isOneShot)
                {
                    // The one-shot entry is removed before the call, so a callback that throws or
                    // re-enters leaves no stale id behind.
                    _callbacks.Remove(callbackInvocation.callbackId);
                }
                callback.callback(callbackInvocation.data);
            }
        }

		// Unity メインスレッドで登録したアクションの実行
		{
			// The batch is copied and cleared under the lock, then run outside it. Other threads
			// wait only for the copy, and anything they queue meanwhile runs next frame.
			Action[] unityThreadCalls = RetrievePendingUnityThreadCalls();
			
			if (unityThreadCalls != null)
			{
				foreach (var call in unityThreadCalls) 
				{
                    call();
				}
			}
		}
	}

	public static void CallOnUnityThread(Action act)
	{
		if (object.ReferenceEquals(Thread.CurrentThread, _unityThread))
		{
			act();
		}
		else
		{
			lock (_pendingUnityThreadCalls) 
			{
				_pendingUnityThreadCalls.Enqueue(act);
			}
		}
	}

	Action[] RetrievePendingUnityThreadCalls()
	{
		Action[] unityThreadCalls = null;
		lock (_pendingUnityThreadCalls)
		{
			if (_pendingUnityThreadCalls.Count > 0) 
			{
				unityThreadCalls = _pendingUnityThreadCalls.ToArray();
				_pendingUnityThreadCalls.Clear();
			}
		}
		return unityThreadCalls;
	}

    #endregion
}
