using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// Other players' social data and profiles, cached by id for CacheLifetime on the game's clock (the
/// server's, while there is a session). A cached null entry records a failed lookup, so it is not asked for again.
/// </summary>
public abstract class FriendDataManager
{
    public static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(5);

    private static FriendDataManager _instance;
    public static FriendDataManager Instance
    {
        get { return _instance ?? (_instance = new OnlineFriendDataManager()); }
        set { _instance = value; }
    }

    protected class CacheEntry<T>
    {
        public readonly T Data;
        public readonly DateTime Time = Now;

        public CacheEntry(T data_) { Data = data_; }
    }

    protected readonly Dictionary<long, CacheEntry<PlayerFriendData>> _cachedFriends = new Dictionary<long, CacheEntry<PlayerFriendData>>();
    protected readonly Dictionary<long, CacheEntry<ExternalProfileData>> _cachedProfileData = new Dictionary<long, CacheEntry<ExternalProfileData>>();

    public abstract void GetFriendData(long bfid, Action<PlayerFriendData> successAction, Action<string> errorAction);
    public abstract void GetExtendedProfileData(long bfid, Action<ExternalProfileData> successAction, Action<string> errorAction);

    /// <summary>The cached data, or null when none is cached.</summary>
    public PlayerFriendData GetFriendDataImmediate(long bfid_)
    {
        PlayerFriendData data;
        GetFriendDataInternal(bfid_, out data);
        return data;
    }

    /// <summary>The cached profile, or null when none is cached; an expired one is fetched again, and answered meanwhile.</summary>
    public ExternalProfileData GetExtendedProfileDataImmediate(long bfid_)
    {
        CacheEntry<ExternalProfileData> entry;
        ExternalProfileData data;
        if (!_cachedProfileData.TryGetValue(bfid_, out entry) || GetExtendedProfileDataInternal(bfid_, out data))
        {
            return entry != null ? entry.Data : null;
        }
        GetExtendedProfileData(bfid_, null, null);
        return entry.Data;
    }

    /// <summary>
    /// The profile fetched anew (its player's profile has changed): the cached copy is dropped, and the profile asked for once
    /// the UX work queued before it is done, so after the command that changed it has gone to the server.
    /// </summary>
    public void RefetchExtendedProfileData(long bfid_, Action<ExternalProfileData> successAction_)
    {
        _cachedProfileData.Remove(bfid_);
        EVVONEX.Hammer.Hammer.UX.Manager.QueueAction(() => GetExtendedProfileData(bfid_, successAction_, null));
    }

    static DateTime Now
    {
        get { return EVVONEX.Hammer.Hammer.Session != null ? EVVONEX.Hammer.Hammer.Session.Now() : DateTime.UtcNow; }
    }

    public void AddOrUpdateFriendData(long bfid_, Dictionary<string, object> data_)
    {
        _cachedFriends[bfid_] = new CacheEntry<PlayerFriendData>(PlayerFriendData.CreateFromDictionary(data_));
    }

    /// <summary>True on a live cache entry; data_ is then null for a cached failure.</summary>
    protected bool GetFriendDataInternal(long bfid_, out PlayerFriendData data_)
    {
        return Lookup(_cachedFriends, bfid_, out data_);
    }

    protected bool GetExtendedProfileDataInternal(long bfid_, out ExternalProfileData data_)
    {
        return Lookup(_cachedProfileData, bfid_, out data_);
    }

    private static bool Lookup<T>(Dictionary<long, CacheEntry<T>> cache_, long bfid_, out T data_) where T : class
    {
        CacheEntry<T> entry;
        data_ = null;
        if (!cache_.TryGetValue(bfid_, out entry))
        {
            return false;
        }
        if (entry != null && Now - entry.Time > CacheLifetime)
        {
            cache_.Remove(bfid_);
            return false;
        }
        data_ = entry != null ? entry.Data : null;
        return true;
    }
}
