using System;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class RulesTests
  {
    // Error paths of anonymous and queued actions in the sim: an anonymous action's unknown ID throws; the data's welcome gift (4400), claimed,
    // is refused the second time (nothing left unclaimed) and pays no more gold.
    [Fact]
    public void AnAnonymousActionUnknownOrRefusedThrows()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        try
        {
          var sim = Hammer.Hammer.Sim;
          Func<long> gold = () => Convert.ToInt64(((IGettable)sim.Player.ScriptGet("gold")).Get());
          Assert.Throws<InvalidOperationException>(() => sim.ProcessCommand(new AnonymousActionCommand(4399)));
          sim.ProcessCommand(new AnonymousActionCommand(4400));
          var paid = gold();
          Assert.Throws<InvalidOperationException>(() => sim.ProcessCommand(new AnonymousActionCommand(4400)));
          Assert.Equal(paid, gold());
        }
        finally { TestGame.End(root); }
      }
    }
  }
}
