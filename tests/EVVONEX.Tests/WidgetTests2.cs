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
      new GameObject("Hammer", typeof(EVVONEX.Hammer.Hammer));
      PlayerLoop.RunFrame();
      UIManager.Instance.HideAndUnloadTitleDialog();
      RPGData.LoadedData = new RPGData { RPGSimCommands = commands.ToDictionary(c => c.Name), ProtoSimObjects = new Dictionary<int, ProtoSimObject>(), PlayerRanks = new List<ProtoRank> { new ProtoRank() }, Strings = new Dictionary<string, LocalizedString>() };
      var sim = new RPGSim();
      new Player(new ProtoPlayer { Name = "player", UX = new ProtoUX { Name = "player", Values = new ProtoValueCollection() } }, sim);
      EVVONEX.Hammer.Hammer.StartGame(sim);
      return sim;
    }

    static void StopGame()
    {
      Object.Destroy(EVVONEX.Hammer.Hammer.Instance.gameObject);
      PlayerLoop.RunFrame();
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
      for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();
      var shown = new[] { potion.QuantityLabel.Text, potion.CostLabel.Text, potion.PotionTexture.Texture?.name };
      Assert.True(potion.PurchaseButton.DoClick());
      for (int i = 0; i < 10 && seen.Count == 0; i++) PlayerLoop.RunFrame();
      Object.Destroy(potion.gameObject);
      StopGame();

      Assert.Equal(new[] { "x3", "Watch ad", "potion" }, shown);
      Assert.Equal(new object[] { 9 }, seen);
    }

    class Equip : Effect
    {
      public List<Rune> Worn;
      public bool Off;
      public override void Execute(IScriptInspectable context_) => Worn[0] = Off ? null : EVVONEX.Hammer.Hammer.Sim.Player.Runes[System.Convert.ToInt32(context_.ScriptGet("rune_id"))];
    }

    // Rune card: a tap on the empty slot lists the runes that fit it; picking one and Equip, then OK on the
    // box runs "equip_rune": the slot then holds the rune, and the button offers to remove it. Upgrade opens the
    // upgrade dialog, whose button runs "upgrade_rune_level"; Remove then OK runs "unequip_rune"; equipped
    // again, Remove then the box's cancel (break) and OK on the warning runs "break_rune".
    [Fact]
    public void RuneCardEquipsUnequipsUpgradesAndBreaksTheChosenRune()
    {
      var worn = new List<Rune> { null };
      var seen = new List<object>();
      var sim = StartGame(new ProtoCommand { Name = "equip_rune", Effects = new List<Effect> { new Equip { Worn = worn } } },
        new ProtoCommand { Name = "unequip_rune", Effects = new List<Effect> { new Equip { Worn = worn, Off = true } } },
        new ProtoCommand { Name = "break_rune", Effects = new List<Effect> { new Grant { Seen = seen, Key = "rune_ids" } } },
        new ProtoCommand { Name = "upgrade_rune_level", Effects = new List<Effect> { new Grant { Seen = seen, Key = "rune_id" } } });
      System.Func<object, string> element = c => "fire"; // the data's script function
      EVVONEX.Hammer.Hammer.UX.Context.Set("element_name", ScriptFunction.Create(element.Target, element.Method));
      var slot = new RuneSlot { Name = "fire", SlotIcon = "fire_slot" };
      var ember = RPGData.LoadedData.ProtoSimObjects[3] = new ProtoRune { Name = "ember", ProtoID = 3, Slot = slot, UX = new ProtoUX { Name = "ember", FriendlyName = new LocalizedString("Ember") } };
      var rune = new Rune(sim, new GeneratedRune { Id = 4, Proto = (ProtoRune)ember });
      sim.Player.Runes[4] = rune;
      var hero = new RPGCharacter(new ProtoRPGCharacter { Name = "knight", ProtoID = 5, RuneSlots = new[] { slot },
        PromotionStages = new List<ProtoPromotionStage> { new ProtoPromotionStage { Skins = new Dictionary<string, ProtoCharacter> { { "base", new ProtoCharacter { Name = "knight" } } } } } }, sim.Player);
      hero.Values.Add("runes", new Getter(() => worn));
      var card = Object.Instantiate(Resources.Load<RPGCharacterCardRunes>("UI/Prefabs/RPGCharacterCardRunes"));
      card.gameObject.AddComponent<dfPanel>(); // the prefab's layout, which the placeholder lacks: root, two slots
      card.RuneSlots = new List<dfControl>();
      card.RuneMiniSlots = new List<dfControl>();
      foreach (var slots in new[] { card.RuneSlots, card.RuneMiniSlots })
      {
        var c = new GameObject("Slot", typeof(dfSprite)).GetComponent<dfSprite>();
        c.transform.SetParent(card.transform, false);
        new GameObject("AddRuneButton", typeof(dfButton)).transform.SetParent(c.transform, false);
        new GameObject("SlotIcon", typeof(dfSprite)).transform.SetParent(c.transform, false);
        slots.Add(c);
      }
      card.RuneIconBox = card.RuneIconBoxPrefab = Resources.Load<GameObject>("UI/Prefabs/RuneIconBox");
      card.RuneListItem = Resources.Load<GameObject>("UI/Prefabs/CategoryItem");
      foreach (var go in new[] { card.RuneIconBox, card.RuneListItem }) if (go.GetComponent<dfControl>() == null) go.AddComponent<dfPanel>();
      card.RuneListItem.GetComponent<dfControl>().Size = card.RuneScrollPanel.Size = new Vector2(100, 100);
      var box = card.RuneIconBox.GetComponent<RuneIconBox>(); // and its effects
      foreach (var fx in new[] { "SuckInFX", "ImpactFX" }) if (box.transform.Find(fx) == null) new GameObject(fx).transform.SetParent(box.transform, false);
      box.SuckInFX = box.transform.Find("SuckInFX").gameObject;
      box.ImpactFX = box.transform.Find("ImpactFX").gameObject;
      var row = card.RuneListItem.GetComponent<CategoryItem>();
      row.RuneIconBoxPrefab = card.RuneIconBox;
      row.RuneAnchor = row.Panel;
      if (row.Button.transform.parent == row.transform) // the craft button sits in a box the row hides
      {
        var buttons = new GameObject("ButtonBox", typeof(dfPanel)).transform;
        buttons.SetParent(row.transform, false);
        row.Button.transform.SetParent(buttons, false);
      }
      card.RuneAnchor = card.RuneInfoPanel;
      var mb = Resources.Load<MessageBox>("UI/DFDialogs/MessageBox");
      foreach (var ok in new[] { mb.OkButton, mb.CancelButton })
      if (ok.GetComponent<ProtoActionButton>() == null) // the box's OK and cancel are action buttons
      {
        var action = ok.gameObject.AddComponent<ProtoActionButton>();
        action.Button = ok;
        (action.Label = new GameObject("Label", typeof(dfLabel)).GetComponent<dfLabel>()).transform.SetParent(ok.transform, false);
      }
      var dialog = UIManager.Instance.PushDialog<MessageBox>(new MessageBox.SetupState(true));
      PlayerLoop.RunFrame();
      card.Setup(new RPGCharacterCardRunes.State { Dialog = dialog, RpgCharacterUiState = new RPGCharacterUIState(hero, null), RuneSelectedAction = () => { },
        EquipRuneAction = () => dialog.InputEnabled = true, RuneUpgradedAction = d => { UIManager.Instance.PopDialog(d); dialog.InputEnabled = true; } });
      card.RuneSlotSelected(card.RuneSlots[0]);
      PlayerLoop.RunFrame();
      Assert.True(card.RuneScrollPanel.Controls[0].DoClick());
      void Tap(dfControl c) { Assert.True(c.DoClick()); PlayerLoop.RunFrame(); }
      MessageBox Top() => (MessageBox)UIManager.Instance.TopDialog;
      Tap(card.EquipRuneButton);
      Tap(Top().OkButton);
      var shown = card.RuneSlots[0].GetComponentInChildren<RuneIconBox>().Rune;
      var label = card.EquipRuneLabel.Text;
      Tap(card.UpgradeRuneButton);
      Tap(UIManager.Instance.TopDialog.GetComponentsInChildren<dfButton>().Single(b => b.name == "UpgradeButton"));
      Tap(card.EquipRuneButton);
      Tap(Top().OkButton);
      var unequipped = new object[] { worn[0], card.EquipRuneLabel.Text };
      Tap(card.EquipRuneButton);
      Tap(Top().OkButton);
      Tap(card.EquipRuneButton);
      Tap(Top().CancelButton);
      Tap(Top().OkButton);
      UIManager.Instance.PopDialog(dialog);
      Object.Destroy(card.gameObject);
      StopGame();

      Assert.Same(rune, worn[0]);
      Assert.Equal(4, shown.Id);
      Assert.Equal("remove", label);
      Assert.Equal(new object[] { null, "equip_rune_title" }, unequipped);
      Assert.Equal(new object[] { 4, new List<int> { 4 } }, seen);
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
      StopGame();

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
      StopGame();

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
      for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();
      UIManager.Instance.PopDialog(dialog);
      StopGame();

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
      StopGame();

      Assert.Equal(new object[] { league, league }, seen);
    }

    // Tower floor set up by its tower screen: a tap on the chest of its level panel opens the floor's loot.
    [Fact]
    public void TowerFloorTapOpensItsLoot()
    {
      StartGame();
      RPGData.LoadedData.Strings = new Dictionary<string, LocalizedString> { { "tower_floor", new LocalizedString("Floor {0}") } };
      var tower = UIManager.Instance.PushDialog<TowerDialog>();
      PlayerLoop.RunFrame();
      var floor = Object.Instantiate(Resources.Load<TowerSection>("UI/Prefabs/TowerSection"));
      floor.gameObject.AddComponent<dfPanel>(); // the prefab's root, effects and enemy template, which the placeholder lacks
      floor.Torch1 = floor.Torch2 = floor.Smolder1 = floor.Smolder2 = floor.Brazier1 = floor.Brazier2 = new GameObject("FX");
      floor.EnemyGameObject = new GameObject("Enemy", typeof(dfPanel));
      floor.EnemiesPanel.gameObject.AddComponent<dfPanelFlowLayout>();
      floor.ChestSprite.transform.SetParent(floor.LevelPanel.transform, false);
      var loot = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "name", "gold" }, { "value", 50 } } };
      floor.Init(tower, 3, new List<EVVONEX.PELMEVEL.RPG.Generated.GeneratedCharacter>(), false, true, true, null, "Gold", loot, null);
      PlayerLoop.RunFrame();
      Assert.True(floor.ChestSprite.DoClick());
      PlayerLoop.RunFrame();
      var list = (TowerFloorLootDialog)UIManager.Instance.TopDialog;
      var shown = new[] { list.TitleLabel.Text, list.ItemsPanel.Controls.Single().GetComponent<dfButton>().Text, floor.ChestSprite.SpriteName };
      UIManager.Instance.PopDialog(list);
      UIManager.Instance.PopDialog(tower);
      Object.Destroy(floor.gameObject);
      StopGame();

      Assert.Equal(new[] { "Floor 3", "(x) gold 50", "chestGoldIcon_Open" }, shown);
    }
  }
}
