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
  }
}
