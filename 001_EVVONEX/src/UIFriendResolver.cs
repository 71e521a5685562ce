/*
 * Decides whether the local player can invite another player, given by numeric id, username or
 * friend record, and sends the invite when it is allowed. Each status check tests in the same
 * order (invalid, self, existing friend, pending invite, then capacity), so the first match wins.
 * The Attempt methods reuse those checks, call the session only for an Invitable status, and
 * record the pending invite on the friend list. It also maps failure statuses to localized message
 * boxes and orders friend lists for display.
 */
using System;
using Action = System.Action;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Session;
using EVVONEX.Core.BFScript;

public class UIFriendResolver {

    public enum InviteStatus {
        Invitable,
        InviteSent,
        InvalidId,
        PendingInviteResponse,
        AlreadyFriended,
        IsSelf,
        WouldExceedCapacity,
    }

    private readonly Player mPlayer;
    private readonly PlayerFriendList mFriendList;
    private readonly RPGSession mSession;

    private struct MsgBoxLocStrings {
        public string TitleLocId;
        public string MessageLocId;
    }

    /// <summary>
    /// Holds only failure statuses; Invitable and InviteSent have no entry, so
    /// DisplayInviteStatusMessageBox shows nothing for them.
    /// </summary>
    static readonly Dictionary<InviteStatus, MsgBoxLocStrings> cInviteStatusMessages = 
        new Dictionary<InviteStatus, MsgBoxLocStrings>() {
            {InviteStatus.InvalidId, new MsgBoxLocStrings{ TitleLocId="friend_invalid_title", 
                MessageLocId="friend_invalid_noid" }},
            {InviteStatus.PendingInviteResponse, new MsgBoxLocStrings{ TitleLocId="friend_invalid_title", 
                MessageLocId="friend_invalid_pending" }},
            {InviteStatus.AlreadyFriended, new MsgBoxLocStrings{ TitleLocId="friend_invalid_title", 
                MessageLocId="friend_invalid_other" }},
            {InviteStatus.IsSelf, new MsgBoxLocStrings{ TitleLocId="friend_invalid_title", 
                MessageLocId="friend_invalid_self" }},
            {InviteStatus.WouldExceedCapacity, new MsgBoxLocStrings{ TitleLocId="friend_invalid_title", 
                MessageLocId="friend_invalid_capacity" }},
        };

    /// <summary>
    /// Drops null entries and those without a SocialCharacter, which GetCharacterLevel reads when
    /// sorting.
    /// </summary>
    public List<PlayerFriendData> AllSocialFriends => mFriendList.AllFriends.BFWhere(
        f => f != null && f.SocialCharacter != null);

    public int RealFriendCount => mFriendList.RealFriendCount;

    public int TotalFriendCapacity => mPlayer.TotalFriendCapacity;

    public UIFriendResolver(Player player, PlayerFriendList friendList, RPGSession session) {
        mPlayer = player;
        mFriendList = friendList;
        mSession = session;
    }
    
    public bool IsExistingFriend(long bfid) {
        return mFriendList.IsFriend(bfid, false);
    }

    public bool IsExistingFriend(string username) {
        return mFriendList.IsFriend(username, false);
    }

    public bool HasPendingInvite(PlayerFriendData friendData) {
        // True if an invite is pending under either the id or the name.
        return HasPendingInvite(friendData.BFID) || HasPendingInvite(friendData.Name);
    }

    public bool HasPendingInvite(long bfid) {
        return mFriendList.HasPendingInvite(bfid);
    }

    public bool HasPendingInvite(string username) {
        return mFriendList.HasPendingInvite(username);
    }

    public DateTime GetCooldownEndTime(long bfid) {
        return mFriendList.CooldownEndTime(bfid);
    }

    public bool IsLocalPlayer(long bfid) {
        return mPlayer.BFID == bfid;
    }

    public bool IsLocalPlayer(string username) {
        // Compares after invariant lowercasing, so a name that differs from the player's only in
        // case counts as self.
        return mPlayer.Name.ToLowerInvariant() == username.ToLowerInvariant();
    }

    public InviteStatus DetermineInviteStatus(long bfid) {
        // Both -1 and 0 count as no id.
        if (bfid == -1 || bfid == 0) {
            return InviteStatus.InvalidId;
        }
        if (IsLocalPlayer(bfid)) {
            return InviteStatus.IsSelf;
        }
        if (IsExistingFriend(bfid)) {
            return InviteStatus.AlreadyFriended;
        }
        if (HasPendingInvite(bfid)) {
            return InviteStatus.PendingInviteResponse;
        }
        // Capacity is checked last, so even at full capacity a friend or a pending target still
        // reports its more specific status.
        if (RealFriendCount >= TotalFriendCapacity) {
            return InviteStatus.WouldExceedCapacity;
        }
        return InviteStatus.Invitable;
    }

    public InviteStatus DetermineInviteStatus(string userIdentifier) {
        // Any string that parses as a long, such as 12345, is treated as an id, while others, such
        // as abc, take the username path.
        if (long.TryParse(userIdentifier, out var userIdentifierAsBFID)) {
            return DetermineInviteStatus(userIdentifierAsBFID);
        }
        
        return DetermineUsernameInviteStatus(userIdentifier);
    }

    public InviteStatus DetermineInviteStatus(PlayerFriendData friendData) {
        // The name is checked for a pending invite first because the id path only looks up pending
        // invites by id.
        return HasPendingInvite(friendData.Name) ? InviteStatus.PendingInviteResponse : DetermineInviteStatus(friendData.BFID);
    }

    public InviteStatus DetermineUsernameInviteStatus(string username) {

        // Handles the empty case before IsLocalPlayer lowercases the name.
        if (string.IsNullOrEmpty(username)) {
            return InviteStatus.InvalidId;
        }
        if (IsLocalPlayer(username)) {
            return InviteStatus.IsSelf;
        }
        if (IsExistingFriend(username)) {
            return InviteStatus.AlreadyFriended;
        }
        if (HasPendingInvite(username)) {
            return InviteStatus.PendingInviteResponse;
        }
        if (mFriendList.RealFriendCount >= mPlayer.TotalFriendCapacity) {
            return InviteStatus.WouldExceedCapacity;
        }

        return InviteStatus.Invitable;
    }

    public InviteStatus AttemptInviteRequest(PlayerFriendData friendData, Action onSuccess, Action<Error> onError) {
        // After a send by id, the name is recorded as pending at once, whereas the id is recorded
        // only when the session reports success.
        var inviteStatus = HasPendingInvite(friendData.Name) ? InviteStatus.PendingInviteResponse : AttemptInviteRequest(friendData.BFID, onSuccess, onError);
        if (inviteStatus == InviteStatus.InviteSent) {
            mFriendList.AddPendingInvite(friendData.Name);
        }
        return inviteStatus;
    }
    
    public InviteStatus AttemptInviteRequest(long bfid, Action onSuccess, Action<Error> onError) {
        var inviteStatus = DetermineInviteStatus(bfid);
        if (inviteStatus == InviteStatus.Invitable) {
            // The pending invite and onSuccess run only in the session's success callback;
            // failures go to onError.
            mSession.SendFriendInvite(bfid, () => {
                mFriendList.AddPendingInvite(bfid);
                onSuccess();
            }, onError);
            // InviteSent is returned as soon as the request is issued, before the session answers.
            inviteStatus = InviteStatus.InviteSent;
        }
        return inviteStatus;
    }

    public InviteStatus AttemptInviteRequest(string userIdentifier, Action onSuccess, Action<Error> onError) {
        if (long.TryParse(userIdentifier, out var userIdentifierAsBFID)) {
            return AttemptInviteRequest(userIdentifierAsBFID, onSuccess, onError);
        }

        return AttemptUsernameInviteRequest(userIdentifier, onSuccess, onError);
    }

    public InviteStatus AttemptUsernameInviteRequest(string username, Action onSuccess, Action<Error> onError) {
        var inviteStatus = DetermineUsernameInviteStatus(username);
        if (inviteStatus == InviteStatus.Invitable) {
            mSession.SendFriendInvite( username, () => {
                mFriendList.AddPendingInvite(username);
                onSuccess();
            }, onError);
            inviteStatus = InviteStatus.InviteSent;
        }
        return inviteStatus;
    }

    public static void DisplayInviteStatusMessageBox(InviteStatus inviteStatus) {
        if (cInviteStatusMessages.TryGetValue(inviteStatus, out var msgBoxStrings)) {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                RPGData.LocString(msgBoxStrings.TitleLocId), 
                RPGData.LocString(msgBoxStrings.MessageLocId), null, null);
        }
    }

    /// <summary>
    /// A missing level reads as 0.
    /// </summary>
    private static int GetCharacterLevel(PlayerFriendData friendData) {
        return friendData.SocialCharacter.Params.ScriptGetOrDefault<int>("level", 0);
    }

    public void SortFriends(List<PlayerFriendData> friends) {
        // Non-suggested friends sort first because false compares below true.
        friends.Sort((a, b) => {
            var isASuggestedVal = a.IsSuggested.CompareTo(b.IsSuggested);
            if (isASuggestedVal != 0) {
                return isASuggestedVal;
            }
            
            // both a and b are suggested
            if (a.IsSuggested) {
                // Among suggested friends, those without a pending invite come before those with
                // one, and ties fall back to case-insensitive ordinal name order.
                var aPendingVal = HasPendingInvite(a).CompareTo(HasPendingInvite(b)); 
                return aPendingVal != 0
                    ? aPendingVal
                    : string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            }
            
            // Read once per comparison so both cooldown checks use the same instant.
            var now = mSession.Now();
            var cooldownStatusComparison =
                mFriendList.IsFriendOnCooldown(a.BFID, now).CompareTo(mFriendList.IsFriendOnCooldown(b.BFID, now));
            if (cooldownStatusComparison != 0) {
                return cooldownStatusComparison; // friends not on cooldown appear before friends on cooldown
            }

            // Compares b to a so higher levels come first; for example, level 30 sorts ahead of
            // level 12.
            return GetCharacterLevel(b).CompareTo(GetCharacterLevel(a));
        });
    }
}
