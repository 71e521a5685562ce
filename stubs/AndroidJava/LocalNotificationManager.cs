// Stand-in for the game's Android notification plugin class com.zalvilia.notification.LocalNotificationManager (the device's notification centre is not rebuilt): each notice scheduled or cancelled is logged, nothing is shown.
using System;
using UnityEngine;

namespace AndroidJava
{
    public class LocalNotificationManager
    {
        /// <summary>A notice under key, due at when (ms since the Unix epoch, UTC), saying text; a later one under the same key replaces it.</summary>
        public static void schedule(string key, long when, string text)
        {
            Debug.Log("[Notifications] scheduled " + key + " at " + DateTimeOffset.FromUnixTimeMilliseconds(when).UtcDateTime.ToString("u") + ": " + text);
        }

        public static void cancel(string key)
        {
            Debug.Log("[Notifications] cancelled " + key);
        }
    }
}
