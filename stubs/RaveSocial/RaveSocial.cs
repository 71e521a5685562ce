// Stand-in for the Rave Social sign-in SDK: no accounts server; Initialize signs in a local guest user, kept on the device (PlayerPrefs).
using System;
using UnityEngine;

public enum RaveLoginStatus
{
    RaveLoggedIn,
    RaveLoggedOut,
}

public delegate void RaveLoginStatusCallback(RaveLoginStatus status, string error);

public class RaveUser
{
    public string raveId;
    public string displayName;
    public string googlePlusId;
}

public static class RaveSocial
{
    static RaveLoginStatusCallback _statusCallback;

    const string UserKey = "rave_user_id";

    /// <summary>Signs in the device's user: a new guest user on the SDK's first start on the device, kept there for the next starts; then calls onReady.</summary>
    public static void Initialize(Action onReady)
    {
        var id = PlayerPrefs.GetString(UserKey, null);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(UserKey, id);
            PlayerPrefs.Save();
        }
        if (RaveUsersManager.Current == null || RaveUsersManager.Current.raveId != id)
        {
            RaveUsersManager.Current = new RaveUser { raveId = id, displayName = "Guest" + id.Substring(0, 6) };
            RaveUsersManager.AccessToken = Guid.NewGuid().ToString("N");
        }
        if (onReady != null) onReady();
    }

    /// <summary>Stores the callback and reports the current status through it at once.</summary>
    public static void SetLoginStatusCallback(RaveLoginStatusCallback callback)
    {
        _statusCallback = callback;
        if (callback != null && IsInitialized())
            callback(IsLoggedIn() ? RaveLoginStatus.RaveLoggedIn : RaveLoginStatus.RaveLoggedOut, null);
    }

    public static bool IsInitialized()
    {
        return RaveUsersManager.Current != null;
    }

    public static bool IsLoggedIn()
    {
        return RaveUsersManager.AccessToken != null;
    }

    public static bool IsLoggedInAsGuest()
    {
        return IsLoggedIn() && RaveUsersManager.Current.googlePlusId == null;
    }
}

public static class RaveUsersManager
{
    public static RaveUser Current { get; internal set; }
    internal static string AccessToken;

    /// <summary>Answers (token, null) when signed in, else (null, error).</summary>
    public static void FetchAccessToken(Action<string, string> callback)
    {
        if (AccessToken != null)
            callback(AccessToken, null);
        else
            callback(null, "Not logged in");
    }
}
