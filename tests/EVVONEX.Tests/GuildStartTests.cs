using System.Linq;
using System.Text.RegularExpressions;
using EVVONEX.Auth;
using UnityEngine;
using Xunit;
using static EVVONEX.Tests.TestGame;

namespace EVVONEX.Tests
{
  // Guilds, friends, profiles and chat from the start, on the shipped data and views, with players on one game-server stand-in.
  [Collection("frame loop")]
  public class GuildStartTests
  {
    // Short of the cost, the mini shop sells gold for gems; with enough, the guild is created; an empty name is refused
    // and asked again; the named guild shows its bonus ability, whose info opens.
    [Fact]
    public void CreateAGuildFromTheStart()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        Click("TownDialogAlt/GuildButton");
        Click("GuildCreateOrSearchDialog/CreateButton");
        Click("GuildCreateDialog/CreateButton");
        var shop = Shows("MiniShopDialog");
        Click("MiniShopDialog/MiniShopItem(Clone)");
        Click("ShopConfirmationDialog/OkButton");
        Shows("[color gold]150[/color]");
        Click("GuildCreateDialog/CreateButton");
        Type("GenericInputDialogWide/TextBox", "");
        var empty = Shows("MessageBox");
        Click("MessageBox/OkButton");
        Type("GenericInputDialogWide/TextBox", "Knights");
        var guild = Shows("GuildName (dfLabel) \"Knights\"");
        Click("GuildDialog/ActionButton");
        var ability = Shows("AbilityInfoDialog");
        Click("AbilityInfoDialog/CloseButton");
        Quit(a);

        Assert.Contains("MessageLabel (dfLabel) \"Not enough Gold.\"", shop);
        Assert.Contains("MiniShopItem(Clone) (dfButton) \"Gold pack  [sprite \"gem\"] [color gold]10[/color]\"", shop);
        Assert.Contains("MessageLabel (dfLabel) \"Give the guild a name.\"", empty);
        Assert.Contains("NameLabel (dfLabel) \"Thunder Shout\"", guild);
        Assert.Contains("DescriptionLabel (dfLabel) \"The guild's heroes strike harder.\"", ability);
      }
    }

    // An invite to a name nobody has fails in words; a guild whose founder gave no name is found under the data's default name.
    [Fact]
    public void AnUnknownNameAndANamelessGuildReadInWords()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        Click("TownDialogAlt/FriendsButton");
        Click("SocialDialog/InviteButton");
        Type("GenericInputDialog/TextBox", "Nobody");
        var failed = Shows("MessageBox");
        Click("MessageBox/OkButton");
        Click("SocialDialog/CloseButton");
        FoundGuild();
        Click("GenericInputDialogWide/CancelButton");
        Quit(a);

        var b = Play(server);
        Click("TownDialogAlt/GuildButton");
        Click("GuildCreateOrSearchDialog/SearchButton");
        Type("GuildSearchDialog/SearchBox", "");
        Click("GuildSearchDialog/SearchButton");
        var found = Shows("GuildSearchResult(Clone)");
        Quit(b);

        Assert.Contains("MessageLabel (dfLabel) \"The friend request failed. Try again later.\"", failed);
        Assert.Matches("GuildSearchResult\\(Clone\\) \\(dfButton\\) \"Guild [0-9]+\"", found);
      }
    }

    // A invites B by name; B finds the guild by a part of its name (an empty name lists every guild) and joins;
    // A's roster lists both and sorts by name; A mails the guild, B's unread count and mail show it; A kicks B, and B is mailed so.
    [Fact]
    public void AnInvitedPlayerFindsJoinsIsMailedAndKicked()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        string aName, bName;
        BFLocalAuthData aDevice, bDevice;
        Invite(server, out aName, out aDevice, out bName, out bDevice, () => { CreateGuild("Knights"); Click("GuildDialog/RosterButton"); Click("GuildDialog/InviteButton"); });

        var b = Play(server, bDevice);
        Click("TownDialogAlt/GuildButton");
        Click("GuildCreateOrSearchDialog/SearchButton");
        Type("GuildSearchDialog/SearchBox", "");
        Click("GuildSearchDialog/SearchButton");
        var all = Shows("GuildSearchResult(Clone) (dfButton) \"Knights\"");
        Type("GuildSearchDialog/SearchBox", "kni");
        Click("GuildSearchDialog/SearchButton");
        Click("GuildSearchDialog/GuildSearchResult(Clone)");
        var invited = Shows("JoinLabel (dfLabel) \"Join\"");
        Click("GuildDialog/JoinButton");
        Shows("PendingButton");
        Quit(b);

        var a = Play(server, aDevice);
        Click("TownDialogAlt/GuildButton");
        Click("GuildDialog/RosterButton");
        Click("GuildDialog/SortButton");
        var roster = Shows("Sort: Name");
        Click("GuildDialog/SendMailButton");
        Type("SendMessageDialog/SubjectBox", "Hello");
        ((dfTextbox)dfGUIManager.Find("SendMessageDialog/MessageTextBox")).Text = "Welcome";
        Click("SendMessageDialog/SendButton");
        Shows("FlashyPopup (dfLabel) \"Mail sent\"");
        Click("GuildDialog/KickButton");
        Click("MessageBox/OkButton");
        var kicked = Shows("Members 1/30");
        Quit(a);

        b = Play(server, bDevice);
        Click("TownDialogAlt/MailButton");
        Shows("\"" + aName + ": Hello - Welcome\"");
        TestGame.RunFramesUntil(() => Regex.IsMatch(dfGUIManager.RenderText(), "UnreadMessageCountLabel \\(dfLabel\\) \"[345]\"")); // guild invite, guild mail, kick (and the system mail when due)
        var mail = dfGUIManager.RenderText();
        Quit(b);

        Assert.Contains("Members 2/30", roster);
        Assert.Matches("NameLabel \\(dfLabel\\) \"Guest[0-9]+\"[^$]*RankLabel \\(dfLabel\\) \"Member\"", roster.Replace("\n", " "));
        Assert.DoesNotContain("NameLabel (dfLabel) \"" + bName + "\"", kicked);
        Assert.Contains("(dfButton) \"" + aName + ": Invite to Knights - ", mail);
        Assert.Contains(": Removed from Knights - You are no longer in Knights.\"", mail);
      }
    }

    // A, who claimed the Guild Hall's gift (Town visitor), invites B by name from the friends screen; B reads the
    // invite in Mail, finds A among those who invited them, accepts on A's card; each opens the other's profile from the friends list
    // (A's shows Town visitor done that day and its points); A reads the acceptance in Mail.
    [Fact]
    public void FriendsInviteAcceptAndOpenEachOthersProfile()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        string aName, bName;
        BFLocalAuthData aDevice, bDevice;
        Invite(server, out aName, out aDevice, out bName, out bDevice, () =>
        {
          Click("TownDialogAlt/GuideButton");
          Click("TutorialPopUp/Button");
          Type("GenericInputDialogWide/TextBox", Name);
          Click("guild_hall_welcome/OkButton");
          Click("TownDialogAlt/FriendsButton");
          Click("SocialDialog/InviteButton");
        });

        var b = Play(server, bDevice);
        Click("TownDialogAlt/MailButton");
        var invite = Shows("\"" + aName + ": Friend invite - ");
        Click("MailDialog/CloseButton");
        Click("TownDialogAlt/FriendsButton");
        Shows("\"" + aName + "\"");
        Click("SocialDialog/Friend" + aName.Substring(5));
        var card = Shows("FriendItemDialog");
        Click("FriendItemDialog/InviteButton");
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.PlayerFriendList.PendingInviteIDs.Count > 0); // the accept answered
        Click("SocialDialog/CloseButton");
        Click("TownDialogAlt/FriendsButton");
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.PlayerFriendList.Friends.Values.Any(f => f.Name == aName && !f.IsSuggested));
        Click("SocialDialog/Friend" + aName.Substring(5));
        var aProfile = Shows("FriendLabel (dfLabel) \"Remove friend\"");
        Quit(b);

        var a = Play(server, aDevice);
        Click("TownDialogAlt/FriendsButton");
        Click("SocialDialog/Friend" + bName.Substring(5));
        var bProfile = Shows("  NameLabel (dfLabel) \"" + bName + "\"");
        Click("PlayerProfileDialog/CloseButton");
        Click("SocialDialog/CloseButton");
        Click("TownDialogAlt/MailButton");
        var accepted = Shows("\"" + bName + ": Friend invite accepted - ");
        Quit(a);

        Assert.Contains("\"" + aName + ": Friend invite - " + aName + " would like to be your friend.\"", invite);
        Assert.Contains("\"" + bName + ": Friend invite accepted - " + bName + " is now your friend.\"", accepted);
        Assert.Contains("Title (dfLabel) \"Town visitor\"", aProfile);
        Assert.Contains("ProgressLabel (dfLabel) \"Completed on " + System.DateTime.UtcNow.ToShortDateString() + "\"", aProfile);
        Assert.Contains("AchievementPointsLabel (dfLabel) \"10\"", aProfile);
        Assert.Contains("NameLabel (dfLabel) \"" + aName + "\"", card);
        Assert.Contains("NameLabel (dfLabel) \"" + aName + "\"", aProfile.Substring(aProfile.IndexOf("PlayerProfileDialog")));
        Assert.Contains("PlayerProfileDialog", aProfile);
        Assert.DoesNotContain("Tab_currency", aProfile); // another player's profile: no currencies
        Assert.Contains("FriendLabel (dfLabel) \"Remove friend\"", bProfile);
      }
    }

    // A line A says in the town's chat box shows in B's town.
    [Fact]
    public void AChatLineSentByOnePlayerShowsAtTheOther()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        var aName = Name;
        TestGame.RunFramesUntil(() => EVVONEX.Chat.ChatManager.Instance.Primary.ChannelDesc.IsValid);
        Type("TownDialogAlt/InputBox", "Hello from A");
        Shows("MessageLabel (dfLabel) \"" + aName + ": Hello from A\"");
        Quit(a);
        var b = Play(server);
        var town = Shows("MessageLabel (dfLabel) \"" + aName + ": Hello from A\"");
        Quit(b);

        Assert.Contains("InputBox (dfTextbox)", town);
      }
    }
  

    // My Dungeon -> Raid -> scout -> attack: the arena won, the results tapped through (the game reports trophies and crowns), back to the town.
    static void Raid()
    {
      Click("TownDialogAlt/MyDungeonButton");
      Click("RPGDungeonRoomView/RaidButton");
      Click("ChoosePvPDungeon/OpponentPanel/OpponentBanner(Clone)/ScoutButton");
      Click("ScoutPvPDungeonDialog/ItemsPanel/AttackButton");
      TestGame.RunFramesUntil(() => dfGUIManager.Find("PVPResultsDialog") != null);
      for (int i = 0; i < 8; i++) { PlayerLoop.RunFrame(); dfGUIManager.Find("PVPResultsDialog")?.DoClick(); }
      while (!(UIManager.Instance.TopDialog is TownDialogAlt)) UIManager.Instance.PopDialog(UIManager.Instance.TopDialog);
      TestGame.RunFramesUntil(Sent);
    }

    // A run cleared, the player's profile (served from the player's game on the stand-in) shows the
    // campaign, the heroes by colour and the currencies.
    [Fact]
    public void TheProfileShowsThePlayersHeroesCampaignAndCurrencies()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        Click("TownDialogAlt/PVEButton");
        Click("WorldMapDialog/ItemsPanel/forest");
        Click("MessageBox/OkButton");
        var device = Quit(a);
        a = Play(server, device);
        Click("TownDialogAlt/PlayerPanel");
        var profile = Shows("PlayerProfileDialog");
        Click("PlayerProfileDialog/Tab_currency");
        var currencies = Shows("NameLabel (dfLabel) \"Gold\"");
        Quit(a);

        Assert.Contains("NormalProgressLabel (dfLabel) \"1/1\"", profile);
        Assert.Contains("TotalPowerLabel (dfLabel) \"2/2\"", profile);
        Assert.Contains("Fire (dfLabel) \"1/1\"", profile);
        Assert.Matches("NameLabel \\(dfLabel\\) \"Gold\"\\s*AmountLabel \\(dfLabel\\) \"100\"", currencies);
      }
    }

    // Founding a guild unlocks Founder; A, with no title yet, chooses it on the own profile's
    // title list, and B, A's friend, sees it on A's profile.
    [Fact]
    public void AFounderChoosesTheTitleAndAFriendSeesIt()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        string aName, bName, titles = null;
        BFLocalAuthData aDevice, bDevice;
        Invite(server, out aName, out aDevice, out bName, out bDevice, () =>
        {
          CreateGuild("Founders");
          while (!(UIManager.Instance.TopDialog is TownDialogAlt)) UIManager.Instance.PopDialog(UIManager.Instance.TopDialog);
          Click("TownDialogAlt/PlayerPanel");
          Click("PlayerProfileDialog/ChangeTitleButton");
          titles = Shows("\"Founder\"");
          Assert.True(dfGUIManager.Find("TitleSelectDialog").GetComponentsInChildren<dfLabel>().First(l => l.Text == "Founder").DoClick());
          Click("TitleSelectDialog/CloseButton");
          TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is PlayerProfileDialog p && p.IsFocused, failure: () => "" + UIManager.Instance.TopDialog);
          Click("PlayerProfileDialog/CloseButton");
          TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is TownDialogAlt t && t.IsFocused);
          Click("TownDialogAlt/FriendsButton");
          Click("SocialDialog/InviteButton");
        });

        var b = Play(server, bDevice);
        Click("TownDialogAlt/FriendsButton");
        Click("SocialDialog/Friend" + aName.Substring(5));
        Click("FriendItemDialog/InviteButton");
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.PlayerFriendList.PendingInviteIDs.Count > 0); // the accept answered
        Click("SocialDialog/CloseButton");
        Click("TownDialogAlt/FriendsButton");
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.PlayerFriendList.Friends.Values.Any(f => f.Name == aName && !f.IsSuggested));
        Click("SocialDialog/Friend" + aName.Substring(5));
        var aProfile = Shows("PlayerProfileDialog");
        Quit(b);

        Assert.Contains("SelectedTitleNameLabel (dfLabel) \"No title\"", titles);
        Assert.Contains("TitleLabel (dfLabel) \"Founder\"", aProfile);
      }
    }

    // While the guild cup runs, the guild's roster shows the crowns each member's game reports.
    [Fact]
    public void TheRosterShowsTheCrownsTheMembersWon()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        Raid();
        CreateGuild("Crowns");
        Click("GuildDialog/RosterButton");
        var roster = Shows("Members 1/30");
        Quit(a);

        Assert.Contains("CrownsLabel (dfLabel) \"3\"", roster);
      }
    }

    // At the cup's end the stand-in ranks the guilds by crowns; B's guild, with none, is mailed 2nd place and its loot.
    [Fact]
    public void AtTheCupsEndEachMemberIsMailedItsGuildsPlace()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        Raid();
        CreateGuild("Winners");
        Quit(a);
        var b = Play(server);
        var before = Shows("TownDialogAlt");
        CreateGuild("Others");
        var device = Quit(b);
        server.ClockOffset = System.TimeSpan.FromHours(25);
        b = Play(server, device);
        Click("TownDialogAlt/MailButton");
        var mail = Shows("Guild Cup: your guild placed #2");
        Quit(b);

        Assert.DoesNotContain("Guild Cup", before);
      }
    }

    // Leaders lists the trophies board, which ranks the players by the trophies their games report.
    [Fact]
    public void LeadersRanksThePlayersByTrophies()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var b = Play(server);
        var bName = Name;
        Quit(b);
        var a = Play(server);
        var aName = Name;
        Raid();
        Click("TownDialogAlt/LeadersButton");
        var leaders = Shows("RankingsDialog");
        Click("RankingsDialog/trophies");
        var board = Shows("Row2");
        Quit(a);

        Assert.Contains("TitleLabel (dfLabel) \"Leaders\"", leaders);
        Assert.Contains("Row1 (dfButton) \"1. " + aName + ": 12\"", board);
        Assert.Contains("Row2 (dfButton) \"2. " + bName + ": 9\"", board);
      }
    }

    // The name given in the guide's name input and the achievement the Guild
    // Hall's gift unlocks are kept by the stand-in; the own profile shows both at once (the achievement done that day, its points).
    [Fact]
    public void TheNameGivenIsTheProfilesName()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        Click("TownDialogAlt/GuideButton");
        Click("TutorialPopUp/Button");
        Type("GenericInputDialogWide/TextBox", "Bartholomew");
        Click("guild_hall_welcome/OkButton");
        Click("TownDialogAlt/PlayerPanel");
        var profile = Shows("AchievementPointsLabel (dfLabel) \"10\"");
        Quit(a);

        Assert.Contains("NameLabel (dfLabel) \"Bartholomew\"", profile);
        Assert.Contains("Title (dfLabel) \"Town visitor\"", profile);
        Assert.Contains("YourProgressLabel (dfLabel) \"You completed it on " + System.DateTime.UtcNow.ToShortDateString() + "\"", profile);
      }
    }
  }
}
