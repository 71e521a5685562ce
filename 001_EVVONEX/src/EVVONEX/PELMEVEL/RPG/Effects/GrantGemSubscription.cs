/*
 * Grants a gem subscription to the context's "player". The "@subscription" expression gives the
 * ProtoGemSubscription, and every other attribute becomes a parameter. Serialize writes
 * Subscription and Params only when they are set, under the names Deserialize switches on; other
 * names go to the base effect.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "grant_gem_subscription". Gives the context's "player" a gem subscription of
    /// the given proto, with the other attributes as its params.
    /// </summary>
    [ProtoName("grant_gem_subscription")]
    public class GrantGemSubscription : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@subscription", Parse.As.Type)]
        public Expression Subscription;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Subscription != null) serializer_.SerializeMember("Subscription", Subscription);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Subscription": Subscription = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The new GemSubscription is not kept here, so the effect's whole outcome comes from
            // its constructor. The proto, player and parameters are evaluated in the current
            // context on every run, and each run constructs a new subscription.
            new GemSubscription(Subscription.EvaluateAs<ProtoGemSubscription>(context_), context_.ScriptGetAs<SimObject>("player"), Params.Evaluate(context_));
        }
    }
}
