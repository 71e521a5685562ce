/*
 * Grants a purchase incentive to the context's "player". The "@incentive" expression gives the
 * ProtoPurchaseIncentive, and every other attribute becomes a parameter. The member names written
 * by Serialize match the cases in Deserialize, and unknown names are passed to the base effect.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "grant_purchase_incentive". Gives the context's "player" a purchase incentive
    /// of the given proto, running from now until its duration after the next daily reset.
    /// </summary>
    [ProtoName("grant_purchase_incentive")]
    public class GrantPurchaseIncentiveEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@incentive", Parse.As.Type)]
        public Expression Incentive;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Incentive != null) serializer_.SerializeMember("Incentive", Incentive);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Incentive": Incentive = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The constructed PurchaseIncentive is discarded, so the effect's whole outcome comes
            // from that constructor. Each run evaluates the proto, player and params afresh and
            // constructs a new incentive.
            new PurchaseIncentive(Incentive.EvaluateAs<ProtoPurchaseIncentive>(context_), context_.ScriptGetAs<SimObject>("player"), Params.Evaluate(context_));
        }
    }
}
