/*
 * Wraps a fixed-point value held between optional bindable bounds and exposes it to scripts by
 * key. Percent reads the value as a fraction of the span between the bounds and writes it back
 * through SetValue with true. When a bound is unbound, the type's MinValue or MaxValue stands in
 * for it. The three script methods share one set of six keys: "collection", "max", "min",
 * "percent", "proto" and "value". They differ only in how an unknown key is handled.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

namespace EVVONEX.PELMEVEL.RPG
{
    // ============================================
    // Clamped
    // ============================================

    public class Clamped : Clamped<FixedPointNumber>, IScriptInspectable
    {
        /// <summary>
        /// These extremes stand in for a missing bound when Percent is read or set.
        /// </summary>
        protected override FixedPointNumber MinValue { get { return FixedPointNumber.MinValue; } }
        protected override FixedPointNumber MaxValue { get { return FixedPointNumber.MaxValue; } }

        public override FixedPointNumber Percent
        {
            get
            {
                var min = _min == null ? MinValue : _min.Get();
                var max = _max == null ? MaxValue : _max.Get();
                // The fraction is worked directly in fixed point. For example, min 10, max 30 and
                // Value 15 give (15 - 10) / 20 = 0.25. Equal bounds would divide by zero, so that
                // case returns -1 instead.
                return min != max ? (Value - min) / (max - min) : FixedPointNumber.NegativeOne;
            }
            set
            {
                var min = _min == null ? MinValue : _min.Get();
                var max = _max == null ? MaxValue : _max.Get();
                // This inverts the getter. For example, min 10, max 30 and a fraction of 0.25 give
                // a delta of 5, so 15 is handed to SetValue.
                var delta = value * (max - min);
                SetValue(min + delta, true);
            }
        }

        public Clamped(FixedPointNumber value_, IBindable<FixedPointNumber> min_ = null, IBindable<FixedPointNumber> max_ = null) : base(value_, min_, max_)
        {
        }

        /// <summary>
        /// The explicit cast on the first bound makes the chained call bind to the IBindable
        /// overload. Each plain bound is first wrapped with Value.Create.
        /// </summary>
        public Clamped(FixedPointNumber value_, FixedPointNumber min_, FixedPointNumber max_) : this(value_, (IBindable<FixedPointNumber>)Core.Values.Value.Create(min_), Core.Values.Value.Create(max_))
        {
        }

        /// <summary>
        /// The value starts at zero, whatever the bounds are.
        /// </summary>
        public Clamped(IBindable<FixedPointNumber> min_ = null, IBindable<FixedPointNumber> max_ = null) : this(FixedPointNumber.Zero, min_, max_)
        {
        }

        /// <summary>
        /// "min" and "max" return the bindable bound objects, not their numbers, and either can be
        /// null when unbound. "percent" and "value" return the backing fields rather than the
        /// computed property. An unknown or null key throws ArgumentException, carrying the key
        /// text or "&lt;null&gt;".
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_?.ToString())
            {
                case "collection":
                    return Collection;
                case "max":
                    return _max;
                case "min":
                    return _min;
                case "percent":
                    return _percent;
                case "proto":
                    return Proto;
                case "value":
                    return _value;
                default:
                    throw new ArgumentException(key_?.ToString() ?? "<null>");
            }
        }

        /// <summary>
        /// This reports true for every known key, even when the bound behind "min" or "max" is
        /// null.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch (key_?.ToString())
            {
                case "collection":
                    return true;
                case "max":
                    return true;
                case "min":
                    return true;
                case "percent":
                    return true;
                case "proto":
                    return true;
                case "value":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The keys are the same as ScriptGet, but an unknown key returns false with a null result
        /// instead of throwing.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case "collection":
                    result_ = Collection;
                    return true;
                case "max":
                    result_ = _max;
                    return true;
                case "min":
                    result_ = _min;
                    return true;
                case "percent":
                    result_ = _percent;
                    return true;
                case "proto":
                    result_ = Proto;
                    return true;
                case "value":
                    result_ = _value;
                    return true;
                default:
                    result_ = null;
                    return false;
            }
        }
    }
}
