using System;
using Action = System.Action;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Hammer;

/// <summary>
/// Interfaces with the friend request button (Add/Remove Friend/Invite Pending/At Capacity)
/// </summary>
public class FriendButtonViewController
{
    private dfButton _button = null;
    private dfLabel _label = null;
    private SocialMediator _socialMed = null;
    private PlayerFriendData _friendData = null;
    private EVVONEX.PELMEVEL.Sim.Simulation _sim = null;
    private Action _stateAction = null;
    private long _bfid = 0;

    public Action ClickCallback { get; set; }
    
    /// <summary>
    /// Initializes the view controller
    /// </summary>
    public FriendButtonViewController(dfButton button_, dfLabel label_, long bfid_, SocialMediator socialMed_, EVVONEX.PELMEVEL.Sim.Simulation sim_)
    {
        // Every dependency except the friend data must be present, because DetermineState below
        // uses the label, the mediator and, later, the simulation clock.
        if (button_ == null)
        {
            throw new NullReferenceException("button");
        }

        if (label_ == null)
        {
            throw new NullReferenceException("label");
        }

        if (socialMed_ == null)
        {
            throw new NullReferenceException("socialMed");
        }

        if (sim_ == null)
        {
            throw new NullReferenceException("sim");
        }

        _button = button_;
        _label = label_;
        _socialMed = socialMed_;
        _bfid = bfid_;
        _sim = sim_;

        // The button's initial text, colour and click action come from the mediator's invite
        // status at construction time.
        DetermineState();
    }

    #region Public Members
    /// <summary>
    /// Performs the currently assigned click action
    /// </summary>
    public void PerformClickAction()
    {
        // A null action means the current state has nothing to do on click, so pending,
        // at-capacity and disabled states ignore clicks.
        _stateAction.SafeInvoke();
    }
    #endregion

    #region Private Members
    static readonly Color32 cDefaultColor = new Color32(0x28, 0x73, 0xBD, 0xFF);
    static readonly Color32 cRemoveColor = new Color32(0xDF, 0x36, 0x36, 0xFF);

    /// <summary>
    /// Messy method to determine what state/text to display on button
    /// </summary>
    private void DetermineState()
    {
        // Each branch sets the label, the parent's enabled state and colour, and the click action
        // together, so the three always match.
        switch (_socialMed.DetermineInviteStatus(_bfid))
        {
            case SocialMediator.InviteStatus.Invitable:
                {
                    SetupInvitableState();
                }
                break;
            case SocialMediator.InviteStatus.AlreadyFriended:
                {
                    SetupRemoveState();
                }
                break;
            case SocialMediator.InviteStatus.PendingInviteResponse:
                {
                    SetupPendingInviteState();
                }
                break;
            case SocialMediator.InviteStatus.WouldExceedCapacity:
                {
                    SetupAtCapacityState();
                }
                break;
            // Any status without a case leaves the button disabled with empty text.
            default:
                DisabledState();
                break;
        }
    }

    /// <summary>
    /// Sets up the button for an invitable state
    /// </summary>
    private void SetupInvitableState()
    {
        GuiHelper.SetText(_label, RPGData.LocString("invite_title"));

        if (_button != null)
        {
            GuiHelper.SetEnabled(_button.Parent, true);
            GuiHelper.SetColor(_button.Parent, cDefaultColor);
        }

        // Set the action
        _stateAction = AttemptFriendInvite;
    }

    /// <summary>
    /// Attempts to invite a friend
    /// </summary>
    private void AttemptFriendInvite()
    {
        // Set to pending while talking with the server
        SetupPendingInviteState();

        var status = _socialMed.AttemptInviteRequest(_bfid,
            // CallBack
            delegate
            {
                UIManager.Instance.ShowFlashyPopup(RPGData.LocString("invite_sent"));
                ClickCallback.SafeInvoke();
            },
            // ErrorCallback
            delegate(EVVONEX.Session.Error error)
            {
                UIManager.Instance.ShowFlashyPopup(RPGData.LocString("invite_failed"));
                // After a failure the button returns to invitable so the player can try again.
                SetupInvitableState();
            });

        // When the mediator returns a status other than InviteSent, a message box explains it. The
        // button stays in the pending state unless one of the callbacks later runs.
        if (status != SocialMediator.InviteStatus.InviteSent)
        {
            SocialMediator.DisplayInviteStatusMessageBox(status);
        }
    }

    /// <summary>
    /// Sets up the button to allow removing a friend
    /// </summary>
    private void SetupRemoveState()
    {
        GuiHelper.SetText(_label, RPGData.LocString("remove_friend_button"));

        if (_button != null)
        {
            GuiHelper.SetEnabled(_button.Parent, true);
            GuiHelper.SetColor(_button.Parent, cRemoveColor);
        }

        // Set the action
        _stateAction = ConfirmFriendRemove;
    }

    /// <summary>
    /// Confirms the friend removal with the user
    /// </summary>
    private void ConfirmFriendRemove()
    {
        // Removal is refused while the friend's cooldown end time is still later than the
        // simulation's current time.
        if (_socialMed.GetCooldownEndTime(_bfid) > _sim.Now)
        {
            // Can't be removed for a while
            UIManager.Instance.ShowMessageBox(
                MessageBox.ButtonState.CheckOnly,
                string.Empty,
                RPGData.LocString("friend_remove_fail_cooldown"),
                null, 
                null);
        }
        else
        {
            UIManager.Instance.ShowMessageBox(
                MessageBox.ButtonState.CheckAndX,
                RPGData.LocString("friend_remove_title"),
                RPGData.LocString("friend_remove_confirm"),
                AttemptFriendRemove,
                null);
        }
    }

    /// <summary>
    /// Attempts to remove a friend
    /// </summary>
    private void AttemptFriendRemove()
    {
        // With no session ID the server is never contacted; the callback still fires but the
        // button state is left as it was.
        if (string.IsNullOrEmpty(Hammer.Session.SessionID))
        {
            // Offline
            ClickCallback.SafeInvoke();
            return;
        }

        Hammer.Session.RemoveFriend(_bfid,
            // Success callback
            delegate
            {
                // The button becomes invitable only after the server confirms removal; on error it
                // stays in the remove state.
                SetupInvitableState();
                ClickCallback.SafeInvoke();
            },
            // Error callback
            delegate(EVVONEX.Session.Error error)
            {
                var title = RPGData.LocString("error");
                var message = (string)RPGData.LocString("friend_remove_fail") + "\n" + (string)error;
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, title, message, null, null);
            });
    }

    /// <summary>
    /// Sets up the button for a Pending Friend Invite message
    /// </summary>
    private void SetupPendingInviteState()
    {
        GuiHelper.SetText(_label, RPGData.LocString("dialog_friends_already_invited"));

        if (_button != null)
        {
            GuiHelper.SetEnabled(_button.Parent, false);
            GuiHelper.SetColor(_button.Parent, cDefaultColor);
        }

        _stateAction = null;
    }

    /// <summary>
    /// Sets up the button for an At Capacity message
    /// </summary>
    private void SetupAtCapacityState()
    {
        GuiHelper.SetText(_label, RPGData.LocString("friends_already_at_capacity"));

        if (_button != null)
        {
            GuiHelper.SetEnabled(_button.Parent, false);
            GuiHelper.SetColor(_button.Parent, cDefaultColor);
        }

        _stateAction = null;
    }

    /// <summary>
    /// Sets up the button for a Disabled state
    /// </summary>
    private void DisabledState()
    {
        GuiHelper.SetText(_label, string.Empty);

        if (_button != null)
        {
            GuiHelper.SetEnabled(_button.Parent, false);
            GuiHelper.SetColor(_button.Parent, cDefaultColor);
        }

        _stateAction = null;
    }
    #endregion
}
