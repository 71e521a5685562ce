using System.Collections.Generic;
using System.Linq;
using AndroidJava;
using EVVONEX.Auth;
using EVVONEX.Hammer;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class ServicesTests
  {
    // Guest sign-in's error path, from the start: the device's cached guest is one the sign-in refuses; a new guest is made and plays.
    [Fact]
    public void GuestLoginMakesANewGuestWhenTheCachedOneIsRefused()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        BFAuth.DeleteCachedAuthData();
        BFAuth.SetCachedAuthData("bfguest", new BFLocalAuthData { provider = "bfguest", bfid = "999999", token = "stale" });
        var root = TestGame.StartTown(server);
        var guest = BFAuth.GetCachedAuthData("bfguest");
        var playing = Hammer.Hammer.Session.BFID;
        TestGame.End(root);

        Assert.NotEqual("999999", guest.bfid);
        Assert.Equal(guest.bfid, playing.ToString());
      }
    }

    // On the plugin listener the start sets up: a native two-button alert answers the tapped button only.
    [Fact]
    public void TwoButtonAlertAnswersOnlyTheTappedButton()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        var tapped = new List<string>();
        UnityPlayerActivity.ChooseButton = (title, message, buttons) => 1;
        try
        {
          BFNativeAppUtility.Show2ButtonNativeAlert("Quit?", "Leave the game?", "Stay", () => tapped.Add("stay"), "Leave", () => tapped.Add("leave"));
          TestGame.RunFramesUntil(() => tapped.Count > 0);
          PlayerLoop.RunFrame();
        }
        finally
        {
          UnityPlayerActivity.ChooseButton = (title, message, buttons) => 0;
          TestGame.End(root);
        }

        Assert.Equal(new[] { "leave" }, tapped);
      }
    }

    // Stats across a reopened stats session: a stat still queued when the town's Link account reopens the session goes out.
    [Fact]
    public void AStatQueuedWhenLinkAccountReopensTheSessionGoesOut()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        TestGame.RunFramesUntil(() => server.Stats.Any(s => (string)s["n"] == "main_menu"));
        var session = EVVONEX.Hammer.Hammer.Session.SessionID;
        TestGame.Click("TownDialogAlt/GuildButton");
        TestGame.Click("GuildCreateOrSearchDialog/CreateButton");
        TestGame.Click("GuildCreateDialog/CloseButton");
        TestGame.Click("GuildCreateOrSearchDialog/CloseButton");
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is TownDialogAlt && UIManager.Instance.TopDialog.IsFocused);
        TestGame.Tap("TownDialogAlt/LinkAccountButton");
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Session.SessionID != session);
        TestGame.RunFramesUntil(() => server.Stats.Any(s => (string)s["n"] == "guild_create"), failure: () => "guild_create not sent");
        TestGame.End(root);
      }
    }
  }
}
