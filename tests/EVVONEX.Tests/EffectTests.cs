using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.Sim;
using Xunit;
using Record = EVVONEX.Tests.TestGame.Record;

namespace EVVONEX.Tests
{
  public class EffectTests
  {
    static Expression L(object v) => new LiteralExpression(v);
    static Expression P(string path) => new PropertyExpression(path);

    internal class Clock : ITimeProvider
    {
      public DateTime Now { get; set; }
      public DateTime RealTime => Now;
    }

    [Fact]
    public void ControlFlowPicksBranchesAndScopesVars()
    {
      var seen = new List<object>();
      Func<Expression, Effect> rec = what => new Record { Seen = seen, What = what };
      var sequence = new SequenceEffect { Effects = new List<Effect> {
        new VarEffect { Name = "x", Value = L(2) },
        // a number literal of the data is fixed point, a var may hold an int: they still match
        new SwitchEffect { Value = P("x"), Default = new List<Effect> { rec(L("default")) }, Cases = new List<SwitchEffect.Case> {
          new SwitchEffect.Case { Value = L((FixedPointNumber)1L), Effects = new List<Effect> { rec(L("one")) } },
          new SwitchEffect.Case { Value = L((FixedPointNumber)2L), Effects = new List<Effect> { rec(L("two")) } } } },
        new IfEffect { Else = new List<Effect> { rec(L("else")) }, Branches = new List<IfEffect.Branch> {
          new IfEffect.Branch { Test = L(false), Effects = new List<Effect> { rec(L("no")) } },
          new IfEffect.Branch { Test = L(true), Effects = new List<Effect> { rec(L("yes")) } } } },
        new ForEachEffect { In = L(new List<object> { "a", "b" }), Effects = new List<Effect> { rec(P("item")), rec(P("index")) } },
        new IfEffect { Else = new List<Effect> { rec(P("x")) } } } };

      var context = new Context(ScriptFunctions.Context);
      sequence.Execute(context);
      Assert.Equal(new object[] { "two", "yes", "a", 0, "b", 1, 2 }, seen);
      Assert.False(context.ScriptIsSet("x"));
    }

    [Fact]
    public void SerialWaitsForEachEffectsTasks()
    {
      var seen = new List<object>();
      var clock = new Clock { Now = new DateTime(2020, 1, 1) };
      var tasks = new SerialTaskScheduler(clock);
      var index = new TaskCollection();
      var context = new Context(new Dictionary<string, object> { { "task_manager", tasks }, { "task_index", index } });
      new SerialEffect { Effects = new List<Effect> {
        new Record { Seen = seen, What = L(1) },
        new WaitEffect { Duration = L(5) },
        new Record { Seen = seen, What = L(2) },
        new WaitEffect { Duration = L(60), ID = L("w") },
        new Record { Seen = seen, What = L(3) } } }.Execute(context);

      tasks.Update();
      Assert.Equal(new object[] { 1 }, seen);
      clock.Now = clock.Now.AddSeconds(5);
      tasks.Update();
      Assert.Equal(new object[] { 1, 2 }, seen);
      index.Cancel("w");
      tasks.Update();
      Assert.Equal(new object[] { 1, 2, 3 }, seen);
      Assert.Equal(0, tasks.Count);
    }

    [Fact]
    public void BoundEffectsRunOnEachEventUntilUnbound()
    {
      var seen = new List<object>();
      var events = new EventDispatcher();
      var context = new Context(new Dictionary<string, object> { { "event_dispatcher", events }, { "task_index", new TaskCollection() } });
      new BindEffect { EventName = L("hit"), ID = L("b"), Effects = new List<Effect> { new Record { Seen = seen, What = P("event.n") } } }.Execute(context);

      events.Publish(new NamedEvent("miss", "n", 0));
      events.Publish(new NamedEvent("hit", "n", 1));
      new UnbindEffect { ID = L("b") }.Execute(context);
      events.Publish(new NamedEvent("hit", "n", 2));
      Assert.Equal(new object[] { 1 }, seen);
    }

    [Fact]
    public void PerformActionRunsNowOrWhenItsTimeComes()
    {
      var seen = new List<object>();
      var sim = new Simulation();
      sim.ProtoData = new RPGData { RPGSimCommands = new Dictionary<string, ProtoCommand> {
        { "hit", new ProtoCommand { Name = "hit", Effects = new List<Effect> { new Record { Seen = seen, What = P("n") } } } } } };
      var t0 = new DateTime(2020, 1, 1);
      sim.Update(t0);

      new PerformActionEffect { Action = L("hit"), Params = new Dictionary<string, Expression> { { "n", L(1) } } }.Execute(sim.Context);
      new PerformActionEffect { Action = L("hit"), In = L(5), Params = new Dictionary<string, Expression> { { "n", L(2) } } }.Execute(sim.Context);
      Assert.Single(sim.QueuedActions);
      sim.Update(t0.AddSeconds(4));
      Assert.Equal(new object[] { 1 }, seen);
      sim.Update(t0.AddSeconds(5));
      Assert.Equal(new object[] { 1, 2 }, seen);
      Assert.Empty(sim.QueuedActions);
    }
  }
}
