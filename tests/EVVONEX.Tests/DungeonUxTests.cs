using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using Xunit;
using UnityEngine;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class DungeonUxTests
  {
    static Expression L(object v) => new LiteralExpression(v);
    static ProtoUX Room(string name) { var ux = Ux(name); ux.Model.Prefab = "Models/DungeonRoom"; return ux; } // the shipped room model
    static ProtoUX Ux(string name) => new ProtoUX { Name = name, Values = new ProtoValueCollection(), Model = new ProtoModel { Prefab = "Models/" + name } };

    // A started game running a one-goblin dungeon (health 5) under its HUD.
    static Character StartDungeon()
    {
      var sim = TestGame.StartGame(new RPGData(), boot: true);
      var goblin = new ProtoCharacter { Name = "goblin", UX = Ux("goblin"), Values = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue> { { "health", new ProtoFixValue { Name = "health", Value = L(5) } } } } };
      var fight = new ProtoEncounter { Name = "fight", Tables = new Dictionary<string, RandomItem> { { "enemies", new RandomTable { Items = new List<RandomItem> { new RandomItem { Proto = goblin } } } } } };
      var cave = new ProtoDungeon { Name = "cave", UX = Ux("cave"), Encounters = new List<ProtoEncounter> { fight }, Rooms = new List<ProtoDungeonRoom> { new ProtoDungeonRoom { Name = "hall", UX = Room("hall") }, new ProtoDungeonRoom { Name = "exit", UX = Room("exit"), Encounters = new List<ProtoObject>() } } };
      var dsim = new DungeonSim { ProtoData = sim.ProtoData };
      dsim.Update(new DateTime(2020, 1, 1));
      new EventAction(dsim, (scopes, e) => EVVONEX.Hammer.Hammer.UX.Manager.Queue(e, scopes)).Subscribe(); // heard by the UX as RPGUX hears the runs it starts
      dsim.Dungeon = new Dungeon(sim.GenerateDungeon(cave, null, new Dictionary<string, object> { { "rand", new EVVONEX.Core.Random(1) } }), dsim);
      dsim.Dungeon.Advance();
      UIManager.Instance.PushDialog<DungeonHUD>();
      PlayerLoop.RunFrame();
      EVVONEX.Hammer.Hammer.UX.Dungeon = new DungeonUX(EVVONEX.Hammer.Hammer.UX.Manager, dsim.Dungeon);
      return (Character)dsim.Dungeon.CurrentRoom.CurrentEncounter.Children.First.Value;
    }

    // Job 21: a character's twin gets its status bar in the HUD, follows its health, and unlinks the bar when destroyed.
    [Fact]
    public void CharacterTwinFollowsHealthAndLinksItsStatusBar()
    {
      var goblin = StartDungeon();
      var ux = new CharacterUX(goblin, EVVONEX.Hammer.Hammer.UX.Manager);
      TestGame.Frames(3);
      goblin.ApplyDamage(new Damage((FixedPointNumber)3L), FixedPointNumber.Zero, FixedPointNumber.MaxValue, null, null, Damage.Modifiers.None, null, null);
      PlayerLoop.RunFrame();
      var health = Convert.ToDouble(ux.ScriptGet("health").UnwrapGettable());
      var bar = ux.StatusUI;
      var linked = bar.Character;
      var twin = EVVONEX.Hammer.Hammer.UX.Manager.GetUXForSim(goblin);
      ux.Destroy();
      PlayerLoop.RunFrame();
      TestGame.End();

      Assert.Same(ux, twin);
      Assert.Same(ux, linked);
      Assert.Null(bar.Character);
      Assert.Equal(2.0, health);
    }

    // Job 21: a room's twin measures its entrance and exit from its model's anchors, shows the room's encounter, and
    // drops it on the UX frame after the encounter finishes (its enemy killed).
    [Fact]
    public void RoomTwinMeasuresAnchorsAndDropsFinishedEncounter()
    {
      var goblin = StartDungeon();
      var room = (DungeonRoom)goblin.Parent.Parent;
      var ux = new DungeonRoomUX(EVVONEX.Hammer.Hammer.UX.Dungeon, Room("hall"), null);
      TestGame.Frames(3);
      ux.SetDungeonRoom(room, true);
      var shown = ux.Encounter?.SimObject;
      var fight = room.CurrentEncounter;
      goblin.ApplyDamage(new Damage((FixedPointNumber)5L), FixedPointNumber.Zero, FixedPointNumber.MaxValue, null, null, Damage.Modifiers.None, null, null);
      EVVONEX.Hammer.Hammer.UX.Manager.Update();
      PlayerLoop.RunFrame();
      var left = ux.Encounter;
      ux.Destroy();
      TestGame.End();

      Assert.Equal(new Vector3(4, 0, 0), ux.EntranceOffset);
      Assert.Equal(new Vector3(6, 0, 0), ux.ExitOffset);
      Assert.NotNull(shown);
      Assert.Same(fight, shown);
      Assert.Null(left);
    }

    // Job 19: a power card set up before it starts shows its ability's name and description in its tooltip once started.
    [Fact]
    public void PowerCardFillsItsTooltipWhenStarted()
    {
      StartDungeon();
      var card = UnityEngine.Object.Instantiate(Resources.Load<CharacterCardPower>("UI/Prefabs/CharacterCardPower"));
      var ux = Ux("slash");
      ux.FriendlyName = new EVVONEX.Core.Localization.LocalizedString("Slash");
      card.Init(new ProtoAbility { Name = "slash", UX = ux });
      var before = card.ToolTip.Title;
      PlayerLoop.RunFrame();
      var title = card.ToolTip.Title;
      var text = card.ToolTip.Text;
      UnityEngine.Object.Destroy(card.gameObject);
      TestGame.End();

      Assert.Null(before);
      Assert.Equal("Slash", title);
      Assert.Equal("", text);
    }

    // Job 19: an enemy's hero tooltip shows its name, its hint as the description and its portrait (not its token).
    [Fact]
    public void EnemyTooltipShowsNameHintAndPortrait()
    {
      StartDungeon();
      var ux = Ux("orc");
      ux.FriendlyName = new EVVONEX.Core.Localization.LocalizedString("Orc");
      var orc = new ProtoCharacter { Name = "orc", UX = ux, EnemyHint = new EVVONEX.Core.Localization.LocalizedString("Hits hard"), Tags = new EVVONEX.Core.TagCollection(), Values = new ProtoValueCollection() };
      Func<object, string> element = c => "fire"; // the data's script function
      EVVONEX.Hammer.Hammer.UX.Context.Set("element_name", ScriptFunction.Create(element.Target, element.Method));
      var tip = UnityEngine.Object.Instantiate(Resources.Load<RPGHeroTooltip>("UI/Prefabs/RPGHeroTooltip"));
      tip.Init(new RPGHeroTooltipData { ProtoChar = orc, TooltipType = RPGHeroTooltip.TooltipType.CharacterEnemy });
      PlayerLoop.RunFrame();
      var shown = new[] { tip.Name.Text, tip.Description.Text };
      var portrait = tip.CharacterIcon.GetComponent<dfControl>().IsVisible && !tip.CharacterToken.GetComponent<dfControl>().IsVisible;
      UnityEngine.Object.Destroy(tip.gameObject);
      TestGame.End();

      Assert.Equal(new[] { "Orc", "Hits hard" }, shown);
      Assert.True(portrait);
    }
  }
}
