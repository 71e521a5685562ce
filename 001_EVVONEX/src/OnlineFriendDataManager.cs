/*
 * Serves friend data and extended profile data for a player id, backed by the _cachedFriends and
 * _cachedProfileData dictionaries. Each public Get method first calls the matching Internal
 * lookup; when that returns false it sends a request through Hammer.Session. A successful request
 * stores a new CacheEntry and passes the data on, and a failed one stores null under the id and
 * passes the error text on. When the lookup returns true, the data it yields is passed to
 * successAction, or, if null, an error message goes to errorAction. Both callbacks may be null.
 */
using System;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;

public class OnlineFriendDataManager : FriendDataManager
{

    public OnlineFriendDataManager() { }

    #region GetFriendData
    private void FriendDataRequestSuccess(long bfid, PlayerFriendData data, Action<PlayerFriendData> successAction)
    {
        // Overwrites any entry already held for this id with the fresh result.
        _cachedFriends[bfid] = new CacheEntry<PlayerFriendData>(data);
        if (successAction != null)
        {
            successAction(data);
        }
    }

    private void FriendDataRequestError(long bfid, string errorStr, Action<string> errorAction)
    {
        // The key stays in the dictionary with a null value instead of being removed.
        _cachedFriends[bfid] = null;
        if (errorAction != null)
        {
            errorAction(errorStr);
        }
    }
    public override void GetFriendData(long bfid, Action<PlayerFriendData> successAction, Action<string> errorAction)
    {
        PlayerFriendData outData;
        if (GetFriendDataInternal(bfid, out outData) == false)
        {
            // The lambdas capture bfid and the caller's callbacks, so the response is cached under
            // the id that was requested.
            EVVONEX.Hammer.Hammer.Session.RequestFriendData(
                bfid,
                (reqData) => FriendDataRequestSuccess(bfid, reqData, successAction),
                (errorStr) => FriendDataRequestError(bfid, errorStr, errorAction)
                );
        }
        else
        {
            if (outData != null)
            {
                if (successAction != null)
                {
                    successAction(outData);
                }
            }
            else
            {
                if (errorAction != null)
                {
                    errorAction("GetFriendData failed. BFID: {0} not found".Fmt(bfid));
                }
            }
        }
    }
    #endregion

    #region GetExtendedProfileData
    void ExtendedProfileDataRequestSuccess(long bfid, ExternalProfileData data, Action<ExternalProfileData> successAction)
    {
        _cachedProfileData[bfid] = new CacheEntry<ExternalProfileData>(data);
        if (successAction != null)
        {
            successAction(data);
        }
    }

    void ExtendedProfileDataRequestError(long bfid, string errorStr, Action<string> errorAction)
    {
        _cachedProfileData[bfid] = null;
        if (errorAction != null)
        {
            errorAction(errorStr);
        }
    }

    public override void GetExtendedProfileData(long bfid, Action<ExternalProfileData> successAction, Action<string> errorAction)
    {
        ExternalProfileData outData;
        if (GetExtendedProfileDataInternal(bfid, out outData) == false)
        {
            EVVONEX.Hammer.Hammer.Session.RequestPlayerProfile(
                bfid,
                (profileJson) => ExtendedProfileDataRequestSuccess(bfid, new ExternalProfileData((object)profileJson), successAction),
                (error) => ExtendedProfileDataRequestError(bfid, error.Message, errorAction)
                );
        }
        else
        {
            if (outData != null)
            {
                if (successAction != null)
                {
                    successAction(outData);
                }
            }
            else
            {
                if (errorAction != null)
                {
                    errorAction("GetFriendData failed. BFID: {0} not found".Fmt(bfid));
                }
            }
        }
    }
    #endregion
}
