/*
 * Builds the runtime values and simulation objects behind three data-driven game records: script
 * variables, timed purchase incentives and quests. ProtoVarValue turns its parsed settings into a
 * bindable value. That value is either fixed, taken from the Value expression, or script-evaluated
 * from Exp, and literal values are set up so that unchanged ones are skipped when saved.
 * PurchaseIncentive measures a window in whole days from its creation and uses LastRewardGranted
 * to tell when a daily mail reward is due. Quest keeps a clamped progress count, marks itself
 * complete through its script values when the count reaches the denominator, and defines how
 * quests sort.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG
{
	#region *** ProtoValue ***

	[ProtoName("var")]
	public class ProtoVarValue : ProtoValue, IBFSerializable
	{
		[ProtoSchema("@value", Parse.As.Type)]
		public Expression Value;

		[ProtoSchema("@exp", Parse.As.Type)]
		public Expression Exp;

		[ProtoSchema("@strict", Parse.As.Type)]
		public Expression Strict;

		[ProtoSchema("@cached", Parse.As.Type)]
		public bool Cached = true;

		[ProtoSchema("@dynamic_dependencies", Parse.As.Type)]
		public Expression DynamicDependencies;

		/// <summary>
		/// Only vars with a Value expression count as serializable; a var defined by Exp alone does
		/// not.
		/// </summary>
		public override bool Serializable => Value != null;

		/// <summary>The value (or its expression) is written with the data, so a var keeps its kind when the data is loaded.</summary>
		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Value != null) serializer_.SerializeMember("Value", Value);
			if (Exp != null) serializer_.SerializeMember("Exp", Exp);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
			case "Value": Value = (Expression)value_; break;
			case "Exp": Exp = (Expression)value_; break;
			// Any member other than Value or Exp is handed back to the base class.
			default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override IGettable CreateValueInstance(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_)
		{
			object value = Value != null ? Value.Evaluate(context_) : null;

			// With Value set, the result is a plain VarValue holding the already evaluated object;
			// otherwise Exp is run as script, with strictness taken from the Strict expression.
			IBindable newValue =
				Value != null ? VarValue.Create(value) : (IBindable) new BFScriptValue(Exp, context_, Cached, Strict.EvaluateAs<bool>(context_, OnChange != null), DynamicDependencies);
			return InitValue(newValue, context_);
		}

		public override IGettable CreateValueInstance<T>(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_)
		{
			IBindable newValue = null;

			// The typed path mirrors the untyped one, but converts the literal to T and passes
			// OnChange != null straight through as the flag.
			if (Value != null)
				newValue = new VarValue<T>(Value.EvaluateAs<T>(context_));
			else
				newValue = new BFScriptValue<T>(Exp, context_, Cached, OnChange != null, DynamicDependencies);

			return InitValue(newValue, context_);
		}

		/// <summary>
		/// Both creation paths finish here, so every new value gets Init with this proto and
		/// context before it is used.
		/// </summary>
		private IGettable InitValue(IBindable value_, IScriptInspectable context_)
		{
			BaseValue baseValue = value_ as BaseValue;

			if (baseValue != null)
			{
				baseValue.Init(this, context_);
			}

			IGettable newGet = (IGettable) value_;
			ISerializableValue serializable = value_ as ISerializableValue;

			// Only literal Value expressions get a skip rule: for example, a literal 5 still
			// reading 5 is skipped on save, while one changed to 7 is written.
			if (serializable != null && Value is LiteralExpression)
			{
				// we only want to serialize variables that the designers have overwritten.
				// if they exist in the database, and they haven't specified a value, they shouldn't be serialized.
				object initial = newGet.Get();
				serializable.SkipIf = delegate { return ScriptFunctions.EqualTo(newGet.Get(), initial); };
			}

			return newGet;
		}
	}

	#endregion

	#region *** PurchaseIncentive ***

	/// <summary>
	/// Simulation representation of ProtoPurchaseIncentive.
	/// </summary>
	public class PurchaseIncentive : SimObject
	{
		public DateTime IncentiveExpiration;
		public DateTime IncentiveStart;
		public int LastRewardGranted;

		/// <summary>
		/// Mail reward has NEVER been sent/claimed.
		/// </summary>
		public const int NEVER_GRANTED = 0;

		public PurchaseIncentive() { }

		public PurchaseIncentive(ProtoPurchaseIncentive proto_, SimObject parent_, Dictionary<string, object> params_ = null)
			: base(null, proto_, parent_, null, params_)
		{
			// The window runs from creation to the next daily reset plus Duration days; with
			// Duration 3 it ends three days after the coming reset.
			IncentiveStart = Sim.Now;
			var end = Sim.Player.GetNextDailyResetTime();
			IncentiveExpiration = end.AddDays(proto_.Duration);
			LastRewardGranted = NEVER_GRANTED;
		}

		public ProtoPurchaseIncentive ProtoIncentive => (ProtoPurchaseIncentive) Proto;
		/// <summary>
		/// With LastRewardGranted at NEVER_GRANTED, this first turns true once one full day has
		/// passed since IncentiveStart.
		/// </summary>
		public bool ShouldSendMailReward() => NumberOfDaysPast() > LastRewardGranted;

		/// <summary>
		/// TimeSpan.Days counts whole days and drops the remainder, so 1 day 23 hours gives 1.
		/// </summary>
		public int NumberOfDaysPast() => (Sim.Now - IncentiveStart).Days;
		/// <summary>
		/// Nothing clamps this, so it goes negative once more than Duration days have passed.
		/// </summary>
		public int DaysRemaining() => ProtoIncentive.Duration - NumberOfDaysPast();
		public string GetFormattedDaysRemaining() => (string) RPGData.LocStringFormat("days_remaining", DaysRemaining());
		public bool IsComplete() => IncentiveExpiration < Sim.Now;
	}

	#endregion

	#region *** Quest ***

	/// <summary>
	/// Simulation representation of ProtoQuest.
	/// </summary>
	public class Quest : SimObject, IComparable<Quest>
	{
		public Quest() { }


		public Quest(ProtoQuest proto_, SimObject parent_, Dictionary<string, object> params_ = null)
			: base(null, proto_, parent_, null, params_)
		{
			QuestID = InstanceID;
			// The guild flag comes from the creation parameters and is false when the key is
			// absent.
			IsGuildQuest = params_.GetOrDefaultAs("is_guild_quest", false);
		}

		private Quest(ProtoQuest proto_, SimObject parent_, bool isGuildQuest)
			: base(null, proto_, parent_)
		{
			QuestID = InstanceID;
			IsGuildQuest = isGuildQuest;
		}

		public override string ScriptName => "quest";
		public int QuestID { get; private set; }
		public bool IsGuildQuest { get; private set; }
		public int ObjectiveProgress { get; private set; }
		protected BindableGetter<int> ScriptObjectiveProgress { get; private set; }
		public int ProgressDenominator => this.ScriptGetAs("progress_denominator", 0);

		protected override void InitValues(Dictionary<string, object> initParams_, bool create_)
		{
			// The getter is created before base initialization runs, so it exists by the time the
			// base values are set up.
			ScriptObjectiveProgress = new BindableGetter<int>(() => ObjectiveProgress);
			base.InitValues(initParams_, create_);
		}

		public void IncrementProgress(int amountToAdd = 1)
		{
			// Zero or negative amounts are ignored, so progress never decreases here.
			if (amountToAdd > 0)
			{
				ObjectiveProgress += amountToAdd;

				var maxProgress = ProgressDenominator;
				// Progress is capped at the denominator: at 4 of 5, adding 3 gives 7, which is cut
				// to 5 and completes the quest.
				if (ObjectiveProgress > maxProgress)
				{
					ObjectiveProgress = maxProgress;
				}

				ScriptObjectiveProgress.OnChange.Invoke();
				// With a denominator of 0, any positive increment clamps to 0 and completes at
				// once.
				if (ObjectiveProgress == maxProgress)
				{
					this.ScriptSet("complete", true);
					EVVONEX.Stats.StatsTracking.LogQuestComplete((ProtoQuest) Proto);
				}
			}
		}

		public bool IsComplete => this.ScriptGetAs("complete", false);
		public bool Visible => this.ScriptGetAs("visible", false);
		public bool SuppressTravel => this.ScriptGetAs("suppress_travel", false);

		/// <summary>
		/// Each step compares b against this, so larger values sort first. Ties then fall through
		/// in order: completion, sort priority, daily, guild membership, progress.
		/// </summary>
		public int CompareTo(Quest b)
		{
			// completed = first
			int result = b.IsComplete.CompareTo(IsComplete);
			if (result == 0)
			{
				// higher sort priority = first
				result = ((ProtoQuest) b.Proto).SortPriority.CompareTo(((ProtoQuest) Proto).SortPriority);
				if (result == 0)
				{
					// daily = first
					result = ((ProtoQuest) b.Proto).Daily.CompareTo(((ProtoQuest) Proto).Daily);
					if (result == 0)
					{
						// Guild quests rank higher only while the player is in a guild; this is
						// read from the simulation on every comparison.
						bool inGuild = Sim.ScriptInspect<bool>("player", "in_guild");
						bool bGuildQuest = inGuild && b.IsGuildQuest;
						result = bGuildQuest.CompareTo(inGuild && IsGuildQuest);
						if (0 == result)
						{
							result = b.ScriptGetAs("progress", new FixedPointNumber())
							           .CompareTo(this.ScriptGetAs("progress", new FixedPointNumber()));
						}
					}
				}
			}
			return result;
		}
	}

	#endregion
}
