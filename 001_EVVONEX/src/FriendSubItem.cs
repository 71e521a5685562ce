/*
 * Draws one friend row and, when the friend resolver reports the friend as invitable, shows an
 * invite button. Init must run first: it stores the friend data, the resolver and the completion
 * action that OnClick uses. A click sends one invite request and reports success or failure in a
 * popup or message box.
 */
using System;
using Action = System.Action;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using UnityEngine;

/// <summary>One player in a friend list: name and rank, and an invite button while they can be invited.</summary>
public class FriendSubItem : MonoBehaviour
{
    public class InviteInfo
    {
        public Simulation Sim;
        public UIFriendResolver FriendResolver;
    }

    public dfLabel NameLabel;
    public dfLabel RankLabel;
    public dfButton InviteButton;

    private PlayerFriendData _data;
    private InviteInfo _invite;
    private Action _onComplete;

    public void Init(PlayerFriendData data_, InviteInfo invite_, Action onComplete_)
    {
        _data = data_;
        _invite = invite_;
        _onComplete = onComplete_;
        GuiHelper.SetText(NameLabel, data_.Name);
        GuiHelper.SetText(RankLabel, RPGData.LocStringFormat("rank_number", data_.Rank));
        // Init reads invite_.FriendResolver, so invite_ must not be null.
        GuiHelper.SetVisible(InviteButton, invite_.FriendResolver.DetermineInviteStatus(data_) == UIFriendResolver.InviteStatus.Invitable);
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        // Before Init, or for a click on any other control, the event is left unhandled.
        if (_data == null || args_.Source != InviteButton) return;
        args_.Use();
        // The success callback shows the flashy popup and then runs the completion action. The
        // error callback shows the error text in a check-only message box.
        var status = _invite.FriendResolver.AttemptInviteRequest(_data, () =>
        {
            UIManager.Instance.ShowFlashyPopup(RPGData.LocString("invite_sent"));
            _onComplete.SafeInvoke();
        }, error => UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RPGData.LocString("error"), (string)error, null, null));
        // Any returned status other than InviteSent gets the resolver's status message box at
        // once, alongside any callback result.
        if (status != UIFriendResolver.InviteStatus.InviteSent)
        {
            UIFriendResolver.DisplayInviteStatusMessageBox(status);
        }
        // The button is hidden after every attempt, so each Init allows one try.
        GuiHelper.SetVisible(InviteButton, false);
    }
}
