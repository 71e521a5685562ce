using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// One leaderboard: its title and what it ranks.
/// </summary>
public class LeaderboardDialog : ListDialog
{
    public ProtoLeaderboard Leaderboard { get; private set; }

    protected override void Fill(object state_)
    {
        Leaderboard = (ProtoLeaderboard)state_;
        GuiHelper.SetText(TitleLabel, Leaderboard.Title);
        AddItem("Description", Leaderboard.Description);
    }
}
