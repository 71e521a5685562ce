using System.Linq;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class StartTests
  {
    // The start, offline: Hammer loads the shipped proto data, starts a game on it and shows the title; a tap opens the town.
    [Fact]
    public void StartShowsTheTitleAndATapOpensTheTown()
    {
      EVVONEX.Hammer.Hammer.Session = null;
      var root = new GameObject("Hammer");
      root.AddComponent<EVVONEX.Hammer.Hammer>();
      PlayerLoop.RunFrame();
      PlayerLoop.RunFrame();
      var title = dfGUIManager.RenderText();
      Assert.True(dfGUIManager.Find("TitleDialog/TapToPlayLabel").DoClick());
      for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();
      var screen = dfGUIManager.RenderText();
      UIManager.Instance.PopDialog(UIManager.Instance.GetTopDialog<TownDialogAlt>());
      Object.Destroy(root);
      PlayerLoop.RunFrame();

      Assert.Contains("TapToPlayLabel (dfLabel) \"Tap to play\"", title);
      Assert.Contains("  ShopButton (dfButton)", screen);
      Assert.DoesNotContain("TitleDialog", screen);
    }

    // Online: the town's "main menu shown" stat goes out on the stats session, under the game session, to the server's stand-in.
    [Fact]
    public void TownShownStatReachesTheServer()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        EVVONEX.Hammer.Hammer.Session = null;
        var root = new GameObject("Hammer");
        root.AddComponent<EVVONEX.Hammer.Hammer>().ServerUrl = server.Url;
        SessionTests.RunFramesUntil(() => dfGUIManager.Find("TitleDialog/TapToPlayLabel") != null);
        Assert.True(dfGUIManager.Find("TitleDialog/TapToPlayLabel").DoClick());
        SessionTests.RunFramesUntil(() => server.Stats.Any(s => (string)s["n"] == "main_menu"));
        UIManager.Instance.PopDialog(UIManager.Instance.GetTopDialog<TownDialogAlt>());
        Object.Destroy(root);
        PlayerLoop.RunFrame();

        Assert.Equal(EVVONEX.Hammer.Hammer.Session.SessionID, server.Stats.First(s => (string)s["n"] == "main_menu")["server_sid"]);
        EVVONEX.Hammer.Hammer.Session = null;
      }
    }
  }
}
