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
using static EVVONEX.Tests.TestGame;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class PvpScreenTests
  {
    // The shipped data (its strings and script functions among it), with the test's commands.
    static RPGSim StartGame(params ProtoCommand[] commands)
    {
      return TestGame.StartGame(before: sim => { foreach (var c in commands) RPGData.LoadedData.RPGSimCommands[c.Name] = c; });
    }

    static ScriptFunction F(Delegate d) => ScriptFunction.Create(d.Target, d.Method);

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
  }
}
