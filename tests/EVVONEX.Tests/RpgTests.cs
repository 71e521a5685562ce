using System;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class RpgTests
  {
    // A command's refusal in the sim: the data's refill_pvp_raids (20 gold) runs while the player's gold lasts; short, the
    // command throws and takes nothing.
    [Fact]
    public void NamedCommandIsRefusedWhenShortAndTakesNothing()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        try
        {
          var sim = Hammer.Hammer.Sim;
          Func<long> gold = () => Convert.ToInt64(((IGettable)sim.Player.ScriptGet("gold")).Get());
          while (gold() >= 20) sim.ProcessCommand(new NamedCommand("refill_pvp_raids"));
          var left = gold();
          Assert.Throws<InvalidOperationException>(() => sim.ProcessCommand(new NamedCommand("refill_pvp_raids")));
          Assert.Equal(left, gold());
        }
        finally { TestGame.End(root); }
      }
    }
  }
}
