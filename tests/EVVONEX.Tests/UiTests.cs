using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using UnityEngine;
using Xunit;
using static EVVONEX.Tests.TestGame;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class UiTests
  {
    // A pushed box shows on the screen; the back button closes the top dialog and runs its OK callback.
    [Fact]
    public void PushedDialogShowsAndBackPopsIt()
    {
      bool ok = false;
      UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, "Note", "Saved.", () => ok = true);
      Frames(1);
      Assert.Contains("\"Saved.\"", dfGUIManager.RenderText());
      Input.PressKey(KeyCode.Escape);
      Frames(2);
      Assert.DoesNotContain("Saved.", dfGUIManager.RenderText());
      Assert.True(ok);
    }

    // Text that fails validation keeps the input dialog open; valid text closes it and is handed on.
    [Fact]
    public void InputDialogClosesOnlyOnValidText()
    {
      string got = null;
      GenericInputDialog.Push("Name", "", "OK", s => got = s, s => s.Length >= 3);
      Frames(1);
      var box = (dfTextbox)dfGUIManager.Find("GenericInputDialog/TextBox");
      box.EnterText("ab");
      Assert.Null(got);
      Assert.NotNull(dfGUIManager.Find("GenericInputDialog/TextBox"));
      box.EnterText("abc");
      Assert.Equal("abc", got);
      Assert.Null(dfGUIManager.Find("GenericInputDialog"));
    }

    // A data-driven dialog: ScriptedDialog builds its proto's controls (a proto with no values); back closes it.
    [Fact]
    public void ProtoDialogBuildsItsControls()
    {
      var ctx = new Context(ScriptFunctions.Context);
      new UXManager(new EffectTests.Clock(), ctx);
      var proto = new ProtoDialog { Name = "greeting", Controls = new ProtoControl.ProtoControlList {
        Controls = new List<ProtoControl> { new ProtoLabel { Name = "Greeting", Text = new LiteralExpression("Hi there") } } } };
      UIManager.Instance.PushDialog<ScriptedDialog>(new ScriptSetupState { Proto = proto, Context = ctx, Params = new Dictionary<string, object>() });
      Frames(1);
      Assert.NotNull(dfGUIManager.Find("greeting/Greeting"));
      Input.PressKey(KeyCode.Escape);
      Frames(2);
      Assert.Null(dfGUIManager.Find("greeting"));
    }

    // Inspectors registered in ScriptInspectors: a colour's hue, a GameObject's children and position, a control's dialog.
    [Fact]
    public void InspectorsReadAndWriteThroughScriptInspectors()
    {
      Assert.Equal(2f / 3f, (float)ScriptInspectors.Get(new Color32(0, 0, 255, 255)).ScriptGet("h"), 3);
      var box = new GameObject("Box");
      new GameObject("Lid").transform.SetParent(box.transform, false);
      var inspector = ScriptInspectors.Get(box);
      Assert.Equal(1, inspector.ScriptGet("child_count"));
      ((IValue<Vector3>)inspector.ScriptGet("position")).Set(new Vector3(1f, 2f, 3f));
      Assert.Equal(new Vector3(1f, 2f, 3f), box.transform.position);
      UnityEngine.Object.DestroyImmediate(box);
      var title = UIManager.Instance.PushDialog<TitleDialog>(true);
      Assert.Same(title, ScriptInspectors.Get(title.TapToPlayLabel).ScriptGet("dialog"));
      UIManager.Instance.PopDialog(title);
      Frames(1);
    }
  }
}
