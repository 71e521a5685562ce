using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class WidgetTests2
  {
    static Expression L(object v) => new LiteralExpression(v);

    static RPGSim StartGame(params ProtoCommand[] commands)
    {
      return TestGame.StartGame(new RPGData { RPGSimCommands = commands.ToDictionary(c => c.Name), Strings = new Dictionary<string, LocalizedString>() }, boot: true);
    }

    class Record : Effect
    {
      public List<object> Seen;
      public override void Execute(IScriptInspectable context_)
      {
        Seen.AddRange((IEnumerable<string>)context_.ScriptGet("resources"));
        Seen.Add(context_.ScriptGet("amount"));
      }
    }

    class Grant : Effect
    {
      public List<object> Seen;
      public string Key = "item_id";
      public override void Execute(IScriptInspectable context_) => Seen.Add(context_.ScriptGet(Key));
    }

    // Ad potion: shows its quantity, "watch an ad" and its icon; a tap on Buy watches the ad (stand-in) and
    // the shop purchase command grants it.
    [Fact]
    public void AdPotionShowsItselfAndIsGrantedAfterTheAd()
    {
      var seen = new List<object>();
      var item = new ProtoShopItem { Name = "potion", ProtoID = 9, Quantity = L(3), IconName = "UI/Textures/potion",
        PurchaseAction = new ProtoAction { Costs = new List<Cost> { new Cost { AdIdentifier = "potion_ad" } } } };
      StartGame(new ProtoCommand { Name = "shop_purchase", Effects = new List<Effect> { new Grant { Seen = seen } } });
      RPGData.LoadedData.ProtoSimObjects[9] = item;
      RPGData.LoadedData.Strings = new Dictionary<string, LocalizedString> { { "shop_plain_quantity", new LocalizedString("x{0}") }, { "shop_watch_ad", new LocalizedString("Watch ad") } };
      EVVONEX.Ads.BFAds.Initialize((Dictionary<string, object>)MiniJSON.Json.Deserialize("{\"enabled\":true,\"defaultProvider\":\"dummyAdProvider\",\"providers\":{\"dummyAdProvider\":{\"errorOnLoad\":false}}}"), 1);
      var potion = Object.Instantiate(Resources.Load<AdPotionItem>("UI/Prefabs/AdPotionItem"));
      potion.gameObject.AddComponent<dfPanel>(); // the prefab's root control, which the placeholder lacks
      potion.Init(item);
      TestGame.Frames(3);
      var shown = new[] { potion.QuantityLabel.Text, potion.CostLabel.Text, potion.PotionTexture.Texture?.name };
      Assert.True(potion.PurchaseButton.DoClick());
      for (int i = 0; i < 10 && seen.Count == 0; i++) PlayerLoop.RunFrame();
      Object.Destroy(potion.gameObject);
      TestGame.End();

      Assert.Equal(new[] { "x3", "Watch ad", "potion" }, shown);
      Assert.Equal(new object[] { 9 }, seen);
    }

    // Rune icon: shows the rune's level and whether a hero wears it; it follows "rune_changed" for its rune,
    // and a tap on it reaches its handler.
    [Fact]
    public void RuneIconFollowsItsRuneAndTakesATap()
    {
      var sim = StartGame();
      var rune = new Rune(sim, new GeneratedRune { Id = 4, Level = 2 });
      rune.Proto = new ProtoRune { Name = "ember", Slot = new RuneSlot { Name = "fire" }, UX = new ProtoUX { Name = "ember" } };
      var box = Object.Instantiate(Resources.Load<RuneIconBox>("UI/Prefabs/RuneIconBox"));
      if (box.GetComponent<dfControl>() == null) box.gameObject.AddComponent<dfPanel>(); // the prefab's root control
      RuneIconBox tapped = null;
      box.Setup(new RuneIconBox.State { Rune = rune, OnClick = b => tapped = b });
      var before = new object[] { box.Level.Text, box.EquippedLabel.IsVisible };
      rune.Level = 5;
      EVVONEX.Hammer.Hammer.UX.Manager.Publish(new NamedEvent("rune_changed", NamedValues.Create("rune", new GeneratedRune(rune))));
      PlayerLoop.RunFrame();
      var after = box.Level.Text;
      box.GetComponent<dfControl>().DoClick();
      Object.Destroy(box.gameObject);
      TestGame.End();

      Assert.Equal(new object[] { "2", false }, before);
      Assert.Equal("5", after);
      Assert.Same(box, tapped);
    }

    // Dungeon modifiers read by scripts: a modifier raising one above 1 adds its row (icon and "x3") to the
    // panel; clean-up removes it.
    [Fact]
    public void DungeonModifierShowsARowOnceRaised()
    {
      StartGame();
      RPGData.LoadedData.Controls = new Dictionary<string, ProtoControl>();
      var mods = new GameObject("Mods", typeof(dfPanel)).AddComponent<DungeonModifiers>();
      mods.ModifierPanel = mods.GetComponent<dfPanel>();
      mods.ModifierTemplate = Object.Instantiate(Resources.Load<GameObject>("UI/Prefabs/DynamicSprite")); // a row: icon and label
      mods.ModifierTemplate.AddComponent<dfPanel>();
      mods.ModifierTemplate.SetActive(false);
      new GameObject("Label", typeof(dfLabel)).transform.SetParent(mods.ModifierTemplate.transform, false);
      var gold = (IModifiedValue)new PropertyExpression("mods.gold").Evaluate(new Context(new Dictionary<string, object> { { "mods", mods } }));
      gold.Modifiers.Add(new ValueModifier(ValueModifier.Ops.Multiply, 3.ToFixedPointNumber()));
      var row = mods.ModifierPanel.Controls.Last();
      var shown = new[] { row.GetComponent<DynamicSprite>().Sprite, row.GetComponentInChildren<dfLabel>().Text };
      mods.CleanUp();
      PlayerLoop.RunFrame();
      var left = mods.ModifierPanel.Controls.Count;
      Object.Destroy(mods.gameObject);
      Object.Destroy(mods.ModifierTemplate);
      TestGame.End();

      Assert.Equal(new[] { "gold", "x3" }, shown);
      Assert.Equal(0, left);
    }

    // Debug resource row in a dialog: it shows its value and follows it; "+1" queues the debug command for
    // its resource names.
    [Fact]
    public void DebugResourceRowShowsItsValueAndAddsOne()
    {
      var seen = new List<object>();
      var sim = StartGame(new ProtoCommand { Name = "debug_modify_resources", Effects = new List<Effect> { new Record { Seen = seen } } });
      var gold = new VarValue<long>(3);
      gold.Init(new ProtoIntValue { Name = "gold" }, sim.Context);
      var dialog = UIManager.Instance.PushDialog<MessageBox>(new MessageBox.SetupState(true));
      var row = Object.Instantiate(Resources.Load<DebugResourceWidget>("UI/Prefabs/DebugResourceWidget"));
      row.RootPanel = row.gameObject.AddComponent<dfPanel>(); // the prefab's root control, which the placeholder lacks
      var dropdown = new GameObject("DropdownBox", typeof(dfPanel)).transform; // the box a leaf row hides
      dropdown.SetParent(row.transform, false);
      row.DropdownButton.transform.SetParent(dropdown, false);
      row.transform.SetParent(dialog.transform, false);
      row.SetResource(gold);
      PlayerLoop.RunFrame();
      gold.Set(7L);
      var shown = row.ValueLabel.Text;
      Assert.True(row.AddOneButton.DoClick());
      TestGame.Frames(3);
      UIManager.Instance.PopDialog(dialog);
      TestGame.End();

      Assert.Equal("7", shown);
      Assert.Equal(new object[] { "gold", 1 }, seen);
    }

    // League progress placed with no proto: on start it takes the "pvp_league_progress" UX, under which
    // name its scripts know it; a tap runs the UX's on_click.
    [Fact]
    public void LeagueProgressTakesItsUXAndRunsItsClick()
    {
      var seen = new List<object>();
      StartGame();
      ProtoEffect Run(string key) => new ProtoEffect { Effects = new List<Effect> { new Grant { Seen = seen, Key = key } } };
      RPGData.LoadedData.UXWidgets = new Dictionary<string, ProtoUX> { { "pvp_league_progress", new ProtoUX { Name = "pvp_league_progress", Values = new ProtoValueCollection(),
        Effects = new Dictionary<string, ProtoEffect> { { "start", Run("pvp_league_progress") }, { "on_click", Run("widget") } } } } };
      var league = new GameObject("League", typeof(dfPanel)).AddComponent<PvPLeagueProgress>();
      PlayerLoop.RunFrame();
      Assert.True(league.GetComponent<dfPanel>().DoClick());
      Object.Destroy(league.gameObject);
      TestGame.End();

      Assert.Equal(new object[] { league, league }, seen);
    }
  }
}
