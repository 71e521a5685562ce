/*
 * Gives two current-time values, Now and RealTime, behind one interface.
 */
using System;

namespace EVVONEX.Core{

  public interface ITimeProvider{
    DateTime Now { get; }
    DateTime RealTime { get; }
  }
}
