using UnityEngine;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// iOS や Android の各種プラグインのメソッド呼び出しをまとめたラッパー
/// </summary>
public class BFNativeAppUtility
{
	
	//現在のデバイスの稼働時間を取得する
	public static long GetSystemUptimeMilliseconds()
	{
		return GetSystemUptime() / 1000;
	}

    /// <summary>
    /// ダイアログを表示する
    /// </summary>
    /// <param name="title">タイトル.</param>
    /// <param name="message">メッセージ.</param>
    /// <param name="buttonText">ボタン表示名.</param>
    /// <param name="callback">Callback.</param>
    public static void ShowNativeAlert(string title, string message, string buttonText, System.Action callback)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        string callbackID = BFPluginListener.Instance.RegisterCallback((data) => { callback(); });
        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            currentActivity.Call("showAlert",
                title,
                message,
                buttonText,
                BFPluginListener.ListenerName,
                BFPluginListener.ListenerCallbackMethod,
                callbackID);
        }));
#endif
    }

    /// <summary>
    /// ダイアログを表示する
    /// </summary>
    /// <param name="title">タイトル.</param>
    /// <param name="message">メッセージ.</param>
    /// <param name="button1Text">ボタン1表示名.</param>
    /// <param name="button1Callback">ボタン1のCallback.</param>
    /// <param name="button2Text">ボタン2表示名.</param>
    /// <param name="button2Callback">ボタン2のCallback.</param>
    public static void Show2ButtonNativeAlert(
        string title,
        string message,
        string button1Text,
        System.Action button1Callback,
        string button2Text,
        System.Action button2Callback)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        string localButton1ID = null;
        string localButton2ID = null;

        localButton1ID = BFPluginListener.Instance.RegisterCallback((data) =>
        {
            if (localButton2ID != null)
            {
                BFPluginListener.Instance.UnregisterCallback(localButton2ID);
            }
            button1Callback();
        });

        localButton2ID = BFPluginListener.Instance.RegisterCallback((data) =>
        {
            if (localButton1ID != null)
            {
                BFPluginListener.Instance.UnregisterCallback(localButton1ID);
            }
            button2Callback();
        });

        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            currentActivity.Call("show2ButtonAlert",
                title,
                message,
                button1Text,
                button2Text,
                BFPluginListener.ListenerName,
                BFPluginListener.ListenerCallbackMethod,
                localButton1ID,
                localButton2ID
                );
        }));
#endif
    }

	// Mono ヒープの使用量（バイト単位）を取得
    [DllImport("mono")]
    private static extern long mono_gc_get_used_size();

    // Mono ヒープのサイズ（バイト単位）を取得
    [DllImport("mono")]
    private static extern long mono_gc_get_heap_size();

    /// <summary>
    /// Get used heap size
    /// </summary>
    /// <returns><c>int</c>, Used heap size</returns>
    public static int GetMonoHeapUsedSize()
    {
        return (int)mono_gc_get_used_size();
    }

    /// <summary>
    /// Get available heap size
    /// </summary>
    /// <returns><c>int</c>, The heap size</returns>
    public static int GetMonoHeapReservedSize()
    {
        return (int)mono_gc_get_heap_size();
    }

	public static long GetUsedOSMemory()
	{
		return 0L;
	}

	public static long GetFreeOSMemory()
	{
		return 0L;
	}
	
	/// <summary>
	/// Get time since device boot
	/// </summary>
	/// <returns><c>Long</c>, Time in Microseconds</returns>
    public static long GetSystemUptime()
    {
		_SystemClock = _SystemClock ?? new AndroidJavaClass("android.os.SystemClock");
		return _SystemClock.CallStatic<long>("elapsedRealtime") * 1000;
    }

    public static void RegisterForMemoryWarnings(System.Action callback)
    {
    }

    public static void UnregisterForMemoryWarnings()
    {
    }

	public static void ConfigureLibGC()
	{

	}
#if UNITY_IOS

	[DllImport ("__Internal")]
	private static extern bool _BF_ShouldMuteSecondaryAudio();
#endif
	public static bool ShouldMuteSecondaryAudio()
	{
		#if UNITY_IOS && !UNITY_EDITOR
		return _BF_ShouldMuteSecondaryAudio();
		#else
	    return false;
		#endif
	}

    /// <summary>
    /// Android Only
    /// Returns number of available bytes on ROM. As basically the API call is different between API level on Android
    /// This method unifies the result.
    /// </summary>
    /// <returns><c>long</c>, bytes available for allocation</returns>
    public static long GetFreeDiskSpace()
    {
        AndroidJavaClass unityEnvironment = new AndroidJavaClass("android.os.Environment");
        AndroidJavaObject dataDirectory = unityEnvironment.CallStatic<AndroidJavaObject>("getDataDirectory");
        string path = dataDirectory.Call<string>("getAbsolutePath");

        long availableStorage;
        long blockSize;

        AndroidJavaClass  buildVersion = new AndroidJavaClass("android.os.Build$VERSION");
        int apiLevel = buildVersion.GetStatic<int>("SDK_INT");

        AndroidJavaObject stat = new AndroidJavaObject("android.os.StatFs", path);

        if (apiLevel < 18)
        {
            availableStorage = stat.Call<int>("getAvailableBlocks");
            blockSize        = stat.Call<int>("getBlockSize");
        }
        else
        {
            availableStorage = stat.Call<long>("getAvailableBlocksLong");
            blockSize        = stat.Call<long>("getBlockSizeLong");
        }

        long totalFreeSpace = availableStorage * blockSize;

        return totalFreeSpace;
    }
	
	private static AndroidJavaClass _SystemClock;
}
