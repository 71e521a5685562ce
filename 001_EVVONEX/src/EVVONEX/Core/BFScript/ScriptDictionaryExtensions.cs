using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EVVONEX.Core.Localization;

namespace EVVONEX.Core.BFScript
{
    /// <summary>
    /// Parameter dictionaries: declared expressions evaluated into values, and merged into a
    /// caller's values where the caller gave none. A null receiver counts as empty.
    /// </summary>
    public static class ScriptDictionaryExtensions
    {
        /// <summary>
        /// A copy of the dictionary, or a new empty one when it is null.
        /// </summary>
        public static Dictionary<K, V> CopyOrNew<K, V>(this Dictionary<K, V> dictionary_)
        {
            return dictionary_ != null ? new Dictionary<K, V>(dictionary_) : new Dictionary<K, V>();
        }

        /// <summary>
        /// The dictionary in script syntax (LiteralExpression.Print).
        /// </summary>
        public static string Print(this System.Collections.IDictionary dictionary_)
        {
            return LiteralExpression.Print(dictionary_);
        }

        public static Dictionary<string, object> Evaluate(this Dictionary<string, Expression> expressions_, IScriptInspectable context_)
        {
            return new Dictionary<string, object>().Merge(expressions_, context_);
        }

        /// <summary>
        /// Adds into values_ (made when null) each expression whose key values_ lacks, evaluated in
        /// context_.
        /// </summary>
        public static Dictionary<string, object> Merge(this Dictionary<string, object> values_, Dictionary<string, Expression> expressions_, IScriptInspectable context_)
        {
            values_ = values_ ?? new Dictionary<string, object>();
            if (expressions_ != null)
            {
                foreach (var pair in expressions_)
                {
                    if (!values_.ContainsKey(pair.Key)) values_[pair.Key] = pair.Value.Evaluate(context_);
                }
            }
            return values_;
        }

        /// <summary>
        /// Like Merge, with the dictionary expression_ evaluates to.
        /// </summary>
        public static Dictionary<string, object> Merge(this Dictionary<string, object> values_, Expression expression_, IScriptInspectable context_)
        {
            return values_.Merge(expression_.EvaluateAs<Dictionary<string, object>>(context_));
        }

        public static Dictionary<string, object> Merge(this Dictionary<string, object> values_, Dictionary<string, object> defaults_)
        {
            values_ = values_ ?? new Dictionary<string, object>();
            if (defaults_ != null)
            {
                foreach (var pair in defaults_)
                {
                    if (!values_.ContainsKey(pair.Key)) values_[pair.Key] = pair.Value;
                }
            }
            return values_;
        }

        /// <summary>
        /// A new dictionary: values_ with the expressions merged in. With name_, the expressions see
        /// values_ under that name.
        /// </summary>
        public static Dictionary<string, object> Merged(this Dictionary<string, object> values_, Dictionary<string, Expression> expressions_, IScriptInspectable context_, string name_ = null)
        {
            var copy = values_ != null ? new Dictionary<string, object>(values_) : new Dictionary<string, object>();
            if (name_ != null)
            {
                var context = new Context(context_);
                context.Set(name_, copy);
                context_ = context;
            }
            return copy.Merge(expressions_, context_);
        }

        /// <summary>
        /// A new dictionary: this one's entries, then other_'s for keys this one lacks; null when
        /// both are null.
        /// </summary>
        public static Dictionary<K, V> Merged<K, V>(this Dictionary<K, V> this_, Dictionary<K, V> other_)
        {
            if (this_ == null && other_ == null) return null;
            var merged = this_ != null ? new Dictionary<K, V>(this_) : new Dictionary<K, V>();
            if (other_ != null)
            {
                foreach (var pair in other_)
                {
                    if (!merged.ContainsKey(pair.Key)) merged[pair.Key] = pair.Value;
                }
            }
            return merged;
        }

        /// <summary>
        /// A copy of values_ (empty when null) with name_ set to value_.
        /// </summary>
        public static Dictionary<string, object> Merged(this Dictionary<string, object> values_, string name_, object value_)
        {
            return new Dictionary<string, object> { { name_, value_ } }.Merged(values_);
        }

        public static T RemoveOrDefaultAs<T>(this Dictionary<string, object> values_, string key_, T default_ = default(T))
        {
            if (values_ == null || !values_.ContainsKey(key_)) return default_;
            var value = values_.GetOrDefaultAs(key_, default_);
            values_.Remove(key_);
            return value;
        }
    }

    public static class LocalizedStringExtensions
    {
        /// <summary>
        /// Each string's text.
        /// </summary>
        public static List<string> ToStrings(this List<LocalizedString> strings_)
        {
            return strings_.ConvertAll(string_ => (string)string_);
        }

        /// <summary>
        /// The text with each "{name}" the context knows replaced by its value; null stays null.
        /// </summary>
        public static LocalizedString Evaluate(this LocalizedString string_, IScriptInspectable context_)
        {
            if (string_ == null || context_ == null || string_.Text == null || string_.Text.IndexOf('{') < 0) return string_;
            return new LocalizedString(Regex.Replace(string_.Text, @"\{([A-Za-z_]\w*)\}", match =>
            {
                object value;
                return context_.ScriptTryGet(match.Groups[1].Value, out value) ? Convert.ToString(value, LocalizedString.LocaleCultureInfo) : match.Value;
            }));
        }
    }
}
