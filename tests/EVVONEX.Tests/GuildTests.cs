using EVVONEX.Guilds;
using EVVONEX.Session;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class GuildTests
  {
    // A player without a guild, from the start on the stand-in: the town's sync ("notfound") is no failure and the guild
    // state is known (listeners run at once), a second sync within the throttle is skipped, and a blank name is refused
    // before it reaches the server.
    [Fact]
    public void NotFoundSyncMeansNoGuildAndBlankNameIsRefusedLocally()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        var guilds = GuildManager.Instance;
        int known = 0;
        TestGame.RunFramesUntil(() => { guilds.AddInitialGuildStateListener(() => known++); return known > 0; });
        Error refused = null;
        guilds.ChangeName("  ", null, e => refused = e);
        var synced = guilds.AttemptThrottledSync(null, null);
        TestGame.End(root);

        Assert.Null(guilds.Guild);
        Assert.False(synced);
        Assert.Equal("name_empty", refused.Message);
      }
    }
  }
}
