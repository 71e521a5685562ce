using System.Collections.Concurrent;
using EVVONEX.Guilds;
using EVVONEX.Session;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class GuildTests
  {
    // A player without a guild: the server's "notfound" sync is no failure, the guild state becomes known
    // (listeners run), a second sync within the throttle is skipped, and a blank name never reaches the server
    // (the one request is the sync, its empty form sent as a single space).
    [Fact]
    public void NotFoundSyncMeansNoGuildAndBlankNameIsRefusedLocally()
    {
      using (var server = new TestGame.LoopbackServer(path => "{\"error\":\"notfound\"}"))
      {
        var seen = server.Requests;
        TestGame.End();
        Hammer.Hammer.Session = new RPGSession(server.Url);
        var guilds = new OnlineGuildManager();
        int known = 0;
        bool synced = false;
        guilds.AddInitialGuildStateListener(() => known++);
        guilds.SyncGuild(() => synced = true, e => Assert.Fail(e));
        TestGame.RunFramesUntil(() => synced);
        Assert.Null(guilds.Guild);
        Assert.Equal(1, known);
        Assert.False(guilds.AttemptThrottledSync(null, null));

        Error refused = null;
        guilds.ChangeName("  ", null, e => refused = e);
        Assert.Equal("name_empty", refused.Message);
        Assert.Equal(new[] { "/game/guild/load  " }, seen.ToArray());
        Hammer.Hammer.Session = null;
      }
    }
  }
}
