using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class ScreenTests
  {
    // A player in a started game, with no server behind it.
    static void StartGame(Dictionary<int, ProtoSimObject> protos)
    {
      TestGame.StartGame(new RPGData { ProtoSimObjects = protos, Strings = new Dictionary<string, LocalizedString> { { "ability_level", new LocalizedString("Level {0}") } } });
    }

    // Loot on a reward panel: members of a display group fold into the group's item (listed in its tip),
    // the items stand in a centred grid row.
    [Fact]
    public void RewardsFoldGroupsIntoACentredGrid()
    {
      var go = new GameObject("Rewards");
      var rewards = go.AddComponent<RewardSubItemContainer>();
      rewards.RewardSubItemPrefab = Resources.Load<RewardSubItem>("UI/Prefabs/RewardSubItem");
      rewards.RewardSubItemPrefab.GetControl().Size = new Vector2(50, 50);
      go.GetComponent<dfPanel>().Width = 200;
      rewards.Initialize(new List<Dictionary<string, object>> {
        new Dictionary<string, object> { { "type", "display_group" }, { "display_group", "chest" }, { "name", "Chest" } },
        new Dictionary<string, object> { { "type", "gold" }, { "display_group", "chest" }, { "name", "Gold" }, { "value", 100 } },
        new Dictionary<string, object> { { "type", "gems" }, { "name", "Gems" }, { "value", 5 } } },
        n => new RewardSubItemContainer.GridState { Columns = 2, ItemSpacing = new Vector2(10, 0) });
      var items = go.GetComponent<dfPanel>().Controls;
      var names = items.ConvertAll(c => c.GetComponent<RewardSubItem>().NameLabel.Text);
      var xs = items.ConvertAll(c => c.RelativePosition.x);
      var tip = items[0].GetComponent<ToolTip>().Text;
      var amount = items[1].GetComponent<RewardSubItem>().AmountLabel.Text;
      Object.Destroy(go);
      PlayerLoop.RunFrame();

      Assert.Equal(new[] { "Chest", "Gems" }, names);
      Assert.Equal(new[] { 45f, 105f }, xs);
      Assert.Equal("Gold", tip);
      Assert.Equal("5", amount);
    }

    // Not enough gems: the box says so; Buy closes it and opens the shop with its items.
    [Fact]
    public void InsufficientResourceBuyOpensTheShop()
    {
      StartGame(new Dictionary<int, ProtoSimObject> { { 7, new ProtoShopItem { Name = "gem_pack", ProtoID = 7, FriendlyNameDirect = new LocalizedString("Gem pack") } } });
      UIManager.Instance.PushDialog<InsufficientResourceDialog>(new InsufficientResourceDialog.SetupState {
        resource = InsufficientResourceDialog.ResourceType.Gems, message = new LocalizedString("Not enough gems"),
        resourceSprite = "gem", resourceCount = 5, buyText = new LocalizedString("Buy") });
      PlayerLoop.RunFrame();
      Assert.Contains("Message (dfLabel) \"Not enough gems\"", dfGUIManager.RenderText());

      Assert.True(dfGUIManager.Find("InsufficientResourceDialog/BuyButton").DoClick());
      PlayerLoop.RunFrame();
      var screen = dfGUIManager.RenderText();
      var shop = UIManager.Instance.GetTopDialog<ShopDialog>();
      UIManager.Instance.PopDialog(shop);
      PlayerLoop.RunFrame();

      Assert.DoesNotContain("InsufficientResourceDialog", screen);
      Assert.Contains("gem_pack (dfButton) \"Gem pack\"", screen);
    }

    static ProtoAbility Ability(string name, string text) => new ProtoAbility { Name = name, UX = new ProtoUX { Name = name, FriendlyName = new LocalizedString(name), Description = new LocalizedString(text) } };

    // Ability detail: name, level and what the ability and its upgrade do; Close pops it.
    [Fact]
    public void AbilityInfoShowsTheAbilityAndCloses()
    {
      StartGame(new Dictionary<int, ProtoSimObject>());
      RPGData.LoadedData.Abilities = new Dictionary<string, ProtoAbility> { { "thunder_shout_2", Ability("thunder_shout_2", "Stuns all") } };
      UIManager.Instance.PushDialog<AbilityInfoDialog>(new AbilityInfoDialog.SetupState {
        AbilityState = new AbilityInfoCard.State { ProtoAbility = Ability("thunder_shout_1", "Stuns one"), Level = 2 } });
      PlayerLoop.RunFrame();
      var screen = dfGUIManager.RenderText();
      Assert.True(dfGUIManager.Find("AbilityInfoDialog/CloseButton").DoClick());
      PlayerLoop.RunFrame();

      Assert.Contains("NameLabel (dfLabel) \"thunder_shout_1\"", screen);
      Assert.Contains("LevelLabel (dfLabel) \"Level 2\"", screen);
      Assert.Contains("DescriptionLabel (dfLabel) \"Stuns one\"", screen);
      Assert.Contains("UpgradedDescriptionLabel (dfLabel) \"Stuns all\"", screen);
      Assert.DoesNotContain("AbilityInfoDialog", dfGUIManager.RenderText());
    }
  }
}
