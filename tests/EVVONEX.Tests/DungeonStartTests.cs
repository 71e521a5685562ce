using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.Sim;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  // Dungeon runs, the own dungeon and their twins as a user reaches them: the start, on the game server's stand-in, on the shipped data and views.
  [Collection("frame loop")]
  public class DungeonStartTests
  {
    static GameServer.LocalGameServer server;

    static GameObject StartTown()
    {
      server = new GameServer.LocalGameServer();
      var root = TestGame.StartTown(server);
      TestGame.RunFramesUntil(() => dfGUIManager.Find("TownDialogAlt/PVEButton") != null);
      return root;
    }

    static void End(GameObject root)
    {
      TestGame.End(root);
      server.Dispose();
    }

    // PVE, then the map's Dark Forest: its rooms run one after the other, each room's fight rolled from its table;
    // the knight's strikes and the enemies' blows wear health down, the last enemy dies and the end pays the reward and
    // each drop of the rolled loot (the Fire Larva: 6 -> 7), whose id (its place in the loot) the run claims.
    [Fact]
    public void AMapEntryRunsItsDungeonRoomByRoomToItsReward()
    {
      var root = StartTown();
      var before = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<long>("gold");
      Dungeon run = null;
      Assert.True(dfGUIManager.Find("TownDialogAlt/PVEButton").DoClick());
      TestGame.RunFramesUntil(() => dfGUIManager.Find("WorldMapDialog/ItemsPanel/forest") != null);
      Assert.True(dfGUIManager.Find("WorldMapDialog/ItemsPanel/forest").DoClick());
      var rooms = new List<string>();
      var screens = new List<string>();
      TestGame.RunFramesUntil(() =>
      {
        run = run ?? EVVONEX.Hammer.Hammer.UX.DungeonSim?.Dungeon;
        var room = EVVONEX.Hammer.Hammer.UX.DungeonSim?.Dungeon.CurrentRoom;
        if (room != null && !rooms.Contains(room.Proto.Name)) rooms.Add(room.Proto.Name);
        screens.Add(dfGUIManager.RenderText());
        return dfGUIManager.Find("MessageBox/MessageLabel") != null;
      });
      var result = dfGUIManager.RenderText();
      var gold = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<long>("gold");
      var over = EVVONEX.Hammer.Hammer.UX.DungeonSim == null && EVVONEX.Hammer.Hammer.UX.Dungeon == null;
      var larvae = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<object>("evos").ScriptGetAs("fire_larva", 0);
      End(root);

      Assert.Equal(new[] { "forest_path", "forest_den" }, rooms);
      Assert.Contains(screens, s => s.Contains("NameLabel (dfLabel) \"Knight\"") && (s.Contains("\"Wolf\"") || s.Contains("\"Goblin\"")));
      Assert.Contains(screens, s => s.Contains("NameLabel (dfLabel) \"Orc\"") && s.Contains("HealthBar (dfProgressBar) = 0.33"));
      Assert.Contains("MessageLabel (dfLabel) \"Dark Forest cleared: +50 gold, Fire Larva\"", result);
      Assert.Equal(before + 50L, gold);
      Assert.Equal(7, larvae);
      Assert.Equal(new[] { 0 }, run.ClaimedLootIDs);
      Assert.True(over);
    }

    // The run's twins come from the sim's events: the dungeon's, each room's and each fighter's; an ability the sim
    // performs plays on its twin as an ActionUX that the sim's begin_action and end_action start and end.
    [Fact]
    public void TheRunsTwinsAndActionsFollowTheSim()
    {
      var root = StartTown();
      var manager = EVVONEX.Hammer.Hammer.UX.Manager;
      var heard = new List<string>();
      new EventAction(manager, (scopes, e) => heard.Add(e.Names[1])).Subscribe("begin_action_ux");
      new EventAction(manager, (scopes, e) => heard.Add(e.Names[1])).Subscribe("end_action_ux");
      EVVONEX.Hammer.Hammer.UX.StartDungeon((ProtoDungeon)RPGData.LoadedData.ProtoSimObjects[3301]);
      var twins = new List<UXObject>();
      TestGame.RunFramesUntil(() =>
      {
        var run = EVVONEX.Hammer.Hammer.UX.DungeonSim?.Dungeon;
        if (run != null) twins.AddRange(new SimObject[] { run, run.CurrentRoom }.Concat(run.Children.OfType<Character>()).Concat(run.CurrentRoom?.CurrentEncounter?.Children.OfType<Character>() ?? new Character[0])
          .Select(manager.GetUXForSim).Where(t => t != null && !twins.Contains(t)));
        return UIManager.Instance.TopDialog is MessageBox;
      });
      End(root);

      Assert.Single(twins.OfType<DungeonUX>());
      Assert.Equal(2, twins.OfType<DungeonRoomUX>().Count());
      Assert.Contains(twins.OfType<CharacterUX>(), t => t.Character.Proto.Name == "knight");
      Assert.Contains(twins.OfType<CharacterUX>(), t => t.Character.Proto.Name == "orc");
      Assert.Contains("begin_strike_ux", heard);
      Assert.True(heard.IndexOf("end_strike_ux") > heard.IndexOf("begin_strike_ux"));
    }

    // My Dungeon: the new game's own dungeon shows its chest and the player's two defenders in its room.
    [Fact]
    public void MyDungeonShowsTheChestAndTheDefenders()
    {
      var root = StartTown();
      Assert.True(dfGUIManager.Find("TownDialogAlt/MyDungeonButton").DoClick());
      TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is RPGDungeonRoomView view && view.ScriptGetAs<ScriptableUXObject>("chest") != null);
      var shown = (RPGDungeonRoomView)UIManager.Instance.TopDialog;
      var chest = shown.ScriptGetAs<ScriptableUXObject>("chest");
      var defenders = shown.ScriptGetAs<IEnumerable<ScriptableUXObject>>("characters").Select(c => c.Params.GetOrDefaultAs<int>("rpg_char_id")).ToList();
      End(root);

      Assert.Equal("chest", chest.Proto.Name);
      Assert.Equal(new[] { 3501, 3502 }, defenders);
    }

    // My Dungeon -> Raid -> Refresh -> the first opponent (Shade) scouted -> Attack: the screens on the way, and the enemies
    // the arena's battle fights, until the results show.
    static (string listed, string scouted, HashSet<string> fought) RaidToResults()
    {
      Assert.True(dfGUIManager.Find("TownDialogAlt/MyDungeonButton").DoClick());
      TestGame.RunFramesUntil(() => dfGUIManager.Find("RPGDungeonRoomView/RaidButton") != null);
      Assert.True(dfGUIManager.Find("RPGDungeonRoomView/RaidButton").DoClick());
      TestGame.RunFramesUntil(() => dfGUIManager.Find("ChoosePvPDungeon/OpponentPanel/OpponentBanner(Clone)/ScoutButton") != null
        && dfGUIManager.Find("ChoosePvPDungeon/LeagueProgress/Trophies") != null);
      var listed = dfGUIManager.RenderText();
      Assert.True(dfGUIManager.Find("ChoosePvPDungeon/RefreshOpponents").DoClick());
      TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("\"Shade\""));
      Assert.True(dfGUIManager.Find("ChoosePvPDungeon/OpponentPanel/OpponentBanner(Clone)/ScoutButton").DoClick());
      TestGame.RunFramesUntil(() => dfGUIManager.Find("ScoutPvPDungeonDialog/ItemsPanel/AttackButton") != null);
      var scouted = dfGUIManager.RenderText();
      Assert.True(dfGUIManager.Find("ScoutPvPDungeonDialog/ItemsPanel/AttackButton").DoClick());
      var fought = new HashSet<string>();
      TestGame.RunFramesUntil(() =>
      {
        foreach (var enemy in EVVONEX.Hammer.Hammer.UX.DungeonSim?.Dungeon.CurrentRoom?.CurrentEncounter?.Children.OfType<Character>() ?? new Character[0]) fought.Add(enemy.Proto.Name);
        return dfGUIManager.Find("PVPResultsDialog") != null;
      });
      return (listed, scouted, fought);
    }

    // PvP from My Dungeon's Raid button: the opponents listed under the league widgets (the season's icon and numeral
    // for the player's league, the trophies to the next rank), each with its defenders' power and the trophies it pays; a
    // refresh brings the other set, the first (+3) is scouted and attacked: its defenders are fought, the win pays its
    // trophies and gold, and the results count the trophies up to Silver with the reward; their last tap closes them and
    // frees the sim's queue.
    [Fact]
    public void ARaidFromMyDungeonScoutsBattlesAndShowsTheTrophies()
    {
      var root = StartTown();
      var gold = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<long>("gold");
      var (listed, scouted, fought) = RaidToResults();
      string results = null;
      TestGame.RunFramesUntil(() => // a tap a frame, until the last one closes the results
      {
        var dialog = dfGUIManager.Find("PVPResultsDialog");
        if (dialog == null) return true;
        results = dfGUIManager.RenderText();
        dialog.DoClick();
        return false;
      });
      TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.Tasks.Count == 0);
      var tickets = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<long>("raid_tickets");
      var trophies = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<long>("trophies");
      gold = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<long>("gold") - gold;
      End(root);

      Assert.Contains("OpponentName (dfLabel) \"Rival\"", listed);
      Assert.Contains("PowerLabel (dfLabel) \"100\"", listed);
      Assert.Contains("AtlasSprite (dfSprite) [League_1]", listed);
      Assert.Contains("Text (dfLabel) \"I\"", listed);
      Assert.Contains("Trophies (dfLabel) \"9 / 10 trophies\"", listed);
      Assert.Contains("TitleLabel (dfLabel) \"Shade\"", scouted);
      Assert.Contains("Trophies (dfButton) \"3\"", scouted);
      Assert.Equal(new HashSet<string> { "wolf", "goblin" }, fought);
      Assert.Equal(12L, trophies);
      Assert.Equal(30L, gold);
      Assert.Contains("TrophiesValue (dfLabel) \"12\"", results);
      Assert.Contains("PlayerRankTitle (dfLabel) \"Silver\"", results);
      Assert.Contains("NameLabel (dfLabel) \"Gold\"", results);
      Assert.Equal(2L, tickets);
    }

    // The raid's results closed with back before their last tap: the dialog goes and releases its wait task, so the sim's queue goes on.
    [Fact]
    public void ResultsClosedWithBackReleaseTheirTask()
    {
      var root = StartTown();
      RaidToResults();
      Input.PressKey(KeyCode.Escape);
      PlayerLoop.RunFrame();
      var open = dfGUIManager.Find("PVPResultsDialog") != null;
      TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.Tasks.Count == 0);
      End(root);

      Assert.False(open);
    }

    // Back during the forest run is taken by its HUD: the run stays on screen, the next room's
    // fighter gets its status bar in it, and the end shows its reward.
    [Fact]
    public void BackDuringARunLeavesTheRunOnScreen()
    {
      var root = StartTown();
      TestGame.Click("TownDialogAlt/PVEButton");
      TestGame.Click("WorldMapDialog/ItemsPanel/forest");
      TestGame.Shows("NameLabel (dfLabel) \"Knight\"");
      Input.PressKey(KeyCode.Escape);
      PlayerLoop.RunFrame();
      var hud = dfGUIManager.Find("DungeonHUD") != null;
      TestGame.Shows("NameLabel (dfLabel) \"Orc\"");
      var end = TestGame.Shows("TitleLabel (dfLabel) \"Victory!\"");
      End(root);

      Assert.True(hud);
      Assert.DoesNotContain("DungeonHUD", end);
    }

    // My Dungeon -> Raid: the opponents' banners, shown.
    static string Opponents()
    {
      TestGame.Click("TownDialogAlt/MyDungeonButton");
      TestGame.Click("RPGDungeonRoomView/RaidButton");
      return TestGame.Shows("OpponentName (dfLabel) \"Brute\"");
    }

    // The three raid tickets spent on raids, Scout -> Attack is refused and says why in a
    // message box, as a command button's short cost does; no fight starts.
    [Fact]
    public void AnAttackWithoutARaidTicketSaysWhy()
    {
      var root = StartTown();
      Opponents();
      for (var raid = 0; raid < 4; raid++)
      {
        TestGame.Click("ChoosePvPDungeon/OpponentPanel/OpponentBanner(Clone)/ScoutButton");
        TestGame.Click("ScoutPvPDungeonDialog/ItemsPanel/AttackButton");
        if (raid == 3) break;
        TestGame.RunFramesUntil(() => dfGUIManager.Find("PVPResultsDialog") != null);
        TestGame.RunFramesUntil(() => dfGUIManager.Find("PVPResultsDialog")?.DoClick() == null); // a tap a frame, until the last one closes the results
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.Tasks.Count == 0);
      }
      TestGame.Shows("No raid tickets left.");
      var why = ((dfLabel)dfGUIManager.Find("MessageBox/MessageLabel")).Text;
      var tickets = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<long>("raid_tickets");
      var fight = EVVONEX.Hammer.Hammer.UX.DungeonSim;
      End(root);

      Assert.EndsWith("No raid tickets left.", why);
      Assert.Equal(0L, tickets);
      Assert.Null(fight);
    }

    // Each opponent's banner names its best defender (ChoosePvPDungeon's DefenderPrefab, a
    // CharacterIconBox: portrait and name).
    [Fact]
    public void EachOpponentsBannerNamesItsBestDefender()
    {
      var root = StartTown();
      Opponents();
      var names = new[] { 1, 2 }.Select(n => ((dfLabel)dfGUIManager.Find("ChoosePvPDungeon/OpponentPanel/OpponentBanner(Clone)[" + n + "]/DefenderAnchor/CharacterIconBox(Clone)/NameLabel"))?.Text).ToList();
      End(root);

      Assert.Equal(new[] { "Rival Guard", "Orc" }, names);
    }

    // The dungeons that drop an evo (the player's get_evo_drop_dungeons, which the evos screen lists) come from each loot
    // table's potential: the forest, whose table can drop the larva (at 100%), for the larva; none for the water evo.
    [Fact]
    public void AnEvosDropDungeonsComeFromTheLootTablesPotential()
    {
      var root = StartTown();
      var player = EVVONEX.Hammer.Hammer.Sim.Player;
      var drops = new[] { "fire_larva", "water_evo" }.Select(e => player.ScriptInvoke<List<ProtoDungeon>>("get_evo_drop_dungeons", RPGData.LoadedData.Characters[e]).Select(d => d.Name).ToList()).ToList();
      var potential = new FunctionExpression(new PropertyExpression("proto_data.dungeons.forest.tables.loot.potential")).EvaluateAs<List<Dictionary<string, object>>>(EVVONEX.Hammer.Hammer.Sim.Context);
      End(root);

      Assert.Equal(new[] { "forest" }, drops[0]);
      Assert.Empty(drops[1]);
      Assert.Equal(100.0, potential.Single().GetOrDefaultAs("chance", 0.0));
    }
  }
}
