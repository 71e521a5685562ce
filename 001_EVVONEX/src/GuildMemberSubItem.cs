/*
 * Draws one guild member row from the guild data and the member's BFID, and remembers the BFID and
 * display name for a kick. The kick button is shown only when the guild says the local player may
 * invite or kick this member, and a click hands over to GuildUXUtil's confirmed kick.
 */
using EVVONEX.Guilds;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

/// <summary>One guild member: name, rank and crowns; shown with a kick button to those with authority over them.</summary>
public class GuildMemberSubItem : MonoBehaviour
{
    public dfLabel NameLabel;
    public dfLabel RankLabel;
    public dfLabel CrownsLabel;
    public dfButton KickButton;

    private long _bfid;
    private string _name;

    public void Setup(GuildData guild_, int crowns_, long bfid_)
    {
        _bfid = bfid_;
        var friend = FriendDataManager.Instance.GetFriendDataImmediate(bfid_);
        // Without cached friend data, the BFID itself is shown as the name and passed to the kick
        // confirmation.
        _name = friend != null ? friend.Name : bfid_.ToString();
        var rank = GuildManager.GuildRankFromInt(guild_.GetPlayerRank(bfid_));
        GuiHelper.SetText(NameLabel, _name);
        // The localisation key is "guild_rank_" plus the lower-cased rank name, so a rank named
        // Leader looks up "guild_rank_leader".
        GuiHelper.SetText(RankLabel, RPGData.LocString("guild_rank_" + rank.ToString().ToLowerInvariant()));
        // "N0" groups digits in the current culture with no decimals, so 12345 shows as "12,345"
        // under a comma-grouping culture.
        GuiHelper.SetText(CrownsLabel, crowns_.ToString("N0"));
        // Checked as the local player (Sim.Player.BFID) against this member's BFID.
        GuiHelper.SetVisible(KickButton, guild_.GetCanInviteOrKickFromGuild(EVVONEX.Hammer.Hammer.Sim.Player.BFID, bfid_));
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if (args_.Source != KickButton) return;
        args_.Use();
        GuildUXUtil.ConfirmAndPerformGuildKick(_bfid, _name, null);
    }
}
