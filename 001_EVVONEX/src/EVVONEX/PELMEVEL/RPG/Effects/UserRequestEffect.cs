/*
 * Builds and sends a session request from a URL expression, a request type name and a set of field
 * values. Execute evaluates the per-field expressions, merges in the results of FieldsExp, and
 * flattens every field into alternating key and value strings. It then passes the type, the
 * evaluated URL and those strings to Request. Serialize and Deserialize round-trip four members by
 * name and delegate the rest to the base class.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;
using static EVVONEX.Session.RPGSession;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("async_request", "queue_request")]
    public class UserRequestEffect : SessionRequestEffect, IBFSerializable, IBFSerializablePackageID {
        [ProtoSchema("@url", As.Type)]
        public Expression URL;
        /// <summary>
        /// Execute converts this to UserRequestType and ToString lowercases it, so both calls need
        /// it set.
        /// </summary>
        public string RequestType;
        [ProtoSchema("@fields", As.Type)]
        public Expression FieldsExp;
        [ProtoSchema("@*", As.Type)]
        public Dictionary<string, Expression> Fields;

        public byte VERSION {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID {
            get { return null; }
        }

        public void Serialize(IBFMemberSerializer serializer_) {
            base.Serialize(serializer_);
            if (URL != null)
                serializer_.SerializeMember("URL", URL, null, false);
            // Each member is written only when non-null, so absent members keep their default null
            // after Deserialize.
            if (RequestType != null)
                serializer_.SerializeMember("RequestType", RequestType, null, false);
            if (FieldsExp != null)
                serializer_.SerializeMember("FieldsExp", FieldsExp, null, false);
            if (Fields != null)
                serializer_.SerializeMember("Fields", Fields, null, false);
        }

        public void Deserialize(byte version_, string member_, object value_) {
            switch (member_) {
                case "URL":
                    URL = (Expression)value_;
                    break;
                case "RequestType":
                    RequestType = (string)value_;
                    break;
                case "FieldsExp":
                    FieldsExp = (Expression)value_;
                    break;
                case "Fields":
                    Fields = (Dictionary<string, Expression>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_) {
            base.Execute(context_);

            string[] fields = null;
            Dictionary<string, object> merged = Fields
                .Evaluate(context_)
                .Merge(FieldsExp, context_);
            // A null merge result leaves fields null and skips flattening.
            if (merged != null) {
                // The initial capacity assumes one value per field; a field with three values adds
                // six entries and the list grows as needed.
                List<string> pairs = new List<string>(merged.Count * 2);
                foreach (KeyValuePair<string, object> field in merged) {
                    string[] values = field.Value.CastAsArray<string>();
                    // A field whose value does not cast to a string array adds nothing to the
                    // output.
                    if (values == null)
                        continue;
                    // A key is repeated once per value, so {"id": ["a","b"]} yields
                    // "id","a","id","b".
                    foreach (string value in values) {
                        pairs.Add(field.Key);
                        pairs.Add(value);
                    }
                }
                // If no field produced a pair, Request receives null rather than an empty array.
                if (pairs.Count > 0)
                    fields = pairs.ToArray();
            }

            Request(context_, RequestType.CastToType<UserRequestType>(), URL.EvaluateAs<string>(context_), fields);
        }

        public override string ToString()
        {
            // The URL is shown as the expression itself, not as its evaluated string.
            return "<{0}_request url=\"'{1}'\"...".Fmt(RequestType.ToLower(), URL);
        }
    }
}
