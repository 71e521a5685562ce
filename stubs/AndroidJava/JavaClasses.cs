// Stand-in for the Android classes the game reaches through JNI (no device is rebuilt): small C# classes with the Java names' methods, values taken from the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace AndroidJava
{
    /// <summary>Java class name -> the C# class standing in for it.</summary>
    public static class JavaClasses
    {
        static readonly Dictionary<string, Type> ByName = new Dictionary<string, Type>
        {
            { "com.unity3d.player.UnityPlayer", typeof(UnityPlayer) },
            { "com.unity3d.player.UnityPlayerActivity", typeof(UnityPlayerActivity) },
            { "android.os.SystemClock", typeof(SystemClock) },
            { "android.os.Environment", typeof(AndroidEnvironment) },
            { "android.os.StatFs", typeof(StatFs) },
            { "android.os.Build$VERSION", typeof(BuildVersion) },
            { "android.net.Uri", typeof(Uri) },
            { "android.content.Intent", typeof(Intent) },
            { "java.io.File", typeof(JavaFile) },
            { "java.util.ArrayList", typeof(ArrayList) },
            { "com.zalvilia.purchase.PurchaseManager", typeof(PurchaseManager) },
            { "com.zalvilia.notification.LocalNotificationManager", typeof(LocalNotificationManager) },
        };

        public static Type Find(string className)
        {
            return ByName.TryGetValue(className, out var t) ? t : throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }
    }

    public class UnityPlayer
    {
        public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();

        /// <summary>Delivers a message to the named active GameObject's behaviours on the engine's next frame, as the native bridge does.</summary>
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            PlayerLoop.Post(() =>
            {
                var go = GameObject.Find(gameObjectName);
                if (go == null) { Debug.LogWarning("SendMessage: object " + gameObjectName + " not found!"); return; }
                foreach (var b in go.GetComponents<MonoBehaviour>())
                    b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null)?.Invoke(b, new object[] { message });
            });
        }
    }

    /// <summary>The game's activity. Alerts are written to the log and answered with the button the host picks through ChooseButton (the first by default).</summary>
    public class UnityPlayerActivity
    {
        /// <summary>Picks a button index from (title, message, button texts), standing in for the user's tap.</summary>
        public static Func<string, string, string[], int> ChooseButton = (title, message, buttons) => 0;
        /// <summary>The application id reported to the game.</summary>
        public static string PackageName = "app.standin";

        public void runOnUiThread(AndroidJavaRunnable runnable) { runnable(); }
        public string getPackageName() { return PackageName; }
        public void startActivity(Intent intent) { Debug.Log("[Android] startActivity " + intent + ": no such screen on this host"); }

        /// <summary>The app goes to the background: prefs are saved and the engine stops running frames.</summary>
        public bool moveTaskToBack(bool nonRoot)
        {
            Debug.Log("[Android] moveTaskToBack: the app left the foreground");
            PlayerPrefs.Save();
            PlayerLoop.Running = false;
            return true;
        }

        public void showAlert(string title, string message, string button, string listener, string method, string callbackId)
        {
            Alert(title, message, new[] { button }, listener, method, new[] { callbackId });
        }
        public void show2ButtonAlert(string title, string message, string button1, string button2, string listener, string method, string callbackId1, string callbackId2)
        {
            Alert(title, message, new[] { button1, button2 }, listener, method, new[] { callbackId1, callbackId2 });
        }
        static void Alert(string title, string message, string[] buttons, string listener, string method, string[] ids)
        {
            Debug.Log("[Android] alert \"" + title + "\": " + message + " [" + string.Join(" | ", buttons) + "]");
            int pick = Math.Max(0, Math.Min(buttons.Length - 1, ChooseButton(title, message, buttons)));
            Debug.Log("[Android] alert answered: " + buttons[pick]);
            UnityPlayer.UnitySendMessage(listener, method, ids[pick] + ":");
        }
    }

    public static class SystemClock
    {
        /// <summary>Milliseconds since the host booted.</summary>
        public static long elapsedRealtime() { return Environment.TickCount64; }
        public static long uptimeMillis() { return Environment.TickCount64; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>The app's data lives under the engine's persistent data folder on this host.</summary>
        public static JavaFile getDataDirectory() { return new JavaFile(Application.persistentDataPath); }
    }

    public class JavaFile
    {
        readonly string _path;
        public JavaFile(string path) { _path = path; }
        public string getPath() { return _path; }
        public string getAbsolutePath() { return Path.GetFullPath(_path); }
        public override string ToString() { return _path; }
    }

    /// <summary>Free space of the host drive holding the path, in 4 KiB blocks.</summary>
    public class StatFs
    {
        const long Block = 4096;
        readonly DriveInfo _drive;
        public StatFs(string path)
        {
            var full = Path.GetFullPath(path);
            _drive = DriveInfo.GetDrives().Where(d => full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal)).OrderByDescending(d => d.RootDirectory.FullName.Length).First();
        }
        public long getBlockSizeLong() { return Block; }
        public long getAvailableBlocksLong() { return _drive.AvailableFreeSpace / Block; }
        public long getBlockCountLong() { return _drive.TotalSize / Block; }
        public int getBlockSize() { return (int)Block; }
        public int getAvailableBlocks() { return (int)Math.Min(int.MaxValue, getAvailableBlocksLong()); }
    }

    /// <summary>The stand-in device's Android API level.</summary>
    public static class BuildVersion
    {
        public static int SDK_INT = 34;
    }

    public class Uri
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri fromParts(string scheme, string ssp, string fragment) { return new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment)); }
        public override string ToString() { return _text; }
    }

    public class Intent
    {
        readonly string _action;
        readonly Uri _data;
        readonly List<string> _categories = new List<string>();
        int _flags;
        public Intent(string action, Uri uri) { _action = action; _data = uri; }
        public Intent addCategory(string category) { _categories.Add(category); return this; }
        public Intent setFlags(int flags) { _flags = flags; return this; }
        public override string ToString() { return "Intent { act=" + _action + " cat=[" + string.Join(",", _categories) + "] dat=" + _data + " flg=0x" + _flags.ToString("x") + " }"; }
    }

    public class ArrayList : List<object>
    {
        public ArrayList() { }
        public ArrayList(int capacity) : base(capacity) { }
        public bool add(object o) { Add(o); return true; }
        public int size() { return Count; }
        public object get(int index) { return this[index]; }
    }
}
