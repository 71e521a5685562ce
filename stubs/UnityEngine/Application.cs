// Stand-in for UnityEngine's Application, RuntimePlatform, SystemInfo and Resources (the engine is not rebuilt): folders under one run folder.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static partial class Application
    {
        // The run folder: $UNITY_STANDIN_DATA, or ./unity-data under the current directory.
        static string Folder(string sub)
        {
            var root = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Directory.GetCurrentDirectory(), "unity-data");
            return Directory.CreateDirectory(Path.Combine(Path.GetFullPath(root), sub)).FullName;
        }

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string streamingAssetsPath { get { return Folder("streaming-assets"); } }
        public static string dataPath { get { return Folder("data"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isPlaying { get { return PlayerLoop.Running; } }

        /// <summary>Ends the frame loop after the current frame; the prefs are saved as the engine does on quit.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            PlayerLoop.Running = false;
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }

    public static partial class Resources
    {
        /// <summary>Nothing is cached by the stand-in, so the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            GC.Collect();
            return new AsyncOperation { isDone = true };
        }
    }
}
