using System.Linq;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class StartTests
  {
    // Job 1 as run: Hammer on the game server's stand-in makes this device's guest and opens the session with it, shows the
    // title from the shipped data; a tap opens the town, whose "main menu shown" stat goes out under the game session.
    [Fact]
    public void StartSignsInAsGuestShowsTheTitleAndATapOpensTheTown()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        EVVONEX.Auth.BFAuth.DeleteCachedAuthData();
        var root = TestGame.StartOn(server.Url);
        TestGame.RunFramesUntil(() => dfGUIManager.Find("TitleDialog/TapToPlayLabel") != null);
        var title = dfGUIManager.RenderText();
        Assert.True(dfGUIManager.Find("TitleDialog/TapToPlayLabel").DoClick());
        TestGame.RunFramesUntil(() => server.Stats.Any(s => (string)s["n"] == "main_menu"));
        var screen = dfGUIManager.RenderText();
        var session = EVVONEX.Hammer.Hammer.Session.SessionID;
        var guest = EVVONEX.Auth.BFAuth.GetCachedAuthData("bfguest");
        TestGame.End(root);

        Assert.Contains("TapToPlayLabel (dfLabel) \"Tap to play\"", title);
        Assert.Contains("  ShopButton (dfButton)", screen);
        Assert.DoesNotContain("TitleDialog", screen);
        Assert.Equal("bfguest", guest.provider);
        Assert.NotNull(guest.bfid);
        Assert.NotNull(session);
        Assert.Equal(session, server.Stats.First(s => (string)s["n"] == "main_menu")["server_sid"]);
      }
    }
  }
}
