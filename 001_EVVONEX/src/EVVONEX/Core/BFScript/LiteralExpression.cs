/*
 * Holds a constant that evaluates to itself without touching the context. Print is the shared
 * formatter the other expressions and functions use to show values in script syntax, both in
 * ToString and in error messages.
 */
namespace EVVONEX.Core.BFScript
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Serialization;

    /// <summary>
    /// A constant; it needs no context.
    /// </summary>
    public class LiteralExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Can be any object, including null; only a non-null value is serialized.
        /// </summary>
        object _value;

        public LiteralExpression() { }

        public LiteralExpression(object value_)
        {
            _value = value_;
        }

        public object Value
        {
            get { return _value; }
        }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            result_ = _value;
            return true;
        }

        /// <summary>
        /// A value in script syntax: strings quoted, lists as [a, b], dictionaries as {k: v}. A
        /// gettable prints its value.
        /// </summary>
        public static string Print(object value_)
        {
            // Unwrapping first makes a gettable wrapper print like the value it holds.
            value_ = value_.UnwrapGettable();
            if (value_ == null) return "null";
            // Backslashes are escaped before quotes and newlines, so the escape backslashes added
            // afterwards are not doubled. The text a"b prints as "a\"b".
            if (value_ is string) return "\"" + ((string)value_).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
            if (value_ is bool) return (bool)value_ ? "true" : "false";
            // Keys and values print recursively, so a map holding a list nests as {"x": [1, 2]}.
            // Dictionaries are tested before lists, so a type implementing both prints as a map.
            if (value_ is IDictionary) return "{" + ((IDictionary)value_).Keys.Cast<object>().Select(k => Print(k) + ": " + Print(((IDictionary)value_)[k])).Join(", ") + "}";
            if (value_ is IList) return "[" + ((IList)value_).Cast<object>().Select(Print).Join(", ") + "]";
            // The invariant culture keeps a number like 2.5 written with a dot whatever the
            // machine locale.
            if (value_ is IFormattable) return ((IFormattable)value_).ToString(null, CultureInfo.InvariantCulture);
            return value_.ToString();
        }

        public override string ToString()
        {
            return Print(_value);
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (_value != null) serializer_.SerializeMember("_value", _value);
        }

        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_value":
                    _value = value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
    }
}
