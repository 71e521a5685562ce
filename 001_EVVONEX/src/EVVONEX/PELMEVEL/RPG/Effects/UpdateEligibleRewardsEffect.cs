/*
 * Runs the "update_eligible_rewards" script effect on the context's "player", removing eligible
 * rewards whose expiration time is earlier than the simulation's current time. It serializes no
 * members of its own, so everything it stores comes from the Effect base.
 */
using System;
using System.Linq;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "update_eligible_rewards". Drops the eligible rewards of the context's
    /// "player" whose expiration has passed; a reward without an expiration stays.
    /// </summary>
    [ProtoName("update_eligible_rewards")]
    public class UpdateEligibleRewardsEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var player = context_.ScriptGetAs<Player>("player");
            // A default(DateTime) expiration means "never expires". The expired keys are collected
            // into a list first, so removing them does not change the collection while it is being
            // enumerated. A reward that expires exactly at Now stays, because the comparison is
            // strict.
            var expired = player.EligibleRewards.Where(r => r.Value.Expiration != default(DateTime) && r.Value.Expiration < player.Sim.Now).Select(r => r.Key).ToList();
            foreach (var id in expired)
                player.EligibleRewards.Remove(id);
        }
    }
}
