/*
 * Exercises the value layer: a setter's change reaching a dependent getter and then a deferred
 * binding, a binding that throws in its callback, a dictionary value's Set, Remove and Merge with
 * their change counts, a colour's HSV channels, and player prefs storing complex values. The
 * "frame loop" collection makes xUnit run these tests one at a time with the others in it.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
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

      // Two sets leave applied at 0: the binding waits for Binding.Apply, which then reads the
      // last value, 4 * 2 = 8.
      source.Set(3);
      source.Set(4);
      Assert.Equal(0, applied);
      Binding.Apply();
      Assert.Equal(8, applied);

      // Once the dependency is gone, setting 5 no longer reaches the binding, so applied stays 8.
      doubled.RemoveDependency(source);
      source.Set(5);
      Binding.Apply();
      Assert.Equal(8, applied);
      // Keeps the binding reachable until every Apply above has run.
      GC.KeepAlive(binding);
    }

    [Fact]
    public void ThrowingCallbackUnbindsTheBinding()
    {
      var value = new GetterSetter<int>(() => 0, v => { }, null, false);
      var binding = new Binding(value, () => { throw new InvalidOperationException(); }, false);
      Assert.True(binding.IsBound);
      // The callback's exception does not escape Set, since the assertion below still runs; the
      // binding ends up unbound.
      value.Set(1);
      Assert.False(binding.IsBound);
    }

    // Setting a dictionary takes its values for the keys both share, a removed key is told of, and a key added only by Merge can be removed.
    [Fact]
    public void ADictionaryValueTakesTheValuesItIsSetTo()
    {
      var value = new DictionaryValue(new Dictionary<object, object> { { "gold", 1 }, { "gems", 2 } });
      int changes = 0;
      value.OnChange += () => changes++;
      // The Set raises OnChange once and drops "gems", which the new dictionary lacks.
      value.Set(new Dictionary<object, object> { { "gold", 5 } });
      Assert.Equal(new Dictionary<object, object> { { "gold", 5 } }, value.Get());
      Assert.Equal(1, changes);
      value.Remove("gold");
      Assert.Equal(2, changes);

      // Starts from null, so "wood" exists only through Merge.
      var merged = new DictionaryValue(null);
      merged.Merge(new Dictionary<object, object> { { "wood", 3 } });
      merged.Remove("wood");
      Assert.Equal(0, merged.Get().Count);
    }

    // A colour's hue, saturation and value channels read 0..1, as they are set.
    [Fact]
    public void AColoursHsvChannelsReadAsTheyAreSet()
    {
      UnityEngine.Color32 colour = new UnityEngine.Color32(0, 255, 0, 255);
      var channels = new Color32GetterSetter(() => colour, c => colour = c, null, false);
      // Pure green's largest channel is 255, so V reads 255 / 255 = 1.
      Assert.Equal(1f, channels.V.Get());
      // Writing S back unchanged must round-trip to the same bytes.
      channels.S.Set(channels.S.Get());
      Assert.Equal(new UnityEngine.Color32(0, 255, 0, 255), colour);
    }

    [Fact]
    public void PlayerPrefsStoreAndReadBackAComplexValue()
    {
      var scores = new Dictionary<string, FixedPointNumber> { { "gold", (FixedPointNumber)12L }, { "gems", (FixedPointNumber)3L } };
      EVVONEX.Core.BFPlayerPrefs.Set("test_scores", scores);
      var read = EVVONEX.Core.BFPlayerPrefs.Get<Dictionary<string, FixedPointNumber>>("test_scores");
      Assert.Equal(scores, read);
      // A key never stored reads back as null.
      Assert.Null(EVVONEX.Core.BFPlayerPrefs.Get<Dictionary<string, FixedPointNumber>>("test_missing"));
      EVVONEX.Core.BFPlayerPrefs.Set("test_tags", new EVVONEX.Core.TagCollection { "fire", "boss" });
      // The tags are compared as a set, so their order does not matter.
      Assert.True(EVVONEX.Core.BFPlayerPrefs.Get<EVVONEX.Core.TagCollection>("test_tags").SetEquals(new[] { "boss", "fire" }));
    }
  }
}
