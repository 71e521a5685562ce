using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;
using Xunit;
using static EVVONEX.Tests.TestGame;

namespace EVVONEX.Tests
{
  // The heroes' screens from the start, on the game server's stand-in, on the shipped data and views.
  [Collection("frame loop")]
  public class HeroStartTests
  {
    static string Hold(string path) // a finger held on the control for a few frames: the screen while held
    {
      var control = dfGUIManager.Find(path);
      Assert.True(control?.Press() == true, path + "\n" + dfGUIManager.RenderText());
      TestGame.Frames(3);
      var held = dfGUIManager.RenderText();
      control.Release();
      PlayerLoop.RunFrame();
      return held;
    }

    static void TapBox(bool ok_) // the button of the box on top, as a user taps it
    {
      var box = UIManager.Instance.GetTopDialog<MessageBox>();
      Assert.True((ok_ ? box.OkButton : box.CancelButton).DoClick(), dfGUIManager.RenderText());
      TestGame.Frames(3);
    }

    // Collection -> Knight: the card shows the hero, its power, and the data's tier bar and element sprite; the fire slot lists the fire runes; the first
    // (Blaze) is equipped (OK on the box), upgraded for 50 gold a level until the gold runs out (then refused: the
    // gold's offers), then removed; equipped again from the list, it is broken.
    [Fact]
    public void HeroCardEquipsUpgradesUnequipsAndBreaksARune()
    {
      var root = StartPlaying();
      Tap("TownDialogAlt/CollectionButton");
      var heroes = dfGUIManager.RenderText();
      Tap("RPGCharacterCollection/ItemsPanel/Hero");
      var card = UIManager.Instance.GetTopDialog<RPGCharacterCard>();
      var shownCard = dfGUIManager.RenderText();
      var player = EVVONEX.Hammer.Hammer.Sim.Player;
      var knight = player.RPGCharacters[2000];
      void Equip() // the first rune of the list
      {
        Tap("RPGCharacterCard/Runes/RuneScrollPanel/CategoryItem(Clone)");
        Tap("RPGCharacterCard/Runes/RuneInfoPanel/EquipRuneButton");
        TapBox(true);
      }
      Tap("RPGCharacterCard/Runes/RuneSlots/Slot1/AddRuneButton");
      Equip();
      var slotShown = dfGUIManager.Find("RPGCharacterCard/Runes/RuneSlots/Slot1") != null; // faded, not hidden
      var worn = knight.Runes[0];
      var shown = card.Runes.RuneMiniSlots[0].GetComponentInChildren<RuneIconBox>().Rune;
      Tap("RPGCharacterCard/Runes/RuneInfoPanel/UpgradeRuneButton");
      var gold = player.ScriptGetAs("gold", 0L); // the data's starting gold: one level for each 50
      for (long i = 0; i <= gold / 50; i++) Tap("RuneUpgradeDialog/UpgradeButton"); // the last is short of gold
      var upgraded = new object[] { worn.Level, player.ScriptGetAs("gold", 0L), card.Runes.RuneStatsBox.LevelLabel.Text };
      var refused = ((MiniShopDialog)UIManager.Instance.TopDialog).MessageLabel.Text; // the gold's offers
      Tap("MiniShopDialog/CloseButton");
      Tap("RuneUpgradeDialog/CloseButton");
      Tap("RPGCharacterCard/Runes/RuneInfoPanel/EquipRuneButton");
      TapBox(true);
      var removed = new object[] { knight.Runes[0], card.Runes.EquipRuneLabel.Text };
      Equip();
      Tap("RPGCharacterCard/Runes/RuneInfoPanel/EquipRuneButton");
      TapBox(false);
      TapBox(true); // the warning's OK
      var left = player.Runes.Values.Select(r => r.Proto.Name).ToList();
      var slot = card.Runes.RuneMiniSlots[0].GetComponentInChildren<RuneIconBox>();
      TestGame.End(root);

      Assert.Contains("Hero (dfButton) \"Knight\"", heroes);
      Assert.Contains("Hero (dfButton) \"Mage\"", heroes);
      Assert.Equal("Knight", card.TitleLabel.Text);
      Assert.Equal("Flame Strike", card.Power.ToolTip.Title);
      Assert.Contains("FrontBar (dfProgressBar) = 60/100", shownCard); // the data's controls: tier progress, element
      Assert.Contains("AtlasSprite (dfSprite) [fire]", shownCard);
      Assert.True(slotShown);
      Assert.Equal("blaze", worn.Proto.Name);
      Assert.Same(worn, shown);
      Assert.Equal(new object[] { 1 + (int)(gold / 50), 0L, "Level " + (1 + gold / 50) }, upgraded);
      Assert.Equal(RPGData.LocStringFormat("shop_insufficient_resource", "Gold"), refused); // the shop's message, as the data words it
      Assert.Equal(new object[] { null, "Equip Rune" }, removed);
      Assert.Equal(new[] { "ember", "tide" }, left);
      Assert.Null(knight.Runes[0]);
      Assert.False(slot != null && slot.Panel.IsVisible);
    }

    // Craft -> Evos -> Fire Evo: its costs (3 larvae on an evo card, 50 gold) and the hero it promotes; Combine pays them and the
    // collection holds one more Fire Evo; held down, the button combines again.
    [Fact]
    public void CraftingCombinesAnEvo()
    {
      var root = StartPlaying();
      Tap("TownDialogAlt/CraftButton");
      Tap("CraftingDialog/ItemsPanel/Evos", 5);
      Tap("CombineEvoDialog/EvosScrollPanel/fire_evo");
      var before = dfGUIManager.RenderText();
      Tap("CombineEvoDialog/CombineActionButton");
      var after = dfGUIManager.RenderText();
      var evos = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<object>("evos", null);
      var counts = new[] { evos.ScriptGetAs("fire_evo", 0), evos.ScriptGetAs("fire_larva", 0) };
      var button = dfGUIManager.Find("CombineEvoDialog/CombineActionButton"); // held down: it combines again
      button.SendMouseEvent("OnMouseDown");
      for (int i = 0; i < 40 && evos.ScriptGetAs("fire_evo", 0) < 2; i++) { button.SendMouseEvent("OnMouseHover"); PlayerLoop.RunFrame(); System.Threading.Thread.Sleep(25); } // the repeat runs on real time
      button.SendMouseEvent("OnMouseUp");
      var held = new[] { evos.ScriptGetAs("fire_evo", 0), evos.ScriptGetAs("fire_larva", 0) };
      TestGame.End(root);

      Assert.Contains("EvoCostItem(Clone) (dfPanel)\n          Icon (dfTextureSprite) [fire_larva]\n          Label (dfLabel) \"6/3\"", before);
      Assert.Contains("ResourceCost(Clone) (dfLabel) \"[sprite gold] [color gold]50[/color]\"", before);
      Assert.Contains("NameLabel (dfLabel) \"Knight\"", before);
      Assert.Equal(new[] { 1, 3 }, counts);
      Assert.Equal(new[] { 2, 0 }, held);
      Assert.Contains("LevelLabel (dfLabel) \"3\"", after);
    }

    // Collection -> Aether Conversion: a card per hero with its excess tier points' aether and the total; OK converts
    // them all (the player's aether grows, the points are spent) and closes the screen; reopened, it shows its empty state.
    [Fact]
    public void AetherConversionConvertsTheExcessTierPoints()
    {
      var root = StartPlaying();
      Tap("TownDialogAlt/CollectionButton");
      Tap("RPGCharacterCollection/ItemsPanel/AetherButton");
      var screen = dfGUIManager.RenderText();
      Tap("AetherConversionDialog/ActionButton");
      var player = EVVONEX.Hammer.Hammer.Sim.Player;
      var after = new object[] { player.ScriptGetAs("aether", 0L), player.ScriptGetAs<object>("excess_tier_points", null).ScriptGetAs("knight", -1L), UIManager.Instance.TopDialog.GetType().Name };
      Tap("RPGCharacterCollection/ItemsPanel/AetherButton");
      var empty = dfGUIManager.RenderText();
      TestGame.End(root);

      Assert.Contains("NameLabel (dfLabel) \"Knight\"", screen);
      Assert.Contains("QuantityLabel (dfLabel) \"1,200 Aether\"", screen);
      Assert.Contains("ConvertAllQuantityLabel (dfLabel) \"1,680 Aether\"", screen);
      Assert.DoesNotContain("NoTokensLabel", screen);
      Assert.Equal(new object[] { 1680L, 0L, "RPGCharacterCollection" }, after);
      Assert.Contains("NoTokensLabel (dfLabel) \"No excess tier points to convert.\"", empty);
      Assert.DoesNotContain("AetherConversionCard", empty);
      Assert.DoesNotContain("ActionButton", empty);
    }

    // The town square, made by the town: the player's two summoned heroes walk its paths.
    [Fact]
    public void TownSquareWalksThePlayersHeroes()
    {
      var others = Object.FindObjectsOfType<TownSquareView>(); // squares of towns that other tests left behind
      var root = StartPlaying();
      var square = Object.FindObjectsOfType<TownSquareView>().Except(others).Single();
      System.Collections.Generic.List<ScriptableUXObject> Walkers() => Enumerable.Range(0, square.transform.childCount)
        .Select(i => EVVONEX.Hammer.Hammer.UX.Manager.ScriptableUXObjectFromGameObject(square.transform.GetChild(i).gameObject)).Where(ux => ux != null).ToList();
      var heroes = Walkers();
      for (int i = 0; i < 80 && heroes.Count < 2; i++) { PlayerLoop.RunFrame(); System.Threading.Thread.Sleep(25); heroes = Walkers(); } // their models load on real time
      var before = heroes.Select(h => h.Position.Get().ToString()).ToList();
      TestGame.Frames(30);
      var after = heroes.Select(h => h.Position.Get().ToString()).ToList();
      TestGame.Frames(150); // past the end of the first walk (4 units at 1 a second)
      var walking = heroes.Select(h => h.Visible.Get()).ToList();
      TestGame.End(root);
      PlayerLoop.RunFrame(); // the square goes with the town

      Assert.Equal(2, heroes.Count);
      Assert.NotEqual(before, after);
      Assert.Equal(new[] { true, true }, walking);
      Assert.True(square == null);
    }

    // Tower: a section per floor, top first, each with its chest; a tap on the top chest lists that floor's loot.
    [Fact]
    public void TowerListsItsFloorsAndTheirLoot()
    {
      var root = StartPlaying();
      Tap("TownDialogAlt/TowerButton");
      var floors = UIManager.Instance.GetTopDialog<TowerDialog>().ItemsPanel.GetComponentsInChildren<TowerSection>().Select(s => s.ChestSprite.SpriteName).ToList();
      Tap("TowerDialog/ItemsPanel/TowerSection(Clone)/LevelPanel/ChestSprite");
      var loot = dfGUIManager.RenderText();
      TestGame.End(root);

      Assert.Equal(new[] { "chestGoldIcon", "chestSilverIcon", "chestWoodIcon" }, floors);
      Assert.Contains("TitleLabel (dfLabel) \"Floor 3\"", loot);
      Assert.Contains("Loot (dfButton) \"Gold 250\"", loot);
      Assert.Contains("Loot (dfButton) \"Ember Rune 1\"", loot);
      Assert.Contains("NameLabel (dfLabel) \"Ember Rune\"", loot); // its reward icon
    }

    // The card's slot holding a rune: after another slot's list, a tap on the slotted rune shows its box (info panel, its stats).
    [Fact]
    public void ATappedSlottedRuneShowsItsBox()
    {
      var root = StartPlaying();
      Tap("TownDialogAlt/CollectionButton");
      Tap("RPGCharacterCollection/ItemsPanel/Hero");
      var card = UIManager.Instance.GetTopDialog<RPGCharacterCard>();
      Tap("RPGCharacterCard/Runes/RuneSlots/Slot1/AddRuneButton");
      Tap("RPGCharacterCard/Runes/RuneScrollPanel/CategoryItem(Clone)");
      Tap("RPGCharacterCard/Runes/RuneInfoPanel/EquipRuneButton");
      TapBox(true);
      Tap("RPGCharacterCard/Runes/RuneSlots/Slot2/AddRuneButton");
      Tap("RPGCharacterCard/Runes/RuneSlots/Slot1/RuneIconBox(Clone)");
      var shown = new object[] { card.Runes.RuneInfoPanel.Opacity, card.Runes.ThaliaPanel.Opacity, card.Runes.RuneStatsBox.NameLabel.Text, card.Runes.EquipRuneLabel.Text };
      TestGame.End(root);

      Assert.Equal(new object[] { 1f, 0f, "Blaze Rune", "Remove" }, shown);
    }

    // The card's power, held: its tip shows the power's name and text, and goes when let go.
    [Fact]
    public void HoldingThePowerShowsItsNameAndText()
    {
      var root = StartPlaying();
      Tap("TownDialogAlt/CollectionButton");
      Tap("RPGCharacterCollection/ItemsPanel/Hero");
      var held = Hold("RPGCharacterCard/Power/Icon");
      var after = dfGUIManager.RenderText();
      TestGame.End(root);

      Assert.Contains("ToolTip (dfLabel) \"Flame Strike\nStrikes one enemy with fire.\"", held);
      Assert.DoesNotContain("Flame Strike", after);
    }

    // Tower: each floor's enemy slots show the enemies the data names; holding one shows its hero tip (name, power, text).
    [Fact]
    public void TowerFloorsShowTheirEnemiesAndHoldingOneItsTip()
    {
      var root = StartPlaying();
      Tap("TownDialogAlt/TowerButton");
      var floors = UIManager.Instance.GetTopDialog<TowerDialog>().ItemsPanel.GetComponentsInChildren<TowerSection>()
        .Select(s => string.Join(",", s.EnemiesPanel.GetComponentsInChildren<RPGCharacterInfoCard>().Select(c => c.NameLabel.Text))).ToList();
      var held = Hold("TowerDialog/ItemsPanel/TowerSection[2]/EnemiesPanel/EnemyGameObject[2]");
      TestGame.End(root);

      Assert.Equal(new[] { "Lich", "Skeleton,Wraith", "Skeleton,Skeleton" }, floors);
      Assert.Contains("RPGHeroTooltip(Clone) (dfPanel)\n  Name (dfLabel) \"Wraith\"", held);
      Assert.Contains("Chill", held);
      Assert.Contains("Description (dfLabel) \"Slows all heroes.\"", held);
    }
  }
}
