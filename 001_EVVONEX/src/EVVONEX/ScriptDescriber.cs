/*
 * Types for script code: alias flags, a three-way null-handling choice, and fixed-point conversion
 * for numbers.
 */
using System;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;

namespace EVVONEX{
namespace Core{
namespace BFScript{
  [Flags]
  public enum Alias{
    Normal = 0,
    Lower = 1<<0,
    BFML = 1<<1,
    /// <summary>
    /// All sets both flag bits, so its value is 3.
    /// </summary>
    All = Lower | BFML,
  }

  public enum Null{
    IsSet,
    IsNotSet,
    Default
  }

  public interface IScriptNumber{
    FixedPointNumber AsFixedPointNumber();
  }
}}}
