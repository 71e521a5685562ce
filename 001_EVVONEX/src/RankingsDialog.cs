/*
 * Lists each loaded leaderboard as an entry that pushes its LeaderboardDialog; a board named in
 * the state, given as Data or inside a SetupState, is pushed at once after filling.
 */
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// The leaderboards, one entry each, opening its board; Data names the board to open at once.
/// </summary>
public class RankingsDialog : ListDialog
{
    public class Data
    {
        public string LeaderboardName;
    }

    public class SetupState
    {
        public Data Open;
    }

    protected override string TitleKey { get { return "rankings"; } }

    protected override void Fill(object state_)
    {
        // A Data or a SetupState's Open names the board; any other state, null included, opens
        // none.
        var open = state_ as Data ?? (state_ is SetupState ? ((SetupState)state_).Open : null);
        foreach (var board in RPGData.LoadedData.Leaderboards.Values)
        {
            var b = board;
            AddItem(b.Name, b.Title, () => UIManager.Instance.PushDialog<LeaderboardDialog>(b));
        }
        ProtoLeaderboard first;
        // An unset or unknown name opens nothing.
        if (open != null && open.LeaderboardName != null && RPGData.LoadedData.Leaderboards.TryGetValue(open.LeaderboardName, out first))
            UIManager.Instance.PushDialog<LeaderboardDialog>(first);
    }
}
