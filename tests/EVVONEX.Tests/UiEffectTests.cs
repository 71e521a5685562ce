using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Effects;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class UiEffectTests
  {
    static Expression L(object v) => new LiteralExpression(v);

    class Mark : Effect
    {
      public List<string> Seen;
      public string Name;
      public override void Execute(IScriptInspectable context_) => Seen.Add(Name);
    }

    // "dialog" opens a data dialog, shown under its proto's name; "pop_dialog" closes it.
    [Fact]
    public void DialogEffectShowsAndPopsAProtoDialog()
    {
      new DialogEffect { Dialog = L(new ProtoDialog { Name = "intro_dialog" }) }.Execute(new Context());
      PlayerLoop.RunFrame();
      Assert.Contains("intro_dialog (", dfGUIManager.RenderText());

      new PopDialogEffect { Dialog = L(UIManager.Instance.TopDialog) }.Execute(new Context());
      PlayerLoop.RunFrame();
      Assert.DoesNotContain("intro_dialog", dfGUIManager.RenderText());
    }

    // "message_box" holds the script until the player answers; OK queues only the ok effects.
    [Fact]
    public void MessageBoxHoldsTheScriptUntilOk()
    {
      var seen = new List<string>();
      var tasks = new SerialTaskScheduler(new EffectTests.Clock());
      var context = new Context(new Dictionary<string, object> { { "task_manager", tasks } });
      new MessageBoxEffect
      {
        Message = L("Leave the dungeon?"),
        OkEffects = new List<Effect> { new Mark { Seen = seen, Name = "ok" } },
        CancelEffects = new List<Effect> { new Mark { Seen = seen, Name = "cancel" } },
      }.Execute(context);
      tasks.Update();
      PlayerLoop.RunFrame();
      Assert.Contains("Leave the dungeon?", dfGUIManager.RenderText());
      Assert.Equal(1, tasks.Count);

      UIManager.Instance.GetTopDialog<MessageBox>().OkButton.DoClick();
      tasks.Update();
      Assert.Equal(new[] { "ok" }, seen);
      Assert.Equal(0, tasks.Count);
    }

    // "clamp_position" moves a control hanging over its parent's far edges back inside, padding in.
    [Fact]
    public void ClampPositionKeepsTheControlInsideItsParent()
    {
      var parent = new GameObject("parent").AddComponent<dfPanel>();
      parent.Size = new Vector2(100, 50);
      var child = parent.AddControl<dfPanel>();
      child.Size = new Vector2(30, 20);
      child.RelativePosition = new Vector3(90, -10, 0);
      new ClampPositionEffect { Control = L(child), Padding = L(5) }.Execute(new Context());
      Assert.Equal(new Vector3(65, 5, 0), child.RelativePosition);
      UnityEngine.Object.Destroy(parent.gameObject);
    }
  }
}
