/*
 * Models a gem subscription as a simulation object on the player, with a gem reward type that the
 * player can claim. When it is built, the subscription records its start, sets its remaining time
 * from the proto's day count and offers the initial gems. After that, every "new_game_day" event
 * offers the daily gems. Each offer becomes a GemSubscriptionReward in the player's eligible
 * rewards, and its expiration comes from the object's RemoveTime. Both classes add one member to
 * the base serialization and hand every other member name to the base.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A bought gem subscription on the player: it offers its initial gems at once and its daily
	/// gems each new game day, as eligible rewards, and leaves after its days.
	/// </summary>
	public class GemSubscription : SimObject, IBFSerializable, IBFSerializablePackageID
	{
		/// <summary>
		/// The simulation time at which the subscription was created; it is saved and restored with
		/// the object.
		/// </summary>
		public DateTime Start;

		/// <summary>
		/// Leaves Start at its default; a load fills it through Deserialize.
		/// </summary>
		public GemSubscription()
		{
		}

		public GemSubscription(ProtoGemSubscription proto_, SimObject parent_, Dictionary<string, object> params_ = null)
			: base(null, proto_, parent_, null, params_)
		{
			Start = Sim.Now;
			// A DurationInDays of 30 gives a RemainingTime of 30 days.
			RemainingTime = TimeSpan.FromDays(proto_.DurationInDays);
			Offer(proto_.InitialReward);
		}

		public ProtoGemSubscription ProtoSubscription { get { return (ProtoGemSubscription)Proto; } }

		public override string ScriptName { get { return "gem_subscription"; } }

		void Offer(int gems_)
		{
			var player = Sim.Player;
			if (player == null || gems_ <= 0) return;
			// With no RemoveTime the expiration is default(DateTime), which
			// UpdateEligibleRewardsEffect treats as never expiring. Offers with zero or negative
			// gems, or made when there is no player, are dropped.
			player.AddEligibleReward(new GemSubscriptionReward { Gems = gems_, Expiration = RemoveTime ?? default(DateTime) });
		}

		protected override void InitEventHandlers(Dictionary<string, object> initParams_, bool create_)
		{
			base.InitEventHandlers(initParams_, create_);
			// The subscription receives the events that OnEvent uses to pay the daily gems.
			Sim.AddSubscriber("new_game_day", this);
		}

		public override void OnEvent(IEventScope[] scopes_, Event event_)
		{
			base.OnEvent(scopes_, event_);
			// Other event names are left to the base.
			if (event_.Name == "new_game_day") Offer(ProtoSubscription.DailyRate);
		}

		string IBFSerializablePackageID.PackageID { get { return null; } }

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
	/// Gems of a gem subscription waiting to be claimed.
	/// </summary>
	public class GemSubscriptionReward : EligibleReward, IBFSerializable
	{
		public int Gems;

		public override bool GetSimpleReward(Simulation sim, out SimpleReward simpleReward)
		{
			// The reward is offered as an explicit "gems" entry with the object's Gems count.
			simpleReward = new SimpleReward
			{
				Title = RPGData.LocString("gem_subscription_reward"),
				ExplicitRewards = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "gems", Gems } } },
				ClaimCommand = "claim_gem_subscription_reward"
			};
			// A gem reward can always be shown, so this always returns true.
			return true;
		}

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("Gems", Gems);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			// Convert.ToInt32 accepts a boxed number of any numeric type, where a direct (int)
			// cast would need exactly an int.
			if (member_ == "Gems") Gems = Convert.ToInt32(value_);
			else base.Deserialize(version_, member_, value_);
		}
	}
}
