using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "grant_purchase_incentive_reward". When a purchase incentive (the context's
    /// "incentive" when none is given) has a reward due, records the grant and runs the reward
    /// effects with the incentive under "incentive"; otherwise nothing happens.
    /// </summary>
    [ProtoName("grant_purchase_incentive_reward")]
    public class GrantPurchaseIncentiveRewardEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@incentive", Parse.As.Type)]
        public Expression Incentive;

        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Incentive != null) serializer_.SerializeMember("Incentive", Incentive);
            if (Effects != null) serializer_.SerializeMember("Effects", Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Incentive": Incentive = (Expression)value_; break;
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var incentive = Incentive.EvaluateAs<PurchaseIncentive>(context_) ?? context_.ScriptGetAs<PurchaseIncentive>("incentive");
            if (incentive.ShouldSendMailReward())
            {
                // The day count is recorded first, so the next reward is due a whole day later.
                incentive.LastRewardGranted = incentive.NumberOfDaysPast();
                Effects.ExecuteAll(context_.With("incentive", incentive));
            }
        }
    }
}
