/*
 * Asks the server for fresh shared values. Execute evaluates @values to a list of value
 * collections, turns them into shared-key request parameters, and sends them as JSON through the
 * base SessionRequestEffect.Request.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Session;
using MiniJSON;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "refresh_shared_values". Fetches the current state of shared value
    /// collections from the server, as "fetch_session_data" does for its keys, and queues the
    /// child effects with the response.
    /// </summary>
    [ProtoName("refresh_shared_values")]
    public class RefreshSharedValuesEffect : SessionRequestEffect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@values", Parse.As.Type)]
        public Expression Values;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Values != null) serializer_.SerializeMember("Values", Values);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Values": Values = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The body is a JSON object with one key, as in {"shared_values": ...}, whose value is
            // whatever GetSharedKeyParams returns for the evaluated collections.
            var fetch = new Dictionary<string, object> { { "shared_values", Values.EvaluateAs<List<ValueCollection>>(context_).GetSharedKeyParams() } };
            // The request goes to "/game/fetch_session_data" under the "fetch" name with the
            // Queued request type, the same endpoint that fetch_session_data uses.
            Request(context_, RPGSession.UserRequestType.Queued, "/game/fetch_session_data", "fetch", Json.Serialize(fetch, false, 0));
        }
    }
}
