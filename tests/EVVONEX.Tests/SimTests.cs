using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.Sim;
using Xunit;

namespace EVVONEX.Tests
{
  public class SimTests
  {
    class Log : SimCommand
    {
      public List<string> Seen;
      public string Name;
      public override void OnProcess(Simulation sim_) { Seen.Add(Name + "@" + (sim_.Now - DateTime.MinValue).TotalMinutes); }
    }

    // hp = 10, twice = hp + hp
    static ProtoSimObject Proto(string name) => new ProtoSimObject { Name = name, Values = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue> {
      { "hp", new ProtoIntValue { Name = "hp", Value = new LiteralExpression(10L) } },
      { "twice", new ProtoVarValue { Name = "twice", DependsOn = new PropertyExpression("hp"),
        Exp = new FunctionExpression(new PropertyExpression("add"), new Expression[] { new PropertyExpression("hp"), new PropertyExpression("hp") }) } } } } };

    [Fact]
    public void CommandsRunInTimeOrderOnceDue()
    {
      var sim = new Simulation();
      var seen = new List<string>();
      var processed = 0;
      sim.AddSubscriber("command_processed", new EventAction(sim, (s, e) => processed++));
      sim.QueueCommand(new Log { Seen = seen, Name = "b", Time = sim.Now.AddMinutes(2) });
      sim.QueueCommand(new Log { Seen = seen, Name = "a", Time = sim.Now.AddMinutes(1) });
      sim.Update(sim.Now.AddMinutes(1));
      Assert.Equal(new[] { "a@1" }, seen);
      sim.ProcessCommand(new Log { Seen = seen, Name = "c", Time = sim.Now.AddMinutes(2) });
      Assert.Equal(new[] { "a@1", "b@2", "c@3" }, seen);
      Assert.Equal(3, processed);
    }

    [Fact]
    public void ValueChangeReachesDependantsAndTheCollection()
    {
      var o = new SimObject(null, Proto("a"), null, new Simulation());
      Assert.Equal(20L, Convert.ToInt64(o.ScriptGet("twice").UnwrapGettable()));
      int changes = 0;
      o.Values.OnChange.Add(() => changes++);
      ((ISettable)o.Values["hp"]).Set(7L);
      Assert.True(changes > 0);
      Assert.Equal(14L, Convert.ToInt64(o.ScriptGet("twice").UnwrapGettable()));
    }

    [Fact]
    public void SavedSimKeepsValuesAndQueuedRemoval()
    {
      var sim = new Simulation();
      var parent = new SimObject(null, Proto("p"), null, sim);
      var child = new SimObject(null, Proto("c"), parent);
      ((ISettable)child.Values["hp"]).Set(3L);
      ((RemoveEffect.Handler)child).Remove(child.Context, null, TimeSpan.FromMinutes(3));

      var loaded = BFDeserializer.Deserialize<Simulation>(SerializableTypes.Instance, BFSerializer.Serialize(SerializableTypes.Instance, sim));
      var copy = loaded.GetSimObjectByID(child.InstanceID);
      Assert.Equal(3L, copy.ScriptGet("hp").UnwrapGettable());
      Assert.Same(loaded.GetSimObjectByID(parent.InstanceID), copy.Parent);
      Assert.Equal(sim.Now.AddMinutes(3), copy.RemoveTime);
      loaded.Update(loaded.Now.AddMinutes(3));
      Assert.Null(copy.Sim);
      Assert.Null(loaded.GetSimObjectByID(child.InstanceID));
      Assert.Equal(0, copy.Parent.Children.Count);
    }
  }
}
