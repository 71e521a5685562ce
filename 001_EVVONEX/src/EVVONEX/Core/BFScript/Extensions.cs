/*
 * Converts script values into the C# types that callers ask for. TryCastToType(object, Type) is
 * the core: it tries a fixed order of cases, and the other casts are thin wrappers that throw
 * BFCastException, fall back to a default or fix the type through a generic parameter. Arrays and
 * collections are built by casting each item in turn, so one bad item fails the whole cast.
 * Failures from parsing or conversion come back as false rather than exceptions. ToNamedValues and
 * Scriptify are small helpers for argument lists and script-style names.
 */
namespace EVVONEX.Core.BFScript
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Math;
    using Values;

    /// <summary>
    /// The cast layer scripts go through: values are unwrapped from IGettables, numbers converted
    /// between kinds, strings parsed into enums, and sequences copied into the asked container.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Follows IGettables until a plain value is reached; a gettable returning itself stops.
        /// </summary>
        public static object UnwrapGettable(this object object_)
        {
            // The loop ends at the first value that is not an IGettable, or at a gettable whose
            // Get returns the object itself.
            for (var gettable = object_ as IGettable; gettable != null; gettable = object_ as IGettable)
            {
                var value = gettable.Get();
                if (ReferenceEquals(value, object_)) break;
                object_ = value;
            }
            return object_;
        }

        public static bool IsNumericValue(this object object_)
        {
            // Convert.GetTypeCode gives TypeCode.Empty for null, so null is not numeric.
            switch (Convert.GetTypeCode(object_))
            {
                case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return true;
            }
            return object_ is FixedPointNumber || object_ is IScriptNumber;
        }

        /// <summary>
        /// Throws InvalidCastException for a value that is not numeric.
        /// </summary>
        public static FixedPointNumber ToFixedPointNumber(this object object_)
        {
            if (object_ is FixedPointNumber) return (FixedPointNumber)object_;
            if (object_ is IScriptNumber) return ((IScriptNumber)object_).AsFixedPointNumber();
            switch (Convert.GetTypeCode(object_))
            {
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    // Decimal goes through double as well, so it may lose precision beyond
                    // double's range of digits.
                    return (FixedPointNumber)Convert.ToDouble(object_, CultureInfo.InvariantCulture);
                case TypeCode.UInt64:
                    // ulong is handled apart from the other integers because Convert.ToInt64
                    // throws OverflowException above long.MaxValue.
                    return (FixedPointNumber)(ulong)object_;
            }
            if (!object_.IsNumericValue()) throw new BFCastException<FixedPointNumber>(object_);
            return (FixedPointNumber)Convert.ToInt64(object_, CultureInfo.InvariantCulture);
        }

        public static T CastToType<T>(this object object_)
        {
            T result;
            if (!object_.TryCastToType(out result)) throw new BFCastException<T>(object_);
            return result;
        }

        public static object CastToType(this object object_, Type type_)
        {
            object result;
            if (!object_.TryCastToType(type_, out result)) throw new BFCastException(object_, type_);
            return result;
        }

        public static T CastOrDefault<T>(this object object_, T default_ = default(T))
        {
            T result;
            return object_.TryCastToType(out result) ? result : default_;
        }

        public static bool TryCastToType<T>(this object object_, out T result_)
        {
            if (object_ is T)
            {
                result_ = (T)object_;
                return true;
            }
            object result;
            var ok = object_.TryCastToType(typeof(T), out result);
            // A null that was accepted, e.g. for a Nullable<int>, becomes default(T).
            result_ = ok && result != null ? (T)result : default(T);
            return ok;
        }

        /// <summary>
        /// Null casts to any reference or Nullable type. Enums also parse from their names, in any
        /// case and with or without underscores ("in_app" gives InApp). A value without keys of its
        /// own becomes IScriptInspectable through its inspector (a dictionary, a list...).
        /// </summary>
        public static bool TryCastToType(this object object_, Type type_, out object result_)
        {
            result_ = object_;
            // null casts to any reference type or Nullable; for other value types the cast fails.
            if (object_ == null) return !type_.IsValueType || Nullable.GetUnderlyingType(type_) != null;
            if (type_.IsInstanceOfType(object_)) return true;

            var gettable = object_ as IGettable;
            if (gettable != null)
            {
                var value = gettable.Get();
                // A gettable is read once, and the cast is tried again on its value, which may
                // itself unwrap further.
                if (!ReferenceEquals(value, object_)) return value.TryCastToType(type_, out result_);
            }

            result_ = null;
            // From here on the cases work with the type inside a Nullable, so int? is handled like
            // int.
            type_ = Nullable.GetUnderlyingType(type_) ?? type_;
            try
            {
                // The order of the checks matters: string and enum come first, so an IScriptNumber
                // wanted as an enum goes through Convert rather than through FixedPointNumber.
                if (type_ == typeof(string))
                    result_ = object_.ToString();
                else if (type_.IsEnum)
                    result_ = object_ is string
                        ? Enum.Parse(type_, ((string)object_).Replace("_", ""), true)
                        : Enum.ToObject(type_, Convert.ToInt64(object_, CultureInfo.InvariantCulture));
                else if (type_ == typeof(FixedPointNumber) && object_.IsNumericValue())
                    result_ = object_.ToFixedPointNumber();
                else if (object_ is IScriptNumber && Type.GetTypeCode(type_) != TypeCode.Object)
                    return ((IScriptNumber)object_).AsFixedPointNumber().TryCastToType(type_, out result_);
                else if (type_ == typeof(TimeSpan) && object_ is string)
                    result_ = TimeSpan.Parse((string)object_, CultureInfo.InvariantCulture);
                else if (type_ == typeof(DateTime) && object_ is string)
                    result_ = DateTime.Parse((string)object_, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                else if (type_.IsPrimitive || type_ == typeof(decimal))
                {
                    // Non-IConvertible values fail here instead of reaching ChangeType.
                    if (!(object_ is IConvertible)) return false;
                    result_ = Convert.ChangeType(object_, type_, CultureInfo.InvariantCulture);
                }
                else if (type_.IsArray)
                {
                    Array array;
                    if (!TryCastAsArray(object_, type_.GetElementType(), out array)) return false;
                    result_ = array;
                }
                else if (type_ == typeof(IScriptInspectable))
                    return (result_ = object_.AsScriptInspectable()) != null;
                else if (type_.IsGenericType && object_ is IEnumerable && !(object_ is string))
                    return TryCastToCollection(object_, type_, out result_);
                else
                    return false;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                result_ = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies into a List&lt;T&gt; or Dictionary&lt;K,V&gt;, casting every item; other generic
        /// types are not converted.
        /// </summary>
        static bool TryCastToCollection(object object_, Type type_, out object result_)
        {
            result_ = null;
            var definition = type_.GetGenericTypeDefinition();
            var args = type_.GetGenericArguments();
            if (definition == typeof(List<>))
            {
                Array array;
                if (!TryCastAsArray(object_, args[0], out array)) return false;
                // The capacity is set to the item count so the list does not grow while it is
                // filled.
                var list = (IList)Activator.CreateInstance(type_, array.Length);
                foreach (var item in array) list.Add(item);
                result_ = list;
                return true;
            }
            var source = object_ as IDictionary;
            if (definition != typeof(Dictionary<,>) || source == null) return false;
            var dictionary = (IDictionary)Activator.CreateInstance(type_);
            foreach (DictionaryEntry entry in source)
            {
                object key, value;
                // A key that casts to null is refused, because Dictionary does not take null keys.
                // Any failed key or value fails the whole copy.
                if (!entry.Key.TryCastToType(args[0], out key) || key == null || !entry.Value.TryCastToType(args[1], out value)) return false;
                // Keys that become equal after the cast overwrite one another. E.g. "1" and 1 cast
                // to int both give 1, and the later value wins.
                dictionary[key] = value;
            }
            result_ = dictionary;
            return true;
        }

        /// <summary>
        /// A sequence (other than a string) gives its items, anything else a one-item array; null
        /// gives null.
        /// </summary>
        public static T[] CastAsArray<T>(this object object_)
        {
            T[] result;
            if (!object_.TryCastAsArray(out result)) throw new BFCastException<T[]>(object_);
            return result;
        }

        public static bool TryCastAsArray<T>(this object object_, out T[] result_)
        {
            result_ = object_ as T[];
            // A T[] is returned as it is, with no copy made, and null is accepted with a null
            // result.
            if (result_ != null || object_ == null) return true;
            Array array;
            var ok = TryCastAsArray(object_, typeof(T), out array);
            result_ = ok ? (T[])array : null;
            return ok;
        }

        static bool TryCastAsArray(object object_, Type elementType_, out Array result_)
        {
            result_ = null;
            // null counts as success with a null array, not an empty one.
            if (object_ == null) return true;
            var sequence = object_ as IEnumerable;
            if (sequence == null || object_ is string)
            {
                // A holder that already is of the element type (e.g. a value wanted as IBindable) is kept, not read.
                var unwrapped = elementType_.IsInstanceOfType(object_) ? object_ : object_.UnwrapGettable();
                // If unwrapping produced a different value, that value is cast instead, and it may
                // be a sequence itself.
                if (!ReferenceEquals(unwrapped, object_)) return TryCastAsArray(unwrapped, elementType_, out result_);
                // A string is kept whole as one item rather than split into characters. E.g. 5
                // wanted as int[] gives [5].
                sequence = new[] { object_ };
            }
            var items = new List<object>();
            foreach (var item in sequence)
            {
                object cast;
                if (!item.TryCastToType(elementType_, out cast)) return false;
                items.Add(cast);
            }
            // The array is typed by the element type, so it can be cast to T[] or stored in a
            // List<T>.
            result_ = Array.CreateInstance(elementType_, items.Count);
            for (int i = 0; i < items.Count; ++i) result_.SetValue(items[i], i);
            return true;
        }

        /// <summary>
        /// Pairs of name and value, e.g. ("a", 1, "b", 2), as a dictionary.
        /// </summary>
        public static Dictionary<string, object> ToNamedValues(this object[] pairs_)
        {
            // An odd count is rejected, since the last name would have no value.
            if (pairs_.Length % 2 != 0) throw new ArgumentException("Named values must come in name, value pairs.");
            var result = new Dictionary<string, object>(pairs_.Length / 2);
            // Names are the ToString of each even item, and a repeated name keeps the later value.
            for (int i = 0; i < pairs_.Length; i += 2) result[pairs_[i].ToString()] = pairs_[i + 1];
            return result;
        }

        /// <summary>
        /// A C# member name in script form: "GreaterThanOrEqualTo" gives "greater_than_or_equal_to",
        /// "HTTPServer" gives "http_server".
        /// </summary>
        public static string Scriptify(this string name_)
        {
            var result = new StringBuilder(name_.Length + 4);
            for (int i = 0; i < name_.Length; ++i)
            {
                char c = name_[i];
                // An underscore goes before an uppercase letter that follows a lowercase one, or
                // before one that begins a word after an acronym (the next letter is lowercase).
                // It is never added at the start or after an existing underscore. E.g. in
                // "HTTPServer" only the S qualifies, because it is followed by "e".
                if (char.IsUpper(c) && i > 0 && name_[i - 1] != '_'
                    && (!char.IsUpper(name_[i - 1]) || (i + 1 < name_.Length && char.IsLower(name_[i + 1]))))
                    result.Append('_');
                result.Append(char.ToLowerInvariant(c));
            }
            return result.ToString();
        }
    }
}
