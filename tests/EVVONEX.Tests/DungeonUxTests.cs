using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.PELMEVEL.RPG;
using Xunit;
using UnityEngine;

namespace EVVONEX.Tests
{
  // The twins of a run and of the own dungeon as a user reaches them: the start on the game server's stand-in, the shipped data and views.
  [Collection("frame loop")]
  public class DungeonUxTests
  {
    // The town, then PVE and the map's Dark Forest; frame runs each frame of the run until it is over (the reward's box).
    static void RunForest(Action<CharacterUX> frame)
    {
      using var server = new GameServer.LocalGameServer();
      var root = TestGame.StartTown(server);
      Assert.True(dfGUIManager.Find("TownDialogAlt/PVEButton").DoClick());
      TestGame.RunFramesUntil(() => dfGUIManager.Find("WorldMapDialog/ItemsPanel/forest") != null);
      Assert.True(dfGUIManager.Find("WorldMapDialog/ItemsPanel/forest").DoClick());
      TestGame.RunFramesUntil(() =>
      {
        var knight = EVVONEX.Hammer.Hammer.UX.DungeonSim?.Dungeon.Children.OfType<Character>().FirstOrDefault();
        if (knight != null && EVVONEX.Hammer.Hammer.UX.Manager.GetUXForSim(knight) is CharacterUX twin) frame(twin);
        return UIManager.Instance.TopDialog is MessageBox;
      });
      TestGame.End(root);
    }

    // The knight's strike plays on its twin (its begin_strike_ux in the data): the attack clip of its
    // model's Animation, the hit's particles at the twin and the strike's sound; the room's twin measures its entrance
    // and exit from its model's anchors (Models/DungeonRoom.layout).
    [Fact]
    public void AFightersStrikePlaysItsAnimationEffectAndSound()
    {
      bool attack = false, particles = false, sound = false;
      var before = AudioController.Playing.ToList();
      var offsets = new List<Vector3>();
      RunForest(twin =>
      {
        if (EVVONEX.Hammer.Hammer.UX.Manager.GetUXForSim(EVVONEX.Hammer.Hammer.UX.DungeonSim.Dungeon.CurrentRoom) is DungeonRoomUX room) offsets.Add(room.ExitOffset - room.EntranceOffset);
        attack |= twin.Model != null && twin.Model.GetComponent<Animation>().IsPlaying("attack");
        particles |= twin.GameObject != null && twin.GameObject.GetComponentsInChildren<ParticleSystem>().Any(p => p.name == "Hit(Clone)" && p.isPlaying);
        sound |= AudioController.Playing.Except(before).Any(s => s.audioID == "strike");
      });

      Assert.True(attack);
      Assert.True(particles);
      Assert.True(sound);
      Assert.Contains(new Vector3(2, 0, 0), offsets);
    }

    // An ended action's twin is removed by the data's remove (end_action_ux) while its fighter fights on.
    [Fact]
    public void AnEndedActionsTwinIsRemoved()
    {
      var actions = new List<ActionUX>();
      var removed = false;
      RunForest(twin =>
      {
        actions.AddRange(twin.Abilities.SelectMany(a => a.Children).OfType<ActionUX>().Except(actions));
        removed |= !twin.Destroyed && actions.Any(a => a.Destroyed && !twin.Abilities.Any(b => b.Children.Contains(a)));
      });

      Assert.NotEmpty(actions);
      Assert.True(removed);
    }

    // My Dungeon's defenders play their spawn as they stand in the room (RPGDungeonRoomView's
    // defender_spawned, in the data).
    [Fact]
    public void MyDungeonsDefendersPlayTheirSpawn()
    {
      using var server = new GameServer.LocalGameServer();
      var root = TestGame.StartTown(server);
      var before = AudioController.Playing.ToList();
      Assert.True(dfGUIManager.Find("TownDialogAlt/MyDungeonButton").DoClick());
      TestGame.RunFramesUntil(() => AudioController.Playing.Except(before).Count(s => s.audioID == "defender_spawned") == 2);
      TestGame.End(root);
    }
  }
}
