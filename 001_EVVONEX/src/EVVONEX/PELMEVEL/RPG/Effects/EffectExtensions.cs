using System;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Small helpers the effects use on their parameters and callbacks.
    /// </summary>
    public static class EffectExtensions
    {
        /// <summary>
        /// A callback that runs first_ and then action_; a null action_ gives first_ alone.
        /// </summary>
        public static Action<T> Prepend<T>(this Action<T> action_, Action<T> first_)
        {
            return action_ == null ? first_ : first_ + action_;
        }
    }
}
