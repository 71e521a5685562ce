/*
 * Runs a scripted effect that evaluates four expressions against a script context and adds the
 * results to the context's "player" as one new eligible reward. Serialize and Deserialize save and
 * restore the four expression fields by member name, next to the members handled by the base
 * class. Execute calls EvaluateAs on each field with no null check.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("add_eligible_reward")]
    public class AddEligibleRewardEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@expiration", Parse.As.Type)]
        public Expression Expiration;

        [ProtoSchema("@eligible_reward_proto", Parse.As.Type)]
        public Expression EligibleRewardProto;

        [ProtoSchema("@rewards", Parse.As.Type)]
        public Expression Rewards;

        [ProtoSchema("@event_name", Parse.As.Type)]
        public Expression EventName;

        public byte VERSION => 0;
        string IBFSerializablePackageID.PackageID => null;

        /// <summary>
        /// The base members are written first. A null field is skipped, so after a round trip it
        /// stays null because Deserialize is never called for that name.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Expiration != null)
            {
                serializer_.SerializeMember(nameof(Expiration), Expiration, null, false);
            }
            if (EligibleRewardProto != null)
            {
                serializer_.SerializeMember(nameof(EligibleRewardProto), EligibleRewardProto, null, false);
            }
            if (Rewards != null)
            {
                serializer_.SerializeMember(nameof(Rewards), Rewards, null, false);
            }
            if (EventName != null)
            {
                serializer_.SerializeMember(nameof(EventName), EventName, null, false);
            }
        }

        /// <summary>
        /// Any member name other than these four goes to the base class, which restores the
        /// inherited members.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(Expiration):
                    Expiration = (Expression)value_;
                    break;

                case nameof(EligibleRewardProto):
                    EligibleRewardProto = (Expression)value_;
                    break;

                case nameof(Rewards):
                    Rewards = (Expression)value_;
                    break;

                case nameof(EventName):
                    EventName = (Expression)value_;
                    break;

                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The expiration is passed to the ScriptEligibleReward constructor. The other three
            // values are set afterwards through the object initializer.
            DateTime expiration = Expiration.EvaluateAs<DateTime>(context_);

            // The player is looked up by the fixed key "player", and the result is used without a
            // null check.
            Player player = context_.ScriptGetAs<Player>("player");

            player.AddEligibleReward(new ScriptEligibleReward(expiration)
            {
                EligibleRewardProto = EligibleRewardProto.EvaluateAs<ProtoSimObject>(context_),
                Rewards = Rewards.EvaluateAs<List<Dictionary<string, object>>>(context_),
                EventName = EventName.EvaluateAs<string>(context_),
            });
        }
    }
}
