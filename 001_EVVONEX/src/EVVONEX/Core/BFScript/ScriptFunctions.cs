/*
 * Defines the script language's built-in operators and functions as public static methods. On
 * first use, Context is built from them by reflection, registering each under its scriptified name
 * as a ScriptFunction. Most methods take already evaluated operands; And, Or and If take the
 * context and raw Expressions, so they evaluate only the operands they need. Each operator picks a
 * branch by operand type (strings, times, collections) before falling back to numeric math, where
 * two integral operands stay integral and anything else becomes FixedPointNumber. Unsupported
 * operands throw, and ScriptFunction turns that into a script error.
 */
namespace EVVONEX.Core.BFScript
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using Math;

    /// <summary>
    /// The global functions and operators. Every public static method is in Context under its
    /// script name ("GreaterThanOrEqualTo" as "greater_than_or_equal_to"); a method taking the
    /// context and Expressions gets its arguments unevaluated. Operands are unwrapped from
    /// IGettables first; numbers mix freely (int with int stays int, otherwise FixedPointNumber).
    /// </summary>
    public static class ScriptFunctions
    {
        /// <summary>
        /// Filled lazily by the Context getter and reused afterwards.
        /// </summary>
        static Context _context;

        public static Context Context
        {
            get
            {
                // Built in a local and assigned only when complete, so the field never holds a
                // half-filled context.
                if (_context == null)
                {
                    var context = new Context();
                    foreach (var method in typeof(ScriptFunctions).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        // Property accessors and other special-name methods are skipped, which
                        // keeps the Context property itself out of the registry.
                        if (method.IsSpecialName) continue;
                        var parameters = method.GetParameters();
                        // A method is lazy exactly when its parameters are (IScriptInspectable,
                        // Expression[]), the shape of And, Or and If. Its ScriptFunction then gets
                        // EvaluateArgs false and packs the expressions after the context into the
                        // array parameter.
                        bool lazy = parameters.Length == 2 && parameters[0].ParameterType == typeof(IScriptInspectable) && parameters[1].ParameterType == typeof(Expression[]);
                        // Only public methods are scanned, so Arithmetic, IsIntegral and Compare
                        // stay out of Context.
                        context.Set(method.Name.Scriptify(), ScriptFunction.Create(null, method, !lazy));
                    }
                    _context = context;
                }
                return _context;
            }
        }

        public static object Add(object a_, object b_)
        {
            a_ = a_.UnwrapGettable();
            b_ = b_.UnwrapGettable();
            // Null acts as the identity for Add: null + 5 gives 5 and "a" + null gives "a".
            if (a_ == null) return b_;
            if (b_ == null) return a_;
            // Any string operand turns this into concatenation: 1 + "2" gives "12" and "2" + 1
            // gives "21".
            if (a_ is string || b_ is string) return a_.ToString() + b_;
            if (a_ is TimeSpan && b_ is TimeSpan) return (TimeSpan)a_ + (TimeSpan)b_;
            if (a_ is DateTime && b_ is TimeSpan) return (DateTime)a_ + (TimeSpan)b_;
            // Keys from b_ overwrite those of a_, so {x: 1} + {x: 2, y: 3} gives {x: 2, y: 3}.
            if (a_ is IDictionary && b_ is IDictionary)
            {
                var merged = new Dictionary<object, object>();
                foreach (DictionaryEntry entry in (IDictionary)a_) merged[entry.Key] = entry.Value;
                foreach (DictionaryEntry entry in (IDictionary)b_) merged[entry.Key] = entry.Value;
                return merged;
            }
            // A list plus a list concatenates, and a list plus anything else appends it as one
            // item, so [1] + 2 gives [1, 2]. The result is always a new array.
            if (a_ is IList)
            {
                var joined = new List<object>();
                foreach (var item in (IList)a_) joined.Add(item);
                if (b_ is IList) foreach (var item in (IList)b_) joined.Add(item);
                else joined.Add(b_);
                return joined.ToArray();
            }
            // Anything else must be numeric, or Arithmetic throws.
            return Arithmetic(a_, b_, (a, b) => a + b, (a, b) => a + b);
        }

        public static object Sub(object a_, object b_)
        {
            a_ = a_.UnwrapGettable();
            b_ = b_.UnwrapGettable();
            if (a_ is TimeSpan && b_ is TimeSpan) return (TimeSpan)a_ - (TimeSpan)b_;
            if (a_ is DateTime && b_ is TimeSpan) return (DateTime)a_ - (TimeSpan)b_;
            // Two DateTimes give the TimeSpan between them.
            if (a_ is DateTime && b_ is DateTime) return (DateTime)a_ - (DateTime)b_;
            // Removes from a list every item equal to b_, or, when b_ is a list, every item it
            // contains. [1, 2, 1] - 1 gives [2], and [1, 2, 3] - [2] gives [1, 3]. A single value
            // is matched with EqualTo, list membership with IList.Contains.
            if (a_ is IList)
            {
                var rest = new List<object>();
                foreach (var item in (IList)a_)
                {
                    if (!(b_ is IList ? ((IList)b_).Contains(item) : EqualTo(item, b_))) rest.Add(item);
                }
                return rest.ToArray();
            }
            return Arithmetic(a_, b_, (a, b) => a - b, (a, b) => a - b);
        }

        public static object Mul(object a_, object b_)
        {
            a_ = a_.UnwrapGettable();
            b_ = b_.UnwrapGettable();
            // The number is converted to double and the scaled ticks are truncated to long, so 10
            // seconds * 1.5 gives 15 seconds.
            if (a_ is TimeSpan && b_.IsNumericValue()) return TimeSpan.FromTicks((long)(((TimeSpan)a_).Ticks * b_.ToFixedPointNumber().ToDouble()));
            return Arithmetic(a_, b_, (a, b) => a * b, (a, b) => a * b);
        }

        /// <summary>
        /// Always divides as FixedPointNumber, so 5 / 2 gives 2.5; a TimeSpan divides by a number
        /// or by another TimeSpan (giving their ratio).
        /// </summary>
        public static object Div(object a_, object b_)
        {
            a_ = a_.UnwrapGettable();
            b_ = b_.UnwrapGettable();
            // Two TimeSpans give their ratio as a number: 30 seconds / 10 seconds gives 3.
            if (a_ is TimeSpan && b_ is TimeSpan) return (FixedPointNumber)(((TimeSpan)a_).Ticks / (double)((TimeSpan)b_).Ticks);
            if (a_ is TimeSpan && b_.IsNumericValue()) return TimeSpan.FromTicks((long)(((TimeSpan)a_).Ticks / b_.ToFixedPointNumber().ToDouble()));
            // Both sides are converted to FixedPointNumber, so integer operands never use integral
            // division.
            return a_.ToFixedPointNumber() / b_.ToFixedPointNumber();
        }

        public static object Mod(object a_, object b_)
        {
            // Integral operands follow the sign rule of C# %, so -7 % 3 gives -1.
            return Arithmetic(a_.UnwrapGettable(), b_.UnwrapGettable(), (a, b) => a % b, (a, b) => a % b);
        }

        public static object Neg(object a_)
        {
            // Negation is 0 - a_, so an int stays an int, a long stays a long, and other numbers
            // come back as FixedPointNumber.
            return Sub(0, a_);
        }

        static object Arithmetic(object a_, object b_, Func<long, long, long> integral_, Func<FixedPointNumber, FixedPointNumber, FixedPointNumber> fixed_)
        {
            if (!a_.IsNumericValue() || !b_.IsNumericValue())
                throw new ArgumentException("Unsupported operands {0} and {1}".Fmt(LiteralExpression.Print(a_), LiteralExpression.Print(b_)));
            if (IsIntegral(a_) && IsIntegral(b_))
            {
                long result = integral_(Convert.ToInt64(a_), Convert.ToInt64(b_));
                // Only int with int narrows back, so 2 + 3 is the int 5 while 2 + 3L is the long
                // 5.
                return a_ is int && b_ is int ? (object)(int)result : result;
            }
            return fixed_(a_.ToFixedPointNumber(), b_.ToFixedPointNumber());
        }

        static bool IsIntegral(object value_)
        {
            var code = Convert.GetTypeCode(value_);
            // TypeCode values from SByte to Int64 cover sbyte, byte, short, ushort, int, uint and
            // long. ulong, decimal and the floating types fall outside this range and take the
            // FixedPointNumber path.
            return code >= TypeCode.SByte && code <= TypeCode.Int64;
        }

        /// <summary>
        /// Numbers compare by value, lists item by item, dictionaries key by key; otherwise the
        /// second operand is cast to the first one's type and compared with Equals.
        /// </summary>
        public static bool EqualTo(object a_, object b_)
        {
            a_ = a_.UnwrapGettable();
            b_ = b_.UnwrapGettable();
            if (a_ == null || b_ == null) return a_ == b_;
            // Mixed numeric types compare by value, so 2 equals 2L and equals a FixedPointNumber
            // of value 2.
            if (a_.IsNumericValue() && b_.IsNumericValue()) return a_.ToFixedPointNumber() == b_.ToFixedPointNumber();
            if (a_ is IDictionary && b_ is IDictionary)
            {
                IDictionary a = (IDictionary)a_, b = (IDictionary)b_;
                if (a.Count != b.Count) return false;
                foreach (DictionaryEntry entry in a)
                {
                    // Values compare recursively with EqualTo, while keys are found with the
                    // dictionary's own Contains rather than with EqualTo.
                    if (!b.Contains(entry.Key) || !EqualTo(entry.Value, b[entry.Key])) return false;
                }
                return true;
            }
            if (a_ is IList && b_ is IList)
            {
                IList a = (IList)a_, b = (IList)b_;
                if (a.Count != b.Count) return false;
                for (int i = 0; i < a.Count; ++i)
                {
                    if (!EqualTo(a[i], b[i])) return false;
                }
                return true;
            }
            object b2;
            // As a last resort b_ is cast to a_'s type, so the first operand decides the target
            // type and operand order can change the outcome.
            return a_.Equals(b_) || (b_.TryCastToType(a_.GetType(), out b2) && a_.Equals(b2));
        }

        public static bool NotEqualTo(object a_, object b_)
        {
            return !EqualTo(a_, b_);
        }

        public static bool LessThan(object a_, object b_)
        {
            return Compare(a_, b_) < 0;
        }

        public static bool LessThanOrEqualTo(object a_, object b_)
        {
            return Compare(a_, b_) <= 0;
        }

        public static bool GreaterThan(object a_, object b_)
        {
            return Compare(a_, b_) > 0;
        }

        public static bool GreaterThanOrEqualTo(object a_, object b_)
        {
            return Compare(a_, b_) >= 0;
        }

        static int Compare(object a_, object b_)
        {
            a_ = a_.UnwrapGettable();
            b_ = b_.UnwrapGettable();
            // Numbers order by value across types. Anything else needs a_ to be IComparable, and
            // b_ is first cast to a_'s type, as when comparing strings or DateTimes.
            if (a_.IsNumericValue() && b_.IsNumericValue()) return a_.ToFixedPointNumber().CompareTo(b_.ToFixedPointNumber());
            var comparable = a_ as IComparable;
            if (comparable == null) throw new ArgumentException("{0} cannot be ordered".Fmt(LiteralExpression.Print(a_)));
            return comparable.CompareTo(b_ == null ? null : b_.CastToType(a_.GetType()));
        }

        public static bool Not(bool a_)
        {
            return !a_;
        }

        /// <summary>
        /// Stops at the first false operand.
        /// </summary>
        public static bool And(IScriptInspectable context_, params Expression[] operands_)
        {
            // TrueForAll stops at the first false, so later operands are never evaluated; with no
            // operands And gives true.
            return Array.TrueForAll(operands_, operand => operand.EvaluateAs<bool>(context_));
        }

        /// <summary>
        /// Stops at the first true operand.
        /// </summary>
        public static bool Or(IScriptInspectable context_, params Expression[] operands_)
        {
            // Exists stops at the first true operand; with no operands Or gives false.
            return Array.Exists(operands_, operand => operand.EvaluateAs<bool>(context_));
        }

        /// <summary>
        /// if(condition, then[, else]): only the chosen branch is evaluated; no else gives null.
        /// </summary>
        public static object If(IScriptInspectable context_, params Expression[] operands_)
        {
            // The condition is read as a bool, and GetOrDefault supplies the missing else in the
            // two-operand form.
            return operands_[0].EvaluateAs<bool>(context_) ? operands_[1].Evaluate(context_) : operands_.GetOrDefault(2).Evaluate(context_);
        }
    }
}
