using System.Linq;
using EVVONEX.Core.BFScript;
using UnityEngine;
using Xunit;
using static EVVONEX.Tests.TestGame;

namespace EVVONEX.Tests
{
  // The evos' combine screen, aether and the rune box from the start, offline, on the shipped data and views.
  [Collection("frame loop")]
  public class EvoStartTests
  {
    static CombineEvoDialog OpenCombine()
    {
      Tap("TownDialogAlt/CraftButton");
      Tap("CraftingDialog/ItemsPanel/Evos", 5);
      return UIManager.Instance.GetTopDialog<CombineEvoDialog>();
    }

    static int Held(string evo_) => EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<object>("evos", null).ScriptGetAs(evo_, -1);

    // Fire Evo, then the Fire Larva (no combine: its hint, no costs or button), then Water Evo: Combine makes a Water Evo.
    [Fact]
    public void CombiningTheChosenEvoMakesIt()
    {
      var root = StartPlaying();
      var dialog = OpenCombine();
      Tap("CombineEvoDialog/EvosScrollPanel/fire_evo");
      Tap("CombineEvoDialog/EvosScrollPanel/fire_larva");
      var larva = dfGUIManager.RenderText();
      var faded = new[] { dialog.CombineEvosFader.GetComponent<dfControl>().Opacity, dialog.ThaliaLarvaFader.GetComponent<dfControl>().Opacity };
      Tap("CombineEvoDialog/EvosScrollPanel/water_evo");
      Tap("CombineEvoDialog/CombineActionButton");
      var made = new[] { Held("water_evo"), Held("fire_evo"), Held("water_larva") };
      TestGame.End(root);

      Assert.Contains("HintLabel (dfLabel) \"Larvae are not combined: they drop in dungeons.\"", larva);
      Assert.Equal(new[] { 0f, 1f }, faded); // the costs and the button faded out
      Assert.Equal(new[] { 2, 0, 0 }, made);
    }

    // Opened, the screen shows neither the costs and Combine button nor the larva's hint; Fire Evo chosen, its button says Combine.
    [Fact]
    public void TheCombinePanelsWaitForAChoice()
    {
      var root = StartPlaying();
      OpenCombine();
      var opened = dfGUIManager.RenderText();
      Tap("CombineEvoDialog/EvosScrollPanel/fire_evo");
      var chosen = dfGUIManager.RenderText();
      TestGame.End(root);

      Assert.DoesNotContain("CombineActionButton", opened);
      Assert.DoesNotContain("Larvae are not combined", opened);
      Assert.Contains("CombineActionButton (dfButton)", chosen);
      Assert.Contains("Label (dfLabel) \"Combine\"", chosen);
    }

    // Craft -> Celestials: the celestial evo, the heroes it ascends into and its costs (a Water Evo, gold); Combine makes one.
    [Fact]
    public void TheCelestialsTabCombinesTheCelestialEvo()
    {
      var root = StartPlaying();
      Tap("TownDialogAlt/CraftButton");
      Tap("CraftingDialog/ItemsPanel/Celestials", 5);
      var dialog = UIManager.Instance.GetTopDialog<CombineEvoDialog>();
      Tap("CombineEvoDialog/EvosScrollPanel/Celestial_Evo");
      var heroes = dialog.EvoHeroeScrollPanel.GetComponentsInChildren<RPGCharacterInfoCard>().Select(c => c.NameLabel.Text).ToList();
      var costs = new[] { dialog.EvoCostScrollPanel.GetComponentsInChildren<CostItem>().Single().Label.Text, dialog.ResourcesCostPanel.GetComponentsInChildren<dfLabel>().Single().Text };
      Tap("CombineEvoDialog/CombineActionButton");
      var cards = dialog.EvosScrollPanel.GetComponentsInChildren<RPGCharacterInfoCard>().Select(c => c.NameLabel.Text + " " + c.LevelLabel.Text).ToList();
      var made = new[] { Held("Celestial_Evo"), Held("water_evo") };
      TestGame.End(root);

      Assert.Equal(new[] { "Knight", "Mage" }, heroes);
      Assert.Equal(new[] { "1/1", "[sprite gold] [color gold]50[/color]" }, costs);
      Assert.Equal(new[] { "Celestial Evo 1" }, cards);
      Assert.Equal(new[] { 1, 0 }, made);
    }

    // The chosen evo's model stands at the background scene's anchor.
    [Fact]
    public void TheChosenEvosModelStandsAtTheAnchor()
    {
      var root = StartPlaying();
      var dialog = OpenCombine();
      Tap("CombineEvoDialog/EvosScrollPanel/fire_evo");
      GameObject Model() => dialog.CharacterModel.mCharacterModel?.GameObject;
      for (int i = 0; i < 80 && Model()?.transform.parent == null; i++) { PlayerLoop.RunFrame(); System.Threading.Thread.Sleep(25); } // the model loads on real time
      var scene = dialog.CharacterModel.CharacterParent?.GetComponent<CharacterCardEnvironment>();
      var placed = new object[] { Model()?.transform.parent, Model()?.transform.position };
      var anchor = new object[] { scene?.transform, scene?.CharacterAnchor?.transform.position };
      TestGame.End(root);

      Assert.NotNull(scene?.CharacterAnchor);
      Assert.Equal(anchor, placed);
    }

    // Knight's equipped rune, tapped to remove: the box names the hero in its element's colour.
    [Fact]
    public void TheRemoveRuneBoxColoursTheHerosName()
    {
      var root = StartPlaying();
      Tap("TownDialogAlt/CollectionButton");
      Tap("RPGCharacterCollection/ItemsPanel/Hero");
      Tap("RPGCharacterCard/Runes/RuneSlots/Slot1/AddRuneButton");
      Tap("RPGCharacterCard/Runes/RuneScrollPanel/CategoryItem(Clone)");
      Tap("RPGCharacterCard/Runes/RuneInfoPanel/EquipRuneButton");
      Tap("MessageBox/OkButton");
      Tap("RPGCharacterCard/Runes/RuneInfoPanel/EquipRuneButton");
      var box = UIManager.Instance.GetTopDialog<MessageBox>().MessageLabel.Text;
      TestGame.End(root);

      Assert.Equal("Remove Blaze Rune from [color #fb5353]Knight[/color], or break it?", box);
    }

    // Fire Evo's evo cost is a CostItem (its icon, held against needed); its tap, run by CostItem, opens the selector of the
    // dungeons whose loot holds the larva: the forest.
    [Fact]
    public void TheCombinesEvoCostIsACostItem()
    {
      var root = StartPlaying();
      var dialog = OpenCombine();
      Tap("CombineEvoDialog/EvosScrollPanel/fire_evo");
      var cost = dialog.EvoCostScrollPanel.GetComponentsInChildren<CostItem>().Single();
      var shown = new object[] { cost.Label.Text, cost.Icon.Texture?.name, cost.Dialog };
      Tap("CombineEvoDialog/EvoCostScrollPanel/EvoCostItem");
      var selector = UIManager.Instance.GetTopDialog<EvoDungeonSelector>();
      var screen = dfGUIManager.RenderText();
      var dungeons = selector?.EvoDungeonList.MiniCardsScrollPanel.GetComponentsInChildren<DungeonMiniCard>().Select(c => c.Dungeon.Name).ToList();
      TestGame.End(root);

      Assert.Equal(new object[] { "6/3", "fire_larva", dialog }, shown);
      Assert.Equal(new[] { "forest" }, dungeons);
      Assert.Contains("EvoNameLabel (dfLabel) \"Fire Larva\"", screen);
      Assert.Contains("NameLabel (dfLabel) \"Dark Forest\"", screen);
    }
  }
}
