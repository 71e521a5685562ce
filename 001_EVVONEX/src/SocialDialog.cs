using System;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Core;

/// <summary>
/// Friends, read again from the server when it opens: each friend opens their profile, each player who invited the
/// player opens the invite card to answer; a line invites a player by name or id. Below them the player's summoned
/// heroes, one of which is chosen as the hero shown to friends.
/// </summary>
public class SocialDialog : ListDialog
{
    protected override string TitleKey { get { return "social"; } }

    public class SetupState
    {
        public RPGSim Sim;
        public SocialMediator SocialMed;
        public Action<RPGCharacterUIState> OnSharedHeroSelect;
    }

    private SetupState _state;

    protected override void Fill(object state_)
    {
        _state = (SetupState)state_;
        GuiHelper.SetText(TitleLabel, RPGData.LocString("friends"));
        ListFriends();
        if (EVVONEX.Hammer.Hammer.Session != null)
        {
            EVVONEX.Hammer.Hammer.Session.RequestFriendList(friends_ =>
            {
                if (this == null)
                    return; // closed meanwhile: a later list may have come
                _state.Sim.PlayerFriendList.SetFriends(friends_);
                ClearItems();
                ListFriends();
            }, null);
        }
    }

    private void ListFriends()
    {
        var state = _state;
        AddItem("InviteButton", RPGData.LocString("friend_invite"), () => GenericInputDialog.Push("friend_invite_input", string.Empty, "friend_invite", Invite));
        foreach (var friend in state.Sim.PlayerFriendList.Friends.Values)
        {
            var f = friend;
            if (f.IsSuggested)
                AddItem("Friend" + f.BFID, f.Name, () => UIManager.Instance.PushDialog<FriendItemDialog>(new FriendItemDialog.SetupState { Sim = state.Sim, FriendResolver = state.SocialMed, FriendData = f }));
            else
                AddItem("Friend" + f.BFID, f.Name, () => PlayerProfileDialog.ShowProfileForFriend(f));
        }
        foreach (var character in state.Sim.Player.RPGCharacters.Values)
        {
            if (!character.Summoned)
                continue;
            var c = character;
            AddItem("Hero" + c.Proto.ProtoID, c.CurrentProto.FriendlyName, () =>
                EVVONEX.Hammer.Hammer.UX.QueueUserCommand(new SetSocialHeroCommand(NamedValues.Create("rpg_char_id", c.Proto.ProtoID)), () =>
                {
                    if (state.OnSharedHeroSelect != null)
                        state.OnSharedHeroSelect(new RPGCharacterUIState(c, null));
                }));
        }
    }

    private void Invite(string player_)
    {
        UIFriendResolver.DisplayInviteStatusMessageBox(_state.SocialMed.AttemptInviteRequest(player_,
            () => UIManager.Instance.ShowFlashyPopup(RPGData.LocString("invite_sent")),
            error_ => EVVONEX.Hammer.UI.ServerErrorHelpers.ShowErrorMessageBox("friends", "invite", error_, null)));
    }
}
