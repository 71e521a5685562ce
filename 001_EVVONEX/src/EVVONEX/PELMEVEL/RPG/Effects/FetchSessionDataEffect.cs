/*
 * Runs the base effect and then sends a queued session request to "/game/fetch_session_data",
 * carrying the Keys expressions evaluated against the script context and encoded as JSON.
 * Serialize writes Keys after the base members. Deserialize takes "Keys" itself and hands every
 * other member to the base class, so the two directions stay paired.
 */
namespace EVVONEX.PELMEVEL.RPG.Effects
{
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Serialization;
    using EVVONEX.PELMEVEL.ProtoData;
    using EVVONEX.PELMEVEL.ProtoData.Parse;
    using EVVONEX.Session;
    using MiniJSON;
    using System.Collections.Generic;

    [ProtoName("fetch_session_data")]
    public class FetchSessionDataEffect : SessionRequestEffect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@*", As.Type)]
        public Dictionary<string, EVVONEX.Core.BFScript.Expression> Keys;

        public byte VERSION
        {
            get
            {
                return 0;
            }
        }

        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // Null Keys are not written, so after a round trip Keys stays null rather than
            // becoming an empty dictionary.
            if (this.Keys != null)
            {
                serializer_.SerializeMember("Keys", this.Keys, null, false);
            }
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Keys":
                    this.Keys = (Dictionary<string, EVVONEX.Core.BFScript.Expression>) value_;
                    break;
                // Members this class does not recognise fall through so the base class can restore
                // its own fields.
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(EVVONEX.Core.BFScript.IScriptInspectable context_)
        {
            base.Execute(context_);
            // Keys are evaluated at execution time, so the request reflects the context's current
            // values; the arguments are "fetch" followed by that JSON text.
            base.Request(context_, RPGSession.UserRequestType.Queued, "/game/fetch_session_data", new string[] { "fetch", Json.Serialize(FetchExtensions.EvaluateAsFetchParams(this.Keys, context_), false, 0) });
        }
    }
}
