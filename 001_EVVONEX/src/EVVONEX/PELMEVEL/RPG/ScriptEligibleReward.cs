/*
 * A claimable reward linked to a prototype sim object. It exposes four fields to scripts by fixed
 * lower-case keys and turns itself into a SimpleReward that is claimed through a scripted command.
 * The prototype is stored only by its numeric id: _protoSimId reads the id when serializing. When
 * deserializing, setting _protoSimId looks the object up in RPGData.LoadedData, so that data must
 * already be loaded. Title and objective text are not stored. They come from script functions on
 * the prototype each time GetSimpleReward runs.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Hammer;

namespace EVVONEX.PELMEVEL.RPG
{
	public class ScriptEligibleReward : EligibleReward, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// This field is not serialized directly. It is persisted through _protoSimId.
		/// </summary>
		public ProtoSimObject EligibleRewardProto;

		public string EventName;

		public List<Dictionary<string, object>> Rewards;

		public ScriptEligibleReward()
		{
		}

		public ScriptEligibleReward(DateTime expiration)
		{
			base.Expiration = expiration;
		}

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
			// An id of 0 means there is no prototype, so nothing is written and
			// EligibleRewardProto stays null after deserializing.
			if (this._protoSimId != 0)
			{
				serializer_.SerializeMember("_protoSimId", this._protoSimId, null, false);
			}
			if (this.EventName != null)
			{
				serializer_.SerializeMember("EventName", this.EventName, null, false);
			}
			if (this.Rewards != null)
			{
				serializer_.SerializeMember("Rewards", this.Rewards, null, false);
			}
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "_protoSimId")
			{
				// Convert.ToInt32 accepts whatever numeric type the serializer returns; for
				// example, a long 42 becomes 42.
				this._protoSimId = Convert.ToInt32(value_);
				return;
			}
			if (member_ == "EventName")
			{
				this.EventName = (string)value_;
				return;
			}
			if (!(member_ == "Rewards"))
			{
				base.Deserialize(version_, member_, value_);
				return;
			}
			this.Rewards = (List<Dictionary<string, object>>)value_;
		}

		public object ScriptGet(object key_)
		{
			// A non-string key is matched by its ToString text. A null key matches no case.
			string text = ((key_ != null) ? key_.ToString() : null);
			switch (text)
			{
				case "eligible_reward_proto":
					return this.EligibleRewardProto;
				case "event_name":
					return this.EventName;
				case "expiration":
					return base.Expiration;
				case "rewards":
					return this.Rewards;
			}
			// An unknown or null key throws here. ScriptTryGet is the version that does not throw.
			throw new ArgumentException((key_ != null) ? key_.ToString() : "<null>");
		}

		public bool ScriptIsSet(object key_)
		{
			string text = ((key_ != null) ? key_.ToString() : null);
			switch (text)
			{
				case "eligible_reward_proto":
				case "event_name":
				case "expiration":
				case "rewards":
					// Returns true for these four keys even when the stored value is null.
					return true;
			}
			return false;
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			string text = ((key_ != null) ? key_.ToString() : null);
			switch (text)
			{
				case "eligible_reward_proto":
					result_ = this.EligibleRewardProto;
					return true;
				case "event_name":
					result_ = this.EventName;
					return true;
				case "expiration":
					result_ = base.Expiration;
					return true;
				case "rewards":
					result_ = this.Rewards;
					return true;
			}
			result_ = null;
			return false;
		}

		private int _protoSimId
		{
			get
			{
				return (this.EligibleRewardProto != null) ? this.EligibleRewardProto.ProtoID : 0;
			}
			set
			{
				// This lookup depends on RPGData.LoadedData being populated when deserialization
				// runs.
				this.EligibleRewardProto = RPGData.LoadedData.GetByID<ProtoSimObject>(value);
			}
		}

		public override bool GetSimpleReward(Simulation sim, out SimpleReward simpleReward)
		{
			// Without a prototype there is nothing to name or describe the reward, so this returns
			// false with a null result.
			if (this.EligibleRewardProto == null)
			{
				simpleReward = null;
				return false;
			}
			// Title and objective are recomputed on every call by invoking the named script
			// functions on the prototype's Values with this sim. Rewards is assigned by reference,
			// not copied.
			simpleReward = new SimpleReward
			{
				Title = this.EligibleRewardProto.Values.ScriptInvoke<LocalizedString>("get_eligible_reward_title", new object[]
				{
					sim
				}),
				Objective = this.EligibleRewardProto.Values.ScriptInvoke<LocalizedString>("get_eligible_reward_objective", new object[]
				{
					sim
				}),
				ExplicitRewards = this.Rewards,
				ClaimCommand = "claim_scripted_eligible_reward"
			};
			return true;
		}
	}
}
