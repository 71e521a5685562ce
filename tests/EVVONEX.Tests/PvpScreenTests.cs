using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class PvpScreenTests
  {
    static RPGSim StartGame(params ProtoCommand[] commands)
    {
      // The shipped data (its strings and script functions among it), with the test's commands.
      RPGData.LoadedData = Core.Serialization.BFDeserializer.Deserialize<RPGData>(SerializableTypes.Instance, Resources.Load<TextAsset>("ProtoData").bytes);
      foreach (var c in commands) RPGData.LoadedData.RPGSimCommands[c.Name] = c;
      var sim = new RPGSim();
      new Player(new ProtoPlayer { Name = "player", UX = new ProtoUX { Name = "player", Values = new ProtoValueCollection() } }, sim);
      var functions = new ValueCollection(); // the data's functions, as the start gives them to its sim
      functions.Initialize(RPGData.LoadedData.GlobalFunctions, sim.Context, sim);
      sim.Context.Import(functions);
      Hammer.Hammer.StartGame(sim);
      return sim;
    }

    static ScriptFunction F(Delegate d) => ScriptFunction.Create(d.Target, d.Method);
    static void Frames(int n) { for (int i = 0; i < n; i++) PlayerLoop.RunFrame(); }

    class Count : Effect
    {
      public int N;
      public override void Execute(IScriptInspectable context_) => N++;
    }

    // Opponents: a banner per opponent with its name; Scout opens the scout dialog; Refresh (after clearing the
    // list) runs the refresh command; out of raid tickets, the refill button shows and runs the refill command.
    [Fact]
    public void ChoosePvPScoutsAndRefreshesOpponents()
    {
      var refresh = new Count();
      var refill = new Count();
      var sim = StartGame(new ProtoCommand { Name = "refresh_pvp_opponents", Effects = new List<Effect> { refresh } }, new ProtoCommand { Name = "refill_pvp_raids", Effects = new List<Effect> { refill } });
      var tickets = new VarValue<int>(3);
      sim.Player.Values.Add("raid_tickets", tickets);
      sim.Player.Values.Add("trophies", new VarValue<int>(9)); // the shipped screen's league widgets read the league and trophies
      sim.Player.Values.Add("pvp_season", new Getter(() => new Dictionary<string, object> { { "division", 0 },
        { "rewards", new Dictionary<string, object> { { "attack_gold", 50 }, { "attack_honor", 1 } } }, { "get_attack_trophies", F((Func<int, int>)(i => 10 - i)) } }));
      var opponent = new RPGSim.PVPDungeonInfo { Name = "Rival", Rank = 4, Rooms = new List<RPGSim.PVPDungeonRoomInfo> { new RPGSim.PVPDungeonRoomInfo() } };
      var dialog = UIManager.Instance.PushDialog<ChoosePvPDungeon>(new ChoosePvPDungeon.SetupState { Opponents = new List<RPGSim.PVPDungeonInfo> { opponent }, OnSelect = o => { } });
      Frames(2);
      var screen = dfGUIManager.RenderText();
      Assert.True(dfGUIManager.Find("ChoosePvPDungeon/OpponentPanel/OpponentBanner(Clone)/ScoutButton").DoClick());
      Frames(1);
      var scout = UIManager.Instance.TopDialog;
      UIManager.Instance.PopDialog(scout);
      Frames(1);
      Assert.True(dfGUIManager.Find("ChoosePvPDungeon/RefreshOpponents").DoClick());
      Hammer.Hammer.UX.Update();
      Frames(1);
      var after = dfGUIManager.RenderText();
      tickets.Set(0);
      Assert.True(dfGUIManager.Find("ChoosePvPDungeon/RefreshRaidTickets").DoClick());
      Hammer.Hammer.UX.Update();
      UIManager.Instance.PopDialog(dialog);
      Frames(1);

      Assert.Contains("OpponentName (dfLabel) \"Rival\"", screen);
      Assert.Contains("TrophyLabel (dfLabel) \"+10\"", screen);
      Assert.IsType<ScoutPvPDungeonDialog>(scout);
      Assert.Equal(1, refresh.N);
      Assert.DoesNotContain("Rival", after);
      Assert.DoesNotContain("RefreshRaidTickets", after);
      Assert.Equal(1, refill.N);
    }

    // PvP results from the "pvp_results" effect: 2 trophies lift 9 to 11, past Silver's 10, so the rank-up shows the
    // reward; taps hurry the steps; the last tap releases the effect's wait.
    [Fact]
    public void PvPResultsCountTrophiesAndShowTheRankUpReward()
    {
      var sim = StartGame();
      var season = new Dictionary<string, object> { { "tournament", "league" }, { "trophies", (Core.Math.FixedPointNumber)9 } };
      sim.Player.Values.Add("pvp_season", new Getter(() => season));
      RPGData.LoadedData.PvpTournaments = new Dictionary<string, ProtoTournament> { { "league", new ProtoTournament { Divisions = new List<ProtoDivision> { new ProtoDivision {
        Ranks = new List<ProtoDivisionRank> { new ProtoDivisionRank { FriendlyName = new Core.Localization.LocalizedString("Bronze") },
          new ProtoDivisionRank { FriendlyName = new Core.Localization.LocalizedString("Silver"), Trophies = (Core.Math.FixedPointNumber)10 } } } } } } };
      var tasks = new SerialTaskScheduler(new EffectTests.Clock());
      new PVPResultsEffect { PVPLoot = new LiteralExpression(new[] { new Dictionary<string, object> { { "type", "gold" }, { "name", "Gold" }, { "value", 100 } } }),
        Dungeon = new LiteralExpression(null), DeltaTrophies = new LiteralExpression(2) }.Execute(new Core.BFScript.Context(new Dictionary<string, object> { { "task_manager", tasks } }));
      var screens = new List<string>();
      for (int i = 0; i < 12; i++)
      {
        Frames(1);
        dfGUIManager.Find("PVPResultsDialog").DoClick();
        screens.Add(dfGUIManager.RenderText());
      }
      tasks.Update();
      var left = tasks.Count;
      UIManager.Instance.PopDialog(UIManager.Instance.TopDialog);
      Frames(1);
      Assert.Contains("TrophiesValue (dfLabel) \"11\"", screens[11]);
      Assert.Contains("PlayerRankTitle (dfLabel) \"Silver\"", screens[11]);
      Assert.Contains("RankUpLabel (dfLabel) \"Rank up!\"", screens[11]);
      Assert.Contains("NameLabel (dfLabel) \"Gold\"", screens[11]);
      Assert.Equal(0, left);
    }

    // A tip from the "popup" effect: its box shows the text; OK slides it out
    // and closes it.
    [Fact]
    public void TutorialPopupShowsItsTipAndClosesOnOk()
    {
      StartGame();
      new PopupEffect { Title = new LiteralExpression("Tip"), Text = new LiteralExpression("Tap the chest") }.Execute(new Core.BFScript.Context());
      Frames(2);
      var screen = dfGUIManager.RenderText();
      Assert.True(dfGUIManager.Find("TutorialPopUp/Button").DoClick());
      Frames(12);
      Assert.Contains("Text (dfLabel) \"Tap the chest\"", screen);
      Assert.Null(dfGUIManager.Find("TutorialPopUp"));
    }

    // Renaming the player: the wide input box clips the typed name to 20 letters; Enter runs "change_name" with it.
    [Fact]
    public void WideInputClipsTheNameAndRunsTheRename()
    {
      var rename = new Count();
      StartGame(new ProtoCommand { Name = "change_name", Effects = new List<Effect> { rename } });
      string accepted = null;
      Hammer.Hammer.ChangePlayerName("Your name", n => accepted = n);
      Frames(1);
      ((dfTextbox)dfGUIManager.Find("GenericInputDialogWide/TextBox")).EnterText("Bartholomew the Brave");
      Hammer.Hammer.UX.Update();
      Frames(1);
      Assert.Equal("Bartholomew the Brav", accepted);
      Assert.Equal(1, rename.N);
      Assert.Null(dfGUIManager.Find("GenericInputDialogWide"));
    }

    // Toasts built from the data's widgets: an achievement's (message, its title param) and a hero token's (the
    // hero's name), which the "token_toaster" effect removes after its duration; an achievement card fills from the
    // achievement's script values and hands a tap to its callback.
    [Fact]
    public void AchievementToastsAndCardShowTheAchievement()
    {
      var sim = StartGame();
      foreach (var name in new[] { "AchievementToaster", "TokenToaster", "AchievementView" }) // their panels, which the placeholders lack
        if (Resources.Load<GameObject>("UI/Prefabs/" + name).GetComponent<dfPanel>() == null) Resources.Load<GameObject>("UI/Prefabs/" + name).AddComponent<dfPanel>();
      var icon = Resources.Load<TokenToaster>("UI/Prefabs/TokenToaster").CharacterIcon;
      if (icon.NameLabel == null) (icon.NameLabel = new GameObject("NameLabel", typeof(dfLabel)).GetComponent<dfLabel>()).transform.SetParent(icon.transform, false);
      var values = new Dictionary<string, IProtoValue>();
      foreach (var (key, v) in new (string, object)[] { ("title_string", "First Blood"), ("objective_string", "Win a raid"), ("progress_string", "0/1"),
        ("progress_percentage", 0f), ("achievement_points", 10), ("display_image", "Achievement_Sword"), ("display_proto", null) })
        values[key] = new ProtoFunc { Name = key, Exp = new LiteralExpression(v) };
      var achievement = new ProtoAchievement { Name = "first_blood", Params = new Dictionary<string, Expression> { { "title", new LiteralExpression("First Blood") } },
        Values = new ProtoValueCollection { Values = values } };
      RPGData.LoadedData.Controls = new Dictionary<string, ProtoControl> { { "token_toaster", new ProtoWidget { Prefab = new LiteralExpression("UI/Prefabs/TokenToaster"), Params = new Dictionary<string, Expression> { { "rpg_char", new PropertyExpression("rpg_char") } } } } };
      new ProtoWidget { Prefab = new LiteralExpression("UI/Prefabs/AchievementToaster"), Params = new Dictionary<string, Expression> {
        { "achievement", new LiteralExpression(achievement) }, { "message", new LiteralExpression("Achievement unlocked") } } }.Instantiate(dfGUIManager.Default, new Core.BFScript.Context(), null);
      var hero = new RPGCharacter(new ProtoRPGCharacter { Name = "knight", PromotionStages = new List<ProtoPromotionStage> { new ProtoPromotionStage { Skins = new Dictionary<string, ProtoCharacter> {
        { "base", new ProtoCharacter { Name = "knight", UX = new ProtoUX { Name = "knight", FriendlyName = new Core.Localization.LocalizedString("Sir Knight") } } } } } } }, sim.Player);
      new TokenToasterEffect { Character = new LiteralExpression(hero), Duration = new LiteralExpression(TimeSpan.FromSeconds(0.5)) }.Execute(new Core.BFScript.Context());
      var screen = dfGUIManager.RenderText();
      Frames(20);
      var after = dfGUIManager.RenderText();
      UnityEngine.Object.Destroy(dfGUIManager.Find("AchievementToaster(Clone)").gameObject);
      var slotPrefab = Resources.Load<AchievementView>("UI/Prefabs/AchievementView");
      if (slotPrefab.AtlasSprite.Atlas == null) slotPrefab.AtlasSprite.Atlas = slotPrefab.gameObject.AddComponent<dfAtlas>(); // the UI atlas
      var slot = UnityEngine.Object.Instantiate(slotPrefab);
      AchievementView tapped = null;
      slot.Setup(achievement, null, v => tapped = v);
      Frames(1);
      var card = dfGUIManager.RenderText();
      slot.GetComponent<dfPanel>().DoClick();
      UnityEngine.Object.Destroy(slot.gameObject);
      Frames(1);
      Assert.Contains("  AchievementNameLabel (dfLabel) \"First Blood\"", screen);
      Assert.Contains("  TitleLabel (dfLabel) \"Achievement unlocked\"", screen);
      Assert.Contains("    NameLabel (dfLabel) \"Sir Knight\"", screen);
      Assert.DoesNotContain("TokenToaster", after);
      Assert.Contains("  Title (dfLabel) \"First Blood\"", card);
      Assert.Contains("  ProgressLabel (dfLabel) \"0/1\"", card);
      Assert.Same(slot, tapped);
    }

    // The player's own dungeon: "my dungeon" loads room 0's scene (a layout the placeholder lacks), puts the chest
    // at the room's chest spot and the team's defender at its post in the room, and fades the room in.
    [Fact]
    public void MyDungeonRoomShowsTheChestAndDefenders()
    {
      var sim = StartGame();
      var room = new ProtoDungeonRoom { Name = "room", UX = new ProtoUX { Name = "room", Camera = new ProtoCameraTransform(), Lights = new Dictionary<string, ProtoLight>() } };
      sim.ProtoData.DungeonRooms = new Dictionary<string, ProtoDungeonRoom> { { "DefaultRoom", room }, { "DefaultRoom_dungeon01", room } };
      var scene = Resources.Load<GameObject>("Rooms/MyRoom");
      if (scene.transform.childCount == 0)
      {
        var spawns = new GameObject("SpawnPoints").transform;
        spawns.SetParent(scene.transform, false);
        new GameObject("RoomCenter").transform.SetParent(spawns, false);
        var spot = new GameObject("TreasureChest").transform;
        spot.SetParent(spawns, false);
        spot.localPosition = new Vector3(3, 0, 2);
        var formation = new GameObject("HomeRoom_Formation").transform;
        formation.SetParent(spawns, false);
        var post = new GameObject("Post").transform;
        post.SetParent(formation, false);
        post.localPosition = new Vector3(-1, 0, 4);
      }
      var camera = new GameObject("Camera", typeof(Camera)); // the scene's camera
      camera.tag = "MainCamera";
      var dungeon = sim.RPGDungeon = new PELMEVEL.Sim.SimObject(null, new ProtoSimObject { Name = "my_dungeon" }, sim.Player, sim);
      var chest = new ProtoCharacter { Name = "chest", UX = new ProtoUX { Name = "chest", Model = new ProtoModel { Prefab = "Models/Chest" } } };
      dungeon.Values.Add("proto_chest", new Getter(() => chest));
      var room0 = new PELMEVEL.Sim.SimObject(null, new ProtoSimObject { Name = "room0" }, dungeon, sim);
      room0.Values.Add("prefab", new Getter(() => "Rooms/MyRoom"));
      room0.Values.Add("team", new ListValue(new List<int> { 5 }));
      sim.ProtoData.BattleFormations = new Dictionary<string, ProtoBattleFormation> { { "my_dungeon_formation", new ProtoBattleFormation { Formations = new List<ProtoFormation> { new ProtoFormation() } } } };
      new RPGCharacter(new ProtoRPGCharacter { Name = "knight", ProtoID = 5, PromotionStages = new List<ProtoPromotionStage> { new ProtoPromotionStage { Skins = new Dictionary<string, ProtoCharacter> {
        { "base", new ProtoCharacter { Name = "knight", UX = new ProtoUX { Name = "knight", Model = new ProtoModel { Prefab = "Models/Knight" } } } } } } } }, sim.Player);
      UIManager.Instance.GoToMyDungeon();
      for (int i = 0; i < 10; i++) { Unity.AssetManager.Update(); Frames(1); Unity.AssetManager.LateUpdate(); } // the host pumps the loads
      var chestGo = GameObject.Find("Chest(Clone)");
      var knight = GameObject.Find("Knight(Clone)");
      var dim = dfGUIManager.Find("RPGDungeonRoomView/Dim").Opacity;
      var chestAt = chestGo.transform.position;
      var knightAt = knight.transform.position;
      var knightIn = knight.transform.parent.name;
      UIManager.Instance.PopDialog(UIManager.Instance.TopDialog);
      UnityEngine.Object.Destroy(camera);
      Frames(1);
      Assert.Equal(new Vector3(3, 0, 2), chestAt);
      Assert.Equal(new Vector3(-1, 0, 4), knightAt);
      Assert.Equal("MyRoom(Clone)", knightIn);
      Assert.Equal(0f, dim);
    }
  }
}
