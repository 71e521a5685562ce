/*
 * Shows one pending guild invite and, for a viewer whose rank is officer or leader, a cancel
 * button. The short Setup only sets that button's visibility. The long Setup also fills the labels
 * and keeps the invite so OnClick can cancel it.
 */
using EVVONEX.Guilds;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

/// <summary>One pending guild invite: who was invited, by whom and when; officers and leaders may cancel it.</summary>
public class GuildInviteSubItem : MonoBehaviour
{
    public dfLabel NameLabel;
    public dfLabel InvitedByLabel;
    public dfLabel DateLabel;
    public dfButton CancelButton;

    private GuildData.PendingInviteEntry _invite;
    private PlayerFriendData _invited;

    public void Setup(GuildManager.GuildRank viewType_)
    {
        GuiHelper.SetVisible(CancelButton, viewType_.IsOfficerOrLeader());
    }

    public void Setup(GuildManager.GuildRank viewType_, GuildData.PendingInviteEntry invite_, PlayerFriendData invited_, PlayerFriendData invitedBy_)
    {
        _invite = invite_;
        _invited = invited_;
        // When no friend data is given, the name falls back to the invited player's BFID number.
        GuiHelper.SetText(NameLabel, invited_ != null ? invited_.Name : invite_.InvitedBFID.ToString());
        // The inviter falls back to their BFID in the same way.
        GuiHelper.SetText(InvitedByLabel, RPGData.LocStringFormat("guild_invited_by", invitedBy_ != null ? invitedBy_.Name : invite_.InvitedByBFID.ToString()));
        GuiHelper.SetText(DateLabel, RPGUIHelpers.ElapsedTime(invite_.InviteDate));
        // The one-argument Setup is reused so the cancel button's rule is kept in one place.
        Setup(viewType_);
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        // Clicks are ignored until the long Setup has stored an invite.
        if (_invite == null || args_.Source != CancelButton) return;
        args_.Use();
        // The name is null when the invited player's data was missing. The cancel is done by
        // GuildUXUtil after its confirmation.
        GuildUXUtil.ConfirmAndCancelPendingInvite(_invite.InvitedBFID, _invited != null ? _invited.Name : null, null);
    }
}
