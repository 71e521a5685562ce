using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "add_daily_reward": gives the context's player the day's DailyReward (day and
    /// rewards from the data), claimable until the next daily reset; nothing when the player
    /// already holds one for today.
    /// </summary>
    [ProtoName("add_daily_reward")]
    public class AddDailyRewardEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@day", Parse.As.Type)]
        public Expression Day;

        [ProtoSchema("@rewards", Parse.As.Type)]
        public Expression Rewards;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Day != null) serializer_.SerializeMember("Day", Day);
            if (Rewards != null) serializer_.SerializeMember("Rewards", Rewards);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Day": Day = (Expression)value_; break;
                case "Rewards": Rewards = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);
            var player = context_.ScriptGetAs<Player>("player");
            var expiration = player.GetNextDailyResetTime();
            if (player.EligibleRewards.Values.OfType<DailyReward>().Any(r => r.Expiration >= expiration))
                return;
            player.AddEligibleReward(new DailyReward
            {
                Day = Day.EvaluateAs<int>(context_),
                Rewards = Rewards.EvaluateAs<List<Dictionary<string, object>>>(context_),
                Expiration = expiration,
            });
        }
    }

    /// <summary>
    /// Script effect "claim_daily_reward": marks the player's open daily rewards claimed and runs
    /// its effects (the payout) once per reward claimed, with the reward as "daily_reward".
    /// </summary>
    [ProtoName("claim_daily_reward")]
    public class ClaimDailyRewardEffect : EffectListEffect
    {
        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);
            var player = context_.ScriptGetAs<Player>("player");
            foreach (var reward in player.EligibleRewards.Values.OfType<DailyReward>().Where(r => r.IsEligible(player.Sim)).ToList())
            {
                reward.Claimed = true;
                Effects.ExecuteAll(new Context(new Dictionary<string, object> { { "daily_reward", reward } }, context_));
            }
        }
    }
}
