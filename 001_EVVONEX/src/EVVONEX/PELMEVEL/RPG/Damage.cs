/*
 * A value type that pairs a base damage amount with a critical multiplier. Total is their product,
 * and that product is what the implicit conversion and AsFixedPointNumber hand out. Scripts can
 * read the two raw fields by the keys "amount" and "multiplier". A nested flags enum names three
 * modifier sources that can be combined.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RPG
{
    public struct Damage : IScriptInspectable, IScriptNumber
    {
        /// <summary>
        /// Each source has its own bit, so they combine with |. All is 7, Default is the same value
        /// as All, and None is 0.
        /// </summary>
        [Flags]
        public enum Modifiers
        {
            None = 0,
            Global = 1 << 0,
            Attacker = 1 << 1,
            Defender = 1 << 2,

            All = Global | Attacker | Defender,
            Default = All
        }

        /// <summary>
        /// A default Damage leaves both fields at zero, so its Total is zero.
        /// </summary>
        public FixedPointNumber Amount;
        public FixedPointNumber CritMultiplier;

        public Damage(FixedPointNumber amount_, FixedPointNumber critMultiplier_)
        {
            Amount = amount_;
            CritMultiplier = critMultiplier_;
        }

        /// <summary>
        /// The multiplier is set to one, so Total equals the amount. For example, an amount of 12
        /// gives a Total of 12.
        /// </summary>
        public Damage(FixedPointNumber amount_) : this(amount_, FixedPointNumber.One)
        {
        }

        /// <summary>
        /// "multiplier" maps to CritMultiplier. No key returns Total. An unknown or null key throws
        /// ArgumentException.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_?.ToString())
            {
                case "amount":
                    return Amount;
                case "multiplier":
                    return CritMultiplier;
                default:
                    throw new ArgumentException(key_?.ToString() ?? "<null>");
            }
        }

        public bool ScriptIsSet(object key_)
        {
            switch (key_?.ToString())
            {
                case "amount":
                    return true;
                case "multiplier":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the same two keys as ScriptGet, and an unknown key yields false with a null result.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case "amount":
                    result_ = Amount;
                    return true;
                case "multiplier":
                    result_ = CritMultiplier;
                    return true;
                default:
                    result_ = null;
                    return false;
            }
        }

        public FixedPointNumber Total
        {
            get
            {
                // For example, an amount of 10 with a multiplier of 1.5 gives 15.
                return Amount * CritMultiplier;
            }
        }

        public static implicit operator FixedPointNumber(Damage damage_)
        {
            return damage_.Total;
        }

        public FixedPointNumber AsFixedPointNumber()
        {
            return Total;
        }
    }
}
