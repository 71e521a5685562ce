// Stand-in for UniAndroidPermission, the device's runtime-permission dialog: the user allows every request.
using System;

namespace UnityAndroidPermission
{
    public enum AndroidPermission
    {
        ACCESS_FINE_LOCATION,
        ACCESS_NETWORK_STATE,
    }

    public static class UniAndroidPermission
    {
        public static void RequestPermission(AndroidPermission[] permissions, Action<AndroidPermission[]> onAllow, Action<AndroidPermission[]> onDeny)
        {
            if (onAllow != null) onAllow(permissions);
        }
    }
}
