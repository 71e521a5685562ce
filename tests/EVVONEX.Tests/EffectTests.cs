using System;
using EVVONEX.Core;

namespace EVVONEX.Tests
{
  public class EffectTests
  {
    // A clock that a test moves by hand.
    internal class Clock : ITimeProvider
    {
      public DateTime Now { get; set; }
      public DateTime RealTime => Now;
    }
  }
}
