using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.Sim;
using Xunit;
using static EVVONEX.Tests.TestGame;

namespace EVVONEX.Tests
{
  public class RpgTests
  {
    static Expression L(object v) => new LiteralExpression(v);
    static Expression P(string path) => new PropertyExpression(path);

    static RPGSim NewSim(params ProtoCommand[] commands)
    {
      var player = new ProtoPlayer { Name = "player", ProtoID = 1 };
      var data = new RPGData { RPGSimCommands = commands.ToDictionary(c => c.Name), ProtoSimObjects = new Dictionary<int, ProtoSimObject> { { 1, player } } };
      return RPGSim.Create(data, new DateTime(2020, 1, 1, 10, 0, 0));
    }

    [Fact]
    public void NewServerDayRunsItsResetAtEachBoundaryAndRequeues()
    {
      var reset = new Count();
      var sim = NewSim(new ProtoCommand { Name = "new_server_day", Effects = new List<Effect> { reset } });
      Assert.Same(sim, sim.Player.Sim);
      var day = sim.CurrentServerDay;
      sim.Update(new DateTime(2020, 1, 3, 1, 0, 0));
      Assert.Equal(day + 2, sim.CurrentServerDay);
      Assert.Equal(2, reset.N);
      Assert.Equal(new DateTime(2020, 1, 4), sim.QueuedCommands.OfType<NewServerDayCommand>().Single().Time);
      var read = BFDeserializer.Deserialize<RPGSim>(SerializableTypes.Instance, BFSerializer.Serialize(SerializableTypes.Instance, sim));
      Assert.Equal(day + 2, read.CurrentServerDay);
      Assert.Equal(new DateTime(2020, 1, 4), read.QueuedCommands.OfType<NewServerDayCommand>().Single().Time);
    }

    [Fact]
    public void NamedCommandPaysItsCostOrIsRefusedWhenShort()
    {
      var sim = NewSim(new ProtoCommand { Name = "buy", Costs = new List<Cost> { new Cost { Resource = P("gold"), Amount = L(4) } } });
      var gold = new VarValue<long>(10);
      gold.Init(new ProtoIntValue { Name = "gold" }, sim.Context);
      sim.Context.Set("gold", gold);
      sim.ProcessCommand(new NamedCommand("buy"));
      sim.ProcessCommand(new NamedCommand("buy"));
      Assert.Equal(2L, gold.Get());
      Assert.Throws<InvalidOperationException>(() => sim.ProcessCommand(new NamedCommand("buy")));
      Assert.Equal(2L, gold.Get());
    }

    static ProtoDungeon Cave(RandomItem loot)
    {
      var goblin = new ProtoCharacter { Name = "goblin", Values = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue> { { "health", new ProtoFixValue { Name = "health", Value = L(5) } } } } };
      var fight = new ProtoEncounter { Name = "fight", Tables = new Dictionary<string, RandomItem> { { "enemies", new RandomTable { Items = new List<RandomItem> { new RandomItem { Proto = goblin } } } } } };
      var room = new ProtoDungeonRoom { Name = "hall", Tables = new Dictionary<string, RandomItem> { { "loot", loot } } };
      return new ProtoDungeon { Name = "cave", Encounters = new List<ProtoEncounter> { fight }, Rooms = new List<ProtoDungeonRoom> { room, new ProtoDungeonRoom { Name = "exit", Encounters = new List<ProtoObject>() } } };
    }

    [Fact]
    public void DungeonAdvancesWhenTheRoomsEnemiesDie()
    {
      var sim = NewSim();
      var generated = sim.GenerateDungeon(Cave(null), null, new Dictionary<string, object> { { "rand", new EVVONEX.Core.Random(1) } });
      var run = new Dungeon(generated, new DungeonSim { ProtoData = sim.ProtoData });
      run.Advance();
      var goblin = (Character)run.CurrentRoom.CurrentEncounter.Children.First.Value;
      goblin.ApplyDamage(new Damage((FixedPointNumber)3L), FixedPointNumber.Zero, FixedPointNumber.MaxValue, null, null, Damage.Modifiers.None, null, null);
      Assert.False(goblin.IsDead);
      Assert.Equal(0, run.RoomIndex);
      goblin.ApplyDamage(new Damage((FixedPointNumber)3L), FixedPointNumber.Zero, FixedPointNumber.MaxValue, null, null, Damage.Modifiers.None, null, null);
      Assert.True(goblin.IsDead);
      Assert.True(run.Completed);
    }

    [Fact]
    public void QueuedAbilityRunsOnItsTargetsThroughTheDungeon()
    {
      var sim = NewSim();
      var dsim = new DungeonSim { ProtoData = sim.ProtoData };
      dsim.Update(new DateTime(2020, 1, 1));
      dsim.Dungeon = new Dungeon(sim.GenerateDungeon(Cave(null), null, new Dictionary<string, object> { { "rand", new EVVONEX.Core.Random(1) } }), dsim);
      dsim.Dungeon.Advance();
      var goblin = (Character)dsim.Dungeon.CurrentRoom.CurrentEncounter.Children.First.Value;
      var hit = new Count();
      var ability = new Ability(new ProtoAbility { Name = "hit", Execute = new ProtoAction { Effects = new List<Effect> { hit } } }, goblin, null);
      ability.Add(null);
      ((EVVONEX.PELMEVEL.RPG.Effects.ExecuteAbilityEffect.Handler)goblin).Execute(ability, new Dictionary<string, object> { { "targets", new[] { goblin } } });
      Assert.Equal(0, hit.N);
      dsim.Update(dsim.Now);
      Assert.Equal(1, hit.N);
    }

    [Fact]
    public void PotentialDungeonListsItsLootWithChances()
    {
      var loot = new RandomTable { Items = new List<RandomItem> { new RandomItem { Name = "gold", Weight = L(3) }, new RandomItem { Name = "gem", Weight = L(1) } } };
      var sim = NewSim();
      var potential = sim.GenerateDungeon(Cave(loot), null, new Dictionary<string, object> { { "potential", true } });
      Assert.Equal(new[] { 75.0, 25.0 }, potential.LootMap.Values.Select(l => Convert.ToDouble(l[RandomItem.CHANCE])));
      var rolled = sim.GenerateDungeon(Cave(loot), null, new Dictionary<string, object> { { "rand", new EVVONEX.Core.Random(1) } });
      Assert.Single(rolled.LootMap);
    }

    [Fact]
    public void RegenGrowsEachIntervalUpToItsCap()
    {
      var sim = NewSim();
      var regen = new ProtoRegen { Name = "stamina", MaxAttrib = L(5), IntervalAttrib = L(TimeSpan.FromMinutes(1)), Initial = L(0) };
      var proto = new ProtoSimObject { Name = "p", Values = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue> { { "stamina", regen } } } };
      var stamina = (Regen)new SimObject(null, proto, null, sim, null).Values["stamina"];
      sim.Update(new DateTime(2020, 1, 1, 10, 2, 30));
      Assert.Equal((FixedPointNumber)2L, stamina.Value);
      sim.Update(new DateTime(2020, 1, 1, 11, 0, 0));
      Assert.Equal((FixedPointNumber)5L, stamina.Value);
    }
  }
}
