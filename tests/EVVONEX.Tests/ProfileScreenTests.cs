using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class ProfileScreenTests
  {
    // Hammer's frame: assets arrive, the game runs.
    static void Frames(int n) { for (int i = 0; i < n; i++) { EVVONEX.Unity.AssetManager.Update(); EVVONEX.Hammer.Hammer.UX.Update(); PlayerLoop.RunFrame(); } }

    // A player (id 5) in a started game, with no server behind it.
    static void StartGame()
    {
      RPGData.LoadedData = new RPGData { ProtoSimObjects = new Dictionary<int, ProtoSimObject>(), PlayerRanks = new List<ProtoRank> { new ProtoRank() },
        Strings = new Dictionary<string, LocalizedString> { { "aether_total_quantity", new LocalizedString("{0} Aether") } } };
      var sim = new RPGSim();
      new Player(new ProtoPlayer { Name = "player", UX = new ProtoUX { Name = "player", Values = new ProtoValueCollection() } }, sim) { BFID = 5 };
      EVVONEX.Hammer.Hammer.StartGame(sim);
    }

    // Title select: the list holds "no title" and the titles; a tap selects one, Close hands it to the caller.
    [Fact]
    public void TitleSelectChoosesTheActiveTitle()
    {
      StartGame();
      var t = new ProtoSimObject { Name = "hero_title", UX = new ProtoUX { Name = "hero_title", FriendlyName = new LocalizedString("Hero"), Description = new LocalizedString("A hero") } };
      ProtoSimObject chosen = null;
      var d = UIManager.Instance.PushDialog<TitleSelectDialog>(new TitleSelectDialog.SetupState { TitleChoices = new List<ProtoSimObject> { t }, OnClose = p => chosen = p });
      Frames(1);
      Assert.True(d.ListScroll.Controls[1].DoClick());
      var screen = dfGUIManager.RenderText();
      Assert.True(dfGUIManager.Find("TitleSelectDialog/CloseButton").DoClick());
      Frames(1);

      Assert.Contains("SelectedTitleNameLabel (dfLabel) \"Hero\"", screen);
      Assert.Contains("SelectedTitleDescLabel (dfLabel) \"A hero\"", screen);
      Assert.Same(t, chosen);
      Assert.DoesNotContain("TitleSelectDialog", dfGUIManager.RenderText());
    }

    // Aether conversion: a card per character with excess tier points and the total; Close runs the caller's close.
    [Fact]
    public void AetherConversionListsCardsAndTotal()
    {
      StartGame();
      var skin = new ProtoCharacter { Name = "fire_3", UX = UX("fire_3", "Fire Lord") };
      RPGData.LoadedData.ProtoSimObjects[9] = new ProtoRPGCharacter { Name = "fire", ProtoID = 9, PromotionStages = new List<ProtoPromotionStage> { new ProtoPromotionStage { Skins = new Dictionary<string, ProtoCharacter> { { "base", skin } } } } };
      var prefab = Resources.Load<AetherConversionDialog>("UI/DFDialogs/AetherConversionDialog");
      prefab.AetherConversionCard = Resources.Load<GameObject>("UI/Prefabs/AetherConversionCard");
      prefab.ScrollPanel.Size = prefab.AetherConversionCard.GetComponent<dfControl>().Size = new Vector2(300, 100);
      bool closed = false;
      UIManager.Instance.PushDialog<AetherConversionDialog>(new AetherConversionDialog.SetupState {
        ExcessTierPoints = new Dictionary<int, int[]> { { 9, new[] { 30, 1200 } } }, CloseCallback = () => closed = true });
      Frames(1);
      var screen = dfGUIManager.RenderText();
      Assert.True(dfGUIManager.Find("AetherConversionDialog/CloseButton").DoClick());
      UIManager.Instance.PopDialog(UIManager.Instance.TopDialog);
      Frames(1);

      Assert.Contains("NameLabel (dfLabel) \"Fire Lord\"", screen);
      Assert.Contains("ConvertAllQuantityLabel (dfLabel) \"1,200 Aether\"", screen);
      Assert.True(closed);
    }

    // Combine evos: the evos with the counts owned; a tap shows the combine's cost; Combine pays it.
    [Fact]
    public void CombineEvoShowsCostsAndCombines()
    {
      StartGame();
      var sim = EVVONEX.Hammer.Hammer.Sim;
      var evos = new Dictionary<string, IProtoValue> { { "evos", new ProtoValueCollection { Name = "evos", Values = new Dictionary<string, IProtoValue> { { "fire_evo", new ProtoIntValue { Name = "fire_evo", Value = L(3L) } } } } } };
      ((ProtoPlayer)sim.Player.Proto).Values = new ProtoValueCollection { Values = evos };
      sim.Player.Values.Merge(evos, sim.Player, sim);
      var gold = new VarValue<long>(500);
      gold.Init(new ProtoIntValue { Name = "gold" }, sim.Context);
      sim.Context.Set("gold", gold);
      RPGData.LoadedData.Characters = new Dictionary<string, ProtoCharacter> { { "fire_evo", new ProtoCharacter { Name = "fire_evo", UX = UX("fire_evo", "Fire Evo") } } };
      RPGData.LoadedData.RPGSimCommands = new Dictionary<string, ProtoCommand> { { "fire_evo", new ProtoCommand { Name = "fire_evo",
        Costs = new List<Cost> { new Cost { Resource = new PropertyExpression("gold"), Amount = L(100L) } } } } };
      var prefab = Resources.Load<CombineEvoDialog>("UI/DFDialogs/CombineEvoDialog");
      prefab.EvoGameObject = Resources.Load<GameObject>("UI/Prefabs/RPGCharacterInfoCard");
      prefab.MiniHeroItem = prefab.EvoGameObject;
      var b = prefab.CombineActionButton;
      b.ButtonRoot = b.Button = b.gameObject.AddComponent<dfButton>();
      b.Label = new GameObject("Label", typeof(dfLabel)).GetComponent<dfLabel>();
      b.Label.transform.SetParent(b.transform, false);
      prefab.EvosScrollPanel.Size = prefab.EvoGameObject.GetComponent<dfControl>().Size = new Vector2(100, 100);
      var d = UIManager.Instance.PushDialog<CombineEvoDialog>(new CombineEvoDialog.SetupState());
      Frames(3);
      Assert.True(d.EvosScrollPanel.Controls[0].DoClick());
      var screen = dfGUIManager.RenderText();
      Assert.True(d.CombineActionButton.Button.DoClick());
      Frames(3);
      UIManager.Instance.PopDialog(d);
      // The dungeons that drop a material, in the selector; Close slides it out.
      var selector = Resources.Load<EvoDungeonSelector>("UI/DFDialogs/EvoDungeonSelector");
      var list = selector.MaterialDungeonList = Part<MaterialDungeonList>(selector);
      list.DungeonMiniCardPrefab = Resources.Load<GameObject>("UI/Prefabs/DungeonMiniCard");
      list.MiniCardsScrollPanel.Size = list.DungeonMiniCardPrefab.GetComponent<dfControl>().Size = new Vector2(100, 100);
      var cave = new ProtoDungeon { Name = "cave", UX = UX("cave", "Cave"), Unlocked = L(true), Hidden = L(false) };
      UIManager.Instance.PushDialog<EvoDungeonSelector>(new EvoDungeonSelector.SetupState { MaterialListState = new MaterialDungeonList.SetupState { material = gold, dungeons = new List<ProtoDungeon> { cave }, context = sim.Context } });
      Frames(1);
      var dungeons = dfGUIManager.RenderText();
      Assert.True(dfGUIManager.Find("EvoDungeonSelector/CloseButton").DoClick());
      Frames(30);

      Assert.Contains("LevelLabel (dfLabel) \"3\"", screen);
      Assert.Contains("ResourceCost(Clone) (dfLabel) \"[sprite ] [color gold]100[/color]\"", screen);
      Assert.Equal(400L, gold.Value);
      Assert.Contains("NameLabel (dfLabel) \"Cave\"", dungeons);
      Assert.DoesNotContain("EvoDungeonSelector", dfGUIManager.RenderText());
    }

    // Profile: one's own has the currency tab with one's currencies; another player's has only the profile tab.
    [Fact]
    public void ProfileOwnAndOtherPlayers()
    {
      StartGame();
      Fn("get_all_achievements", new Dictionary<int, ProtoAchievement>());
      var sim = EVVONEX.Hammer.Hammer.Sim;
      var gold = new VarValue<long>(250);
      gold.Init(new ProtoIntValue { Name = "gold", FriendlyName = new LocalizedString("Gold") }, sim.Context);
      sim.Player.Values.Add("inventory_currency", new FuncValue(L(new List<IBindable> { gold }), null, null, null, sim.Context));
      sim.Player.Values.Add("profile", new VarValue<int>(0));
      sim.Player.Values.Add("active_title", new VarValue<int>(0));
      sim.RPGDungeon = new SimObject(null, new ProtoSimObject { Name = "dungeon" }, null, sim);
      new SimObject(null, new ProtoSimObject { Name = "room" }, sim.RPGDungeon).Values.Add("team", new VarValue<int>(0));
      string Show(long bfid, string name, string tab)
      {
        var user = new Dictionary<string, object> { { "name", name } };
        var friend = PlayerFriendData.CreateFromDictionary(new Dictionary<string, object> { { "bfid", bfid }, { "user", user } });
        var ext = new ExternalProfileData(new Dictionary<string, object> { { "bfid", bfid }, { "user", user }, { "characters", new List<Dictionary<string, object>>() },
          { "elem_power_levels", new Dictionary<string, int>() }, { "campaign_info", new Dictionary<string, int>() }, { "my_dungeon_defenders", new List<Dictionary<string, object>>() } });
        var d = UIManager.Instance.PushDialog<PlayerProfileDialog>(PlayerProfileDialog.SetupState.Create(friend, ext, null));
        Frames(2);
        if (tab != null) Assert.True(dfGUIManager.Find("PlayerProfileDialog/TabVC/TabsPanel/" + tab).DoClick());
        var screen = dfGUIManager.RenderText();
        Assert.True(dfGUIManager.Find("PlayerProfileDialog/CloseButton").DoClick());
        Frames(1);
        return screen;
      }
      var own = Show(5, "me", "Tab_currency");
      var other = Show(9, "rival", null);

      Assert.Contains("NameLabel (dfLabel) \"Gold\"", own);
      Assert.Contains("Tab_options (dfButton)", own);
      Assert.Contains("NameLabel (dfLabel) \"rival\"", other);
      Assert.DoesNotContain("Tab_currency", other);
      Assert.DoesNotContain("PlayerProfileDialog", dfGUIManager.RenderText());
    }

    static ProtoUX UX(string name, string text) => new ProtoUX { Name = name, FriendlyName = new LocalizedString(text) };
    static Expression L(object v) => new LiteralExpression(v);

    // A part of a prefab, in its own layout, placed in the prefab.
    static T Part<T>(Component prefab) where T : Component
    {
      var part = Resources.Load<T>("UI/Prefabs/" + typeof(T).Name);
      if (part.GetComponent<dfControl>() == null) part.gameObject.AddComponent<dfPanel>();
      part.transform.SetParent(prefab.transform, false);
      return part;
    }

    static void Fn(string name, object value) => EVVONEX.Hammer.Hammer.Sim.Context.Set(name, new FuncValue(L(value), null, null, null, EVVONEX.Hammer.Hammer.Sim.Context));
  }
}
