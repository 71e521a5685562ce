using System.Collections.Generic;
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
    // Job 39's error path, from the start: the device's cached guest is one the sign-in refuses; a new guest is made and plays.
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

    // Job 44, on the plugin listener the start sets up: a native two-button alert answers the tapped button only.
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
  }
}
