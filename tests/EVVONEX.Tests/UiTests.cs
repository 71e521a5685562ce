using Xunit;
using UnityEngine;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class UiTests
  {
    // Town hub: back asks whether to quit; back on the prompt closes it (cancel) and the town asks again on the next back.
    [Fact]
    public void BackInTheTownAsksToQuitAndBackClosesThePrompt()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        Input.PressKey(KeyCode.Escape);
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is MessageBox && UIManager.Instance.TopDialog.IsShowing);
        var prompt = dfGUIManager.RenderText();
        Input.PressKey(KeyCode.Escape);
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is TownDialogAlt && UIManager.Instance.TopDialog.IsFocused);
        Input.PressKey(KeyCode.Escape);
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is MessageBox);
        TestGame.End(root);

        Assert.Contains("MessageBox (dfPanel)\n  TitleLabel (dfLabel) \"Quit\"\n  MessageLabel (dfLabel) \"Leave the game?\"", prompt);
      }
    }
  }
}
