/*
 * Holds a long between optional bindable bounds and exposes it to scripts by key. Percent converts
 * between the long and a fixed-point fraction of the span between the bounds, computing in
 * doubles. When a bound is unbound, long.MinValue or long.MaxValue stands in for it. The three
 * script methods read the same six keys: "collection", "max", "min", "percent", "proto" and
 * "value". An unknown key throws in ScriptGet, but ScriptTryGet just reports false.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

namespace EVVONEX.PELMEVEL.RPG
{
    // ============================================
    // ClampedLong
    // ============================================

    public class ClampedLong : Clamped<long>, IScriptInspectable
    {
        /// <summary>
        /// These extremes stand in for a missing bound when Percent is read or set.
        /// </summary>
        protected override long MinValue { get { return long.MinValue; } }
        protected override long MaxValue { get { return long.MaxValue; } }

        public override FixedPointNumber Percent
        {
            get
            {
                var min = _min == null ? MinValue : _min.Get();
                var max = _max == null ? MaxValue : _max.Get();
                return min != max ? ((1.0 * Value - min) / (1.0 * max - min)).ToFixedPointNumber() : FixedPointNumber.NegativeOne;
            }
            set
            {
                // An unbound side falls back to the extremes, as in the getter, so the sum is
                // worked in doubles, then floored to a long. Example: min 0, max 200, fraction 0.25
                // gives 50.
                var min = _min == null ? MinValue : _min.Get();
                var max = _max == null ? MaxValue : _max.Get();
                // Floor rounds toward negative infinity, not toward zero. For example, min -10,
                // max 10 and a fraction of 0.33 give -10 + 6.6 = -3.4, which floors to -4.
                SetValue((long)System.Math.Floor(min + value.ToDouble() * (1.0 * max - min)), true);
            }
        }

        public ClampedLong(long value_, IBindable<long> min_ = null, IBindable<long> max_ = null) : base(value_, min_, max_)
        {
        }

        /// <summary>
        /// The cast on the first bound picks the IBindable overload for the chained call. Both
        /// plain bounds are wrapped with Value.Create.
        /// </summary>
        public ClampedLong(long value_, long min_, long max_) : this(value_, (IBindable<long>)Core.Values.Value.Create(min_), Core.Values.Value.Create(max_))
        {
        }

        /// <summary>
        /// The value starts at 0L.
        /// </summary>
        public ClampedLong(IBindable<long> min_ = null, IBindable<long> max_ = null) : this(0L, min_, max_)
        {
        }

        /// <summary>
        /// "min" and "max" yield the bindable objects, which may be null, and "percent" and "value"
        /// yield the backing fields. A null key is reported as "&lt;null&gt;" in the
        /// ArgumentException.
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
        /// Every known key reports true, whether or not a bound is attached.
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
        /// An unknown key sets the result to null and returns false rather than throwing.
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
