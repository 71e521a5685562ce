/*
 * Extension helpers that answer rank questions for GuildManager.GuildRank and map a
 * GuildDialog.GuildStatus to a localization key for its action label.
 */
using EVVONEX.Guilds;

public static class GuildDialogExtension
{
    public static bool IsMemberOfGuild(this GuildManager.GuildRank type_)
    {
        return type_ != GuildManager.GuildRank.NonMember;
    }

    public static bool IsGuildOwner(this GuildManager.GuildRank type_)
    {
        return type_ == GuildManager.GuildRank.GuildLeader;
    }

    public static bool IsOfficerOrLeader(this GuildManager.GuildRank type_)
    {
        return type_ == GuildManager.GuildRank.Officer || type_ == GuildManager.GuildRank.GuildLeader;
    }

    public static bool HasAuthorityOver(this GuildManager.GuildRank thisRank_, GuildManager.GuildRank otherRank_)
    {
        // A lower enum value means higher authority here. A rank never has authority over an equal
        // rank, and NonMember never has authority over anyone.
        return thisRank_ != GuildManager.GuildRank.NonMember && thisRank_ < otherRank_;
    }

    public static string GetActionLabel(this GuildDialog.GuildStatus type_)
    {
        switch (type_)
        {
            // Open and Pending share the "apply" label, and any status not listed falls back to
            // "guild_closed".
            case GuildDialog.GuildStatus.Open:
            case GuildDialog.GuildStatus.Pending:
                return "guild_apply";
            case GuildDialog.GuildStatus.Closed:
                return "guild_closed";
            case GuildDialog.GuildStatus.Maxed:
                return "guild_maxed";
            default:
                return "guild_closed";
        }
    }
}
