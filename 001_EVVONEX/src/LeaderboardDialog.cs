/*
 * Fills a list dialog with one leaderboard: its title and description first, then rows that arrive
 * asynchronously from the "/game/leaderboard" request, sent with the leaderboard's Name as "name".
 */
using EVVONEX.Core;
using EVVONEX.Hammer;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Session;
using System.Collections.Generic;

/// <summary>
/// One leaderboard: its title and what it ranks, then its rows as the server ranks them ("/game/leaderboard").
/// </summary>
public class LeaderboardDialog : ListDialog
{
    public ProtoLeaderboard Leaderboard { get; private set; }

    protected override void Fill(object state_)
    {
        Leaderboard = (ProtoLeaderboard)state_;
        GuiHelper.SetText(TitleLabel, Leaderboard.Title);
        AddItem("Description", Leaderboard.Description);
        Hammer.Session.UserRequest(RPGSession.UserRequestType.Send, "/game/leaderboard", res_ =>
        {
            // An error response, or a reply without a "board" list, gives null and adds no rows.
            var rows = res_.IsError ? null : res_.JSONObject.GetOrDefaultAs<List<Dictionary<string, object>>>("board", null);
            // The check on this stops rows being added when the dialog compares equal to null by
            // the time the response arrives.
            if (this == null || rows == null) return;
            for (int i = 0; i < rows.Count; i++)
                AddItem("Row" + (i + 1), RPGData.LocStringFormat("leaderboard_row", i + 1, rows[i].GetOrDefaultAs<string>("name"), rows[i].GetOrDefaultAs<long>("score")));
        }, "name", Leaderboard.Name);
    }
}
