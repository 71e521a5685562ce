using System;
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A reward the player may claim until Expiration (never, when not set).
	/// </summary>
	public class EligibleReward : IBFSerializable
	{
		public int ID;
		public DateTime Expiration;

		public virtual bool IsEligible(Simulation sim_)
		{
			return Expiration == default(DateTime) || sim_.Now < Expiration;
		}

		/// <summary>
		/// The reward in the form the reward screens show; false when it has none.
		/// </summary>
		public virtual bool GetSimpleReward(Simulation sim, out SimpleReward simpleReward)
		{
			simpleReward = null;
			return false;
		}

		public byte VERSION { get { return 0; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			serializer_.SerializeMember("ID", ID);
			if (Expiration != default(DateTime)) serializer_.SerializeMember("Expiration", Expiration);
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "ID": ID = Convert.ToInt32(value_); break;
				case "Expiration": Expiration = (DateTime)value_; break;
			}
		}

		public virtual void PreObjectSerialize() { }
		public virtual void PostObjectDeserialize() { }
		public virtual bool MemberDeserializationError(string member_, Exception exception_) { return false; }
	}

	/// <summary>
	/// A reward open only from Start until Expiration.
	/// </summary>
	public class ScheduledEligibleReward : ScriptEligibleReward, IBFSerializable
	{
		public DateTime Start;

		public override bool IsEligible(Simulation sim_)
		{
			return sim_.Now >= Start && base.IsEligible(sim_);
		}

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("Start", Start);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Start") Start = (DateTime)value_;
			else base.Deserialize(version_, member_, value_);
		}
	}

	/// <summary>
	/// The reward of one day of the daily login calendar, claimed once.
	/// </summary>
	public class DailyReward : EligibleReward, IBFSerializable
	{
		public int Day;
		public bool Claimed;
		public List<Dictionary<string, object>> Rewards;

		public override bool IsEligible(Simulation sim_)
		{
			return !Claimed && base.IsEligible(sim_);
		}

		public override bool GetSimpleReward(Simulation sim, out SimpleReward simpleReward)
		{
			simpleReward = new SimpleReward
			{
				Title = RPGData.LocStringFormat("daily_reward_day", Day),
				ExplicitRewards = Rewards,
				ClaimCommand = "claim_daily_reward"
			};
			return true;
		}

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("Day", Day);
			if (Claimed) serializer_.SerializeMember("Claimed", Claimed);
			if (Rewards != null) serializer_.SerializeMember("Rewards", Rewards);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Day": Day = Convert.ToInt32(value_); break;
				case "Claimed": Claimed = (bool)value_; break;
				case "Rewards": Rewards = (List<Dictionary<string, object>>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
	}

	/// <summary>
	/// A reward as the reward screens show it: what it is for, what it gives, and the named
	/// command that claims it.
	/// </summary>
	public class SimpleReward
	{
		public LocalizedString Title;
		public LocalizedString Objective;
		public List<Dictionary<string, object>> ExplicitRewards;
		public string ClaimCommand;
	}
}
