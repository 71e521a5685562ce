/*
 * Turns a script "log" element into a Unity console entry. Execute evaluates every extra attribute
 * against the script context into a name-to-value dictionary, evaluates the message as a string,
 * and hands both to the static Log. Log builds one line and picks the console call by LogType.
 * Format renders each value and spells out collections recursively until the depth budget runs
 * out. Serialize writes only members that differ from their defaults, and Deserialize passes
 * unknown member names to the base Effect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "log". Writes its message and its other attributes, evaluated, to the log at
    /// the given level.
    /// </summary>
    [ProtoName("log")]
    public class LogEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        public enum LogType
        {
            Log,
            Warning,
            Error
        }

        /// <summary>
        /// Log is the default, so Serialize leaves it out, and a deserialized effect without a
        /// "Type" member keeps Log.
        /// </summary>
        [ProtoSchema("@type", Parse.As.Type)]
        public LogType Type = LogType.Log;

        [ProtoSchema("@message", Parse.As.Type)]
        public Expression Message;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Type != LogType.Log) serializer_.SerializeMember("Type", Type);
            if (Message != null) serializer_.SerializeMember("Message", Message);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Type": Type = (LogType)value_; break;
                case "Message": Message = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var args = new Dictionary<string, object>();
            if (Params != null)
            {
                // Each value is evaluated at run time, so the line shows the context's current
                // values; the keys keep the attribute names.
                foreach (var param in Params) args[param.Key] = param.Value.Evaluate(context_);
            }
            // Called with depth 1 and on one line: with Params {gold: 5} and the message "loot",
            // the output is "loot gold=5".
            Log(Type, 1, false, Message.EvaluateAs<string>(context_), args);
        }

        /// <summary>
        /// Writes the message followed by each argument as name=value, on one line or one line
        /// each. Lists inside the arguments are spelled out depth_ levels deep.
        /// </summary>
        public static void Log(LogType type_, int depth_, bool multiline_, string message_, IDictionary args_)
        {
            var text = new StringBuilder(message_);
            if (args_ != null)
            {
                foreach (DictionaryEntry arg in args_)
                    text.Append(multiline_ ? "\n  " : " ").Append(arg.Key).Append('=').Append(Format(arg.Value, depth_));
            }
            // Any LogType other than Warning or Error goes to the plain Debug.Log.
            switch (type_)
            {
                case LogType.Warning: UnityEngine.Debug.LogWarning(text.ToString()); break;
                case LogType.Error: UnityEngine.Debug.LogError(text.ToString()); break;
                default: UnityEngine.Debug.Log(text.ToString()); break;
            }
        }

        private static string Format(object value_, int depth_)
        {
            var items = value_ as IEnumerable;
            // Strings are IEnumerable too, so they are excluded here and print whole rather than
            // as characters; a null value prints as "null".
            if (items == null || value_ is string || depth_ <= 0)
                return value_ == null ? "null" : value_.ToString();
            var parts = new List<string>();
            // Each item costs one depth level: at depth 1, [1, [2, 3]] prints its outer items, and
            // the inner list reaches depth 0 and falls back to its own ToString.
            foreach (var item in items) parts.Add(Format(item, depth_ - 1));
            return "[" + string.Join(", ", parts) + "]";
        }
    }
}
