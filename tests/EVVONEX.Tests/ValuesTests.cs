using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.Core.Weak;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Xunit;

namespace EVVONEX.Tests
{
  public class ValuesTests
  {
    [Fact]
    public void ChangeReachesDependantAndDeferredBinding()
    {
      int stored = 1, applied = 0;
      var source = new GetterSetter<int>(() => stored, v => stored = v, null, false);
      var doubled = new BindableGetter<int>(() => stored * 2);
      doubled.AddDependency(source);
      var binding = new Binding(doubled, () => applied = doubled.Get(), false, true);

      source.Set(3);
      source.Set(4);
      Assert.Equal(0, applied);
      Binding.Apply();
      Assert.Equal(8, applied);

      doubled.RemoveDependency(source);
      source.Set(5);
      Binding.Apply();
      Assert.Equal(8, applied);
      GC.KeepAlive(binding);
    }

    [Fact]
    public void ThrowingCallbackUnbindsTheBinding()
    {
      var value = new GetterSetter<int>(() => 0, v => { }, null, false);
      var binding = new Binding(value, () => { throw new InvalidOperationException(); }, false);
      Assert.True(binding.IsBound);
      value.Set(1);
      Assert.False(binding.IsBound);
    }

    private class Counter { public int Count; public void Hit() { Count++; } }

    private class Recorder : Effect
    {
      public object[] Seen;
      public override void Execute(IScriptInspectable context_) { base.Execute(context_); Seen = new[] { context_.ScriptGet("a"), context_.ScriptGet("b") }; }
    }

    [Fact]
    public void ProtoEffectPassesArgumentsOverParamDefaults()
    {
      var recorder = new Recorder();
      var effect = new ProtoEffect { Effects = new List<Effect> { recorder },
        Params = new Dictionary<string, Expression> { { "a", new LiteralExpression(1) }, { "b", new LiteralExpression(2) } } };
      effect.Execute(new Context(), "b", 5);
      Assert.Equal(new object[] { 1, 5 }, recorder.Seen);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference Subscribe(WeakEvent event_)
    {
      var counter = new Counter();
      event_.Add(counter.Hit);
      return new WeakReference(counter);
    }

    [Fact]
    public void WeakEventLetsSubscribersGoAndBatchesWhileDisabled()
    {
      var ev = new WeakEvent();
      var dead = Subscribe(ev);
      GC.Collect();
      GC.WaitForPendingFinalizers();
      Assert.False(dead.IsAlive);
      ev.Invoke();

      var live = new Counter();
      ev += live.Hit;
      using (ev.Disable())
      {
        ev.Invoke();
        ev.Invoke();
        Assert.Equal(0, live.Count);
      }
      Assert.Equal(1, live.Count);
    }

    [Fact]
    public void PlayerPrefsStoreAndReadBackAComplexValue()
    {
      var scores = new Dictionary<string, FixedPointNumber> { { "gold", (FixedPointNumber)12L }, { "gems", (FixedPointNumber)3L } };
      EVVONEX.Core.BFPlayerPrefs.Set("test_scores", scores);
      var read = EVVONEX.Core.BFPlayerPrefs.Get<Dictionary<string, FixedPointNumber>>("test_scores");
      Assert.Equal(scores, read);
      Assert.Null(EVVONEX.Core.BFPlayerPrefs.Get<Dictionary<string, FixedPointNumber>>("test_missing"));
      EVVONEX.Core.BFPlayerPrefs.Set("test_tags", new EVVONEX.Core.TagCollection { "fire", "boss" });
      Assert.True(EVVONEX.Core.BFPlayerPrefs.Get<EVVONEX.Core.TagCollection>("test_tags").SetEquals(new[] { "boss", "fire" }));
    }
  }
}
