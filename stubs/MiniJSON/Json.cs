// Stand-in for MiniJSON (the game's modified copy), parsing and writing through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Parses JSON into Dictionary&lt;string,object&gt;, List&lt;object&gt;, long, double, bool, string
        /// or null; returns null when the text is not valid JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var doc = JsonDocument.Parse(json))
                    return ToObject(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                // An integer literal too large for long comes back as a double here, whereas
                // public MiniJSON's Int64.TryParse leaves 0 for it.
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            return Serialize(obj, false, 0, null);
        }

        /// <summary>indentLevel indents every line after the first by that many levels when pretty.</summary>
        public static string Serialize(object obj, bool pretty, int indentLevel = 0)
        {
            return Serialize(obj, pretty, indentLevel, null);
        }

        /// <summary>customSerializer turns a value of a type JSON has no form for into one it has
        /// (dictionary, list, string, number, bool or null).</summary>
        public static string Serialize(object obj, Func<object, object> customSerializer)
        {
            return Serialize(obj, false, 0, customSerializer);
        }

        static string Serialize(object obj, bool pretty, int indentLevel, Func<object, object> custom)
        {
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = pretty, SkipValidation = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(writer, obj, custom);
            var json = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
            if (pretty && indentLevel > 0)
                json = json.Replace("\n", "\n" + new string(' ', 2 * indentLevel));
            return json;
        }

        static void Write(Utf8JsonWriter w, object value, Func<object, object> custom)
        {
            switch (value)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case char c: w.WriteStringValue(c.ToString()); return;
                case bool b: w.WriteBooleanValue(b); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case decimal m: w.WriteNumberValue(m); return;
                case ulong ul: w.WriteNumberValue(ul); return;
                case Enum _: break;
                case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Int64:
                    w.WriteNumberValue(n.ToInt64(CultureInfo.InvariantCulture)); return;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry kv in dict)
                    {
                        w.WritePropertyName(Convert.ToString(kv.Key, CultureInfo.InvariantCulture));
                        Write(w, kv.Value, custom);
                    }
                    w.WriteEndObject();
                    return;
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (var item in list) Write(w, item, custom);
                    w.WriteEndArray();
                    return;
            }
            if (custom != null)
            {
                var replaced = custom(value);
                if (!ReferenceEquals(replaced, value))
                {
                    Write(w, replaced, custom);
                    return;
                }
            }
            w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>The value under key in a parsed object, converted to T; defaultValue when data is
        /// not an object, the key is absent or null, or the value does not convert.</summary>
        public static T GetValue<T>(object data, string key, T defaultValue = default(T))
        {
            var dict = data as IDictionary<string, object>;
            object value;
            if (dict == null || !dict.TryGetValue(key, out value) || value == null)
                return defaultValue;
            if (value is T typed)
                return typed;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return defaultValue;
            }
        }
    }
}
