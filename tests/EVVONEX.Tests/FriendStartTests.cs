using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Auth;
using UnityEngine;
using Xunit;
using static EVVONEX.Tests.TestGame;

namespace EVVONEX.Tests
{
  // From the start, on the shipped data and views, with players on one game-server stand-in: the guild create screen
  // goes, the own profile after its cache expires, a guild invite accepted from Mail, a removed friend invited again, chat languages.
  [Collection("frame loop")]
  public class FriendStartTests
  {
    // The guild made, the create screens are gone: closing the guild returns to the town.
    [Fact]
    public void AMadeGuildClosesToTheTown()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        CreateGuild("Knights");
        Click("GuildDialog/CloseButton");
        TestGame.RunFramesUntil(() => UIManager.Instance.GetTopDialog<GuildDialog>() == null);
        var top = UIManager.Instance.TopDialog;
        Quit(a);

        Assert.IsType<TownDialogAlt>(top);
      }
    }

    // The own profile opens once its cached copy has expired (the server's clock 6 minutes on), and is fetched again.
    [Fact]
    public void TheOwnProfileOpensAfterItsCacheExpires()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        var bfid = EVVONEX.Hammer.Hammer.Session.BFID;
        var first = FriendDataManager.Instance.GetExtendedProfileDataImmediate(bfid);
        server.ClockOffset = TimeSpan.FromMinutes(6);
        Click("TownDialogAlt/WellButton"); // a command, whose reply tells the server's time
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Session.Now() > DateTime.UtcNow.AddMinutes(5));
        Click("TownDialogAlt/PlayerPanel");
        var profile = Shows("PlayerProfileDialog");
        var name = Name;
        TestGame.RunFramesUntil(() => FriendDataManager.Instance.GetExtendedProfileDataImmediate(bfid) != first);
        Quit(a);

        Assert.Contains("  NameLabel (dfLabel) \"" + name + "\"", profile);
      }
    }

    // A invites B to the guild; B taps the invite in Mail and joins: the guild opens with both in its roster.
    [Fact]
    public void AGuildInviteIsAcceptedFromMail()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        string aName, bName;
        BFLocalAuthData aDevice, bDevice;
        Invite(server, out aName, out aDevice, out bName, out bDevice, () =>
        {
          CreateGuild("Knights");
          Click("GuildDialog/RosterButton");
          Click("GuildDialog/InviteButton");
        });

        var b = Play(server, bDevice);
        Click("TownDialogAlt/MailButton");
        Shows("Invite to Knights");
        Click("MailDialog/Mail_m1");
        Shows("GuildName (dfLabel) \"Knights\"");
        Click("GuildDialog/RosterButton");
        var roster = Shows("Members 2/30");
        Quit(b);

        Assert.Contains("NameLabel (dfLabel) \"" + bName + "\"", roster);
      }
    }

    // B removes friend A from A's profile; the button offers Add friend, and A is invited again.
    [Fact]
    public void ARemovedFriendIsInvitedAgain()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        string aName, bName;
        BFLocalAuthData aDevice, bDevice;
        Invite(server, out aName, out aDevice, out bName, out bDevice, () => { Click("TownDialogAlt/FriendsButton"); Click("SocialDialog/InviteButton"); });

        var b = Play(server, bDevice);
        Click("TownDialogAlt/FriendsButton");
        Click("SocialDialog/Friend" + aName.Substring(5));
        Click("FriendItemDialog/InviteButton");
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.PlayerFriendList.PendingInviteIDs.Count > 0); // the accept answered
        Click("SocialDialog/CloseButton");
        Click("TownDialogAlt/FriendsButton");
        var friends = EVVONEX.Hammer.Hammer.Sim.PlayerFriendList;
        TestGame.RunFramesUntil(() => friends.IsFriend(aName, false) && friends.PendingInviteIDs.Count == 0);
        Click("SocialDialog/Friend" + aName.Substring(5));
        Shows("FriendLabel (dfLabel) \"Remove friend\"");
        Click("PlayerProfileDialog/InfoPage/FriendButtonGroup/FriendButton");
        Click("MessageBox/OkButton");
        Shows("FriendLabel (dfLabel) \"Add friend\"");
        Click("PlayerProfileDialog/InfoPage/FriendButtonGroup/FriendButton");
        TestGame.RunFramesUntil(() => friends.PendingInviteIDs.Count > 0 || UIManager.Instance.TopDialog is MessageBox);
        var invited = dfGUIManager.RenderText();
        Quit(b);

        Assert.False(friends.IsFriend(aName, false));
        Assert.DoesNotContain("MessageBox", invited);
        Assert.Contains("FriendLabel (dfLabel) \"Invited\"", invited);
      }
    }

    // The chat client asks the server for its languages: the town's channel is English.
    [Fact]
    public void ChatLanguagesComeFromTheServersChannels()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var a = Play(server);
        TestGame.RunFramesUntil(() => EVVONEX.Chat.ChatManager.Instance.Primary.ChannelDesc.IsValid);
        Dictionary<string, int> languages = null;
        EVVONEX.Chat.ChatManager.Instance.Client.RequestLanguages(l => languages = l, e => Assert.Fail(e));
        TestGame.RunFramesUntil(() => languages != null);
        Quit(a);

        Assert.Equal(new Dictionary<string, int> { { "en", 1 } }, languages);
      }
    }
  }
}
