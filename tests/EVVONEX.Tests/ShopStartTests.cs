using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  // The shop's paths from the start, on the shipped data and views, against the game server's stand-in.
  [Collection("frame loop")]
  public class ShopStartTests
  {
    // Starts the game on the server (its clock moved by clock_), taps the title and waits for the town; run_ gets the server,
    // then the start is undone.
    static void FromTheTown(Action<GameServer.LocalGameServer> run_, TimeSpan clock_ = default)
    {
      using (var server = new GameServer.LocalGameServer { ClockOffset = clock_ })
      {
        var root = TestGame.StartTown(server);
        try { run_(server); }
        finally { TestGame.End(root); }
      }
    }

    static void Click(string path_)
    {
      TestGame.RunFramesUntil(() => dfGUIManager.Find(path_) != null);
      Assert.True(dfGUIManager.Find(path_).DoClick());
      PlayerLoop.RunFrame();
    }

    static long Value(string name_) => Convert.ToInt64(((IGettable)Hammer.Hammer.Sim.Player.ScriptGet(name_)).Get());
    static long Gold => Value("gold");

    // Shop: stamina for gold (100 -> 40, and the first purchase quest pays 10), a second one when short shows the cost's message and the mini shop's top-up (closed: nothing taken); gems for real
    // money go to billing, whose stand-in does not pay: nothing granted; the ad item pays 50 gold once the ad is watched.
    [Fact]
    public void ShopSellsForGoldRefusesWhenShortAndUnpaidAndGrantsAfterTheAd()
    {
      FromTheTown(server =>
      {
        Click("TownDialogAlt/ShopButton");
        Assert.Contains("Balance_gold (dfButton) \"Gold 100\"", dfGUIManager.RenderText());
        Click("ShopDialog/stamina_pack");
        Click("ShopConfirmationDialog/OkButton");
        TestGame.RunFramesUntil(() => Gold == 50);
        Click("ShopDialog/stamina_pack");
        Click("ShopConfirmationDialog/OkButton");
        TestGame.RunFramesUntil(() => dfGUIManager.Find("MiniShopDialog/MessageLabel") != null);
        Assert.Contains("MessageLabel (dfLabel) \"Not enough Gold", dfGUIManager.RenderText());
        Assert.Contains("MiniShopItem(Clone) (dfButton) \"50 free gold  Watch ad\"", dfGUIManager.RenderText());
        Click("MiniShopDialog/CloseButton");
        Assert.Equal(50L, Gold);
        var why = new List<LocalizedString>();
        Assert.False(RPGData.LoadedData.GetByID<ProtoShopItem>(4001).PurchaseAction.CanExecute(Hammer.Hammer.Sim.Context, null, why));
        Assert.Equal("You cannot afford this.", (string)why.Single());

        var gems = Value("gems");
        Click("ShopDialog/gem_pouch");
        Click("ShopConfirmationDialog/OkButton");
        Assert.True(Hammer.Hammer.PurchaseInProgress);
        TestGame.RunFramesUntil(() => !Hammer.Hammer.PurchaseInProgress);
        Assert.Equal(gems, Value("gems"));

        Click("ShopDialog/ad_gold");
        TestGame.RunFramesUntil(() => Gold == 100);
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("\"Gold 100\""));
      });
    }

    // Shared values: the town well's button runs the operation toss_coin on the stand-in's shared record (a gold paid each
    // time, the command toss_coin); the record keeps the coins across tosses and the popup shows the coins the reply left.
    // The game is saved after a toss, its popup still queued: a player quitting at once finds both gold paid on return.
    [Fact]
    public void TownWellTossModifiesTheSharedRecord()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        Click("TownDialogAlt/WellButton");
        TestGame.RunFramesUntil(() => Gold == 99);
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("\"Coins in the well: 1\""));
        Click("TutorialPopUp/Button");
        Click("TownDialogAlt/WellButton");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("\"Coins in the well: 2\""));
        Click("TutorialPopUp/Button");
        Click("TownDialogAlt/WellButton");
        TestGame.RunFramesUntil(() => Gold == 97);
        TestGame.Quit(root);
        root = TestGame.StartTown(server, returning: true);
        var gold = Gold;
        TestGame.End(root);
        Assert.Equal(97L, gold);
      }
    }

    // The town's ad offer is the data's ad item: a tap plays the ad and pays its gold (and the first purchase quest's 10).
    [Fact]
    public void TownAdOfferPlaysTheAd()
    {
      FromTheTown(server =>
      {
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("AdOfferIcon (dfTextureSprite) [ad_gold]"));
        Click("TownDialogAlt/AdOfferButton");
        TestGame.RunFramesUntil(() => Gold == 160);
      });
    }

    // Quests: the town starts the first purchase quest (campaign); a purchase completes it and it pays its gold once.
    [Fact]
    public void QuestCompletesOnAPurchaseAndPays()
    {
      FromTheTown(server =>
      {
        TestGame.RunFramesUntil(() => Hammer.Hammer.Sim.Player.Children.OfType<Quest>().Any());
        Click("TownDialogAlt/QuestsButton");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("\"Buy something in the shop 0/1\""));
        Assert.Contains("Category_campaign (dfButton) \"> Campaign\"", dfGUIManager.RenderText());
        Click("QuestsDialog/CloseButton");
        Click("TownDialogAlt/ShopButton");
        Click("ShopDialog/ad_gold");
        TestGame.RunFramesUntil(() => Gold == 160);
        Click("ShopDialog/CloseButton");
        Click("TownDialogAlt/QuestsButton");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("\"Buy something in the shop 1/1\""));
        for (int i = 0; i < 10; i++) PlayerLoop.RunFrame();
        Assert.Equal(160L, Gold);
      });
    }

    // Daily reward: the town's check gives today's reward; Claim pays it once and is disabled after.
    [Fact]
    public void DailyRewardIsClaimedOnce()
    {
      FromTheTown(server =>
      {
        TestGame.RunFramesUntil(() => Hammer.Hammer.Sim.Player.EligableForAnyDailyReward);
        Click("TownDialogAlt/DailyRewardsButton");
        Assert.Contains("TitleLabel (dfLabel) \"Daily rewards\"", dfGUIManager.RenderText());
        Assert.Contains("Reward1 (dfButton) \"Day 1: 25 gold\"", dfGUIManager.RenderText());
        Assert.Contains("ClaimButton (dfButton) \"Claim\"", dfGUIManager.RenderText());
        Click("DailyRewardDialog/ClaimButton");
        TestGame.RunFramesUntil(() => Gold == 125);
        Click("TownDialogAlt/DailyRewardsButton");
        Assert.Contains("ClaimButton (dfButton) \"Claim\" disabled", dfGUIManager.RenderText());
      });
    }

    // A new server day, on a stand-in whose clock is just before midnight: at midnight today's ads count from zero again,
    // and the new game day gives the next daily reward.
    [Fact]
    public void NewServerDayRunsItsResets()
    {
      FromTheTown(server =>
      {
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("AdOfferIcon (dfTextureSprite) [ad_gold]"));
        Click("TownDialogAlt/AdOfferButton");
        TestGame.RunFramesUntil(() => Value("ads_watched_today") == 1);
        Click("TownDialogAlt/DailyRewardsButton");
        Click("DailyRewardDialog/ClaimButton");
        TestGame.RunFramesUntil(() => !Hammer.Hammer.Sim.Player.EligableForAnyDailyReward);
        var day = Hammer.Hammer.Sim.CurrentServerDay;
        TestGame.RunFramesUntil(() => Hammer.Hammer.Sim.CurrentServerDay == day + 1);
        TestGame.RunFramesUntil(() => Value("ads_watched_today") == 0 && Hammer.Hammer.Sim.Player.EligableForAnyDailyReward);
      }, DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow - TimeSpan.FromSeconds(6));
    }

    // The town's guide: a tip; OK, then the name input, where an empty name is taken as the code takes it (the player
    // stays without a name); the Guild Hall's scripted dialog greets; its OK leaves a mini tip and runs the welcome gift (an
    // anonymous action that queues another).
    [Fact]
    public void TownTipNameInputScriptedDialogAndAchievementToasterShowOnTheirRoute()
    {
      FromTheTown(server =>
      {
        Click("TownDialogAlt/GuideButton");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("Title (dfLabel) \"Welcome to town\""));
        Click("TutorialPopUp/Button");
        TestGame.RunFramesUntil(() => dfGUIManager.Find("GenericInputDialogWide/TextBox") != null);
        Assert.Contains("TitleLabel (dfLabel) \"What is your name?\"", dfGUIManager.RenderText());
        ((dfTextbox)dfGUIManager.Find("GenericInputDialogWide/TextBox")).EnterText("");
        TestGame.RunFramesUntil(() => dfGUIManager.Find("guild_hall_welcome/OkButton") != null);
        Assert.False(Hammer.Hammer.Sim.Player.HasName);
        Assert.Contains("Greeting (dfLabel) \"Welcome to the Guild Hall!\"", dfGUIManager.RenderText());
        Click("guild_hall_welcome/OkButton");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("Text (dfLabel) \"Gold buys stamina in the shop.\""));
        Assert.NotNull(UIManager.Instance.GetTopDialog<TutorialMiniPopUp>());
        TestGame.RunFramesUntil(() => Gold == 105); // the welcome gift, an anonymous action
        Assert.Equal(0L, Value("stamina"));
        TestGame.RunFramesUntil(() => Value("stamina") == 10); // its queued rest, a second later
      });
    }

    // Scheduled events: the town fetches the stand-in's schedule; the gold festival running now starts (a festival token)
    // and sets a local notification for an hour before its end, which the device's notification centre (its stand-in) logs.
    [Fact]
    public void ScheduledEventFromTheServerStartsAndSetsItsNotification()
    {
      var log = new System.IO.StringWriter();
      var stdout = Console.Out;
      Console.SetOut(log);
      try
      {
        FromTheTown(server =>
        {
          TestGame.RunFramesUntil(() => Value("festival_tokens") == 1);
          var end = Hammer.Hammer.LocalNotifications["gold_festival_end"];
          Assert.Equal("The gold festival ends in an hour!", end.Value);
          Assert.InRange(end.Key - DateTime.UtcNow, TimeSpan.FromHours(46), TimeSpan.FromHours(47));
          TestGame.RunFramesUntil(() => log.ToString().Contains("[Notifications] scheduled gold_festival_end"));
        });
      }
      finally { Console.SetOut(stdout); }

      Assert.Contains(": The gold festival ends in an hour!", log.ToString());
    }

    // Mail: a new player's box is empty; the stand-in's system mail (a reward, a guild tournament's loot) then arrives, is
    // listed formatted, and a tap claims the reward's gold; the unread count drops.
    [Fact]
    public void SystemMailArrivesIsProcessedByATapAndTheCountDrops()
    {
      FromTheTown(server =>
      {
        Click("TownDialogAlt/MailButton");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("Empty (dfButton) \"No messages\""));
        Assert.Contains("Unread: 0", dfGUIManager.RenderText());
        Click("MailDialog/CloseButton");
        server.ClockOffset = TimeSpan.FromMinutes(1);
        Click("TownDialogAlt/MailButton");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("Unread: 1"));
        Assert.Contains("Mail_system0 (dfButton) \"The Guild Hall: A gift for a new adventurer - Here are 30 gold to spend in the shop.\"", dfGUIManager.RenderText());
        Click("MailDialog/Mail_system0");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("Unread: 0"));
        Assert.Equal(130L, Gold);
        Assert.Contains("UnreadMessageCountLabel (dfLabel) \"0\"", dfGUIManager.RenderText());
        Assert.Contains("Mail_system0 (dfButton) \"The Guild Hall: A gift for a new adventurer - Here are 30 gold to spend in the shop.\" disabled", dfGUIManager.RenderText());
      });
    }
  }
}
