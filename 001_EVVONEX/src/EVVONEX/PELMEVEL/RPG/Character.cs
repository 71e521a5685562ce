using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A fighter in a dungeon, hero or enemy ("is_ally"). Its "health" value falls with the damage
	/// it takes; at zero it is dead.
	/// </summary>
	public class Character : SimObject, IndexedAbilities, Effects.ExecuteAbilityEffect.Handler
	{
		public Character()
		{
		}

		public Character(GeneratedCharacter generated_, SimObject parent_, Dictionary<string, object> params_ = null)
			: base(generated_, null, parent_, null, params_)
		{
		}

		public Character(ProtoCharacter proto_, SimObject parent_, Dictionary<string, object> params_ = null)
			: base(null, proto_, parent_, null, params_)
		{
		}

		public override string ScriptName { get { return "char"; } }

		public bool IsEnemy { get { return !Params.GetOrDefaultAs("is_ally", false); } }

		public IValue Health { get { return Values != null ? Values.AllValues.GetOrDefault("health") as IValue : null; } }

		/// <summary>
		/// False for a character without health (a chest, say).
		/// </summary>
		public bool IsDead
		{
			get { var health = Health; return health != null && health.Get().CastOrDefault<FixedPointNumber>(FixedPointNumber.Zero) <= FixedPointNumber.Zero; }
		}

		/// <summary>
		/// Takes damage_: its total times the attacker's "damage_dealt_multiplier", this one's
		/// "damage_taken_multiplier" and the global "damage_multiplier" (each as mods_ allow),
		/// with the product of the multipliers kept within min_..max_. The "damaged" action runs
		/// with the amount; at zero health "died" runs and "character_died" is published.
		/// </summary>
		public void ApplyDamage(Damage damage_, FixedPointNumber min_, FixedPointNumber max_, Action action_, SimObject attacker_, Damage.Modifiers mods_, Dictionary<string, object> params_, string combatLog_)
		{
			var health = Health;
			if (health == null || IsDead) return;
			var multiplier = damage_.CritMultiplier;
			if ((mods_ & Damage.Modifiers.Attacker) != 0 && attacker_ != null)
				multiplier *= attacker_.ScriptGetOrDefault("damage_dealt_multiplier", FixedPointNumber.One);
			if ((mods_ & Damage.Modifiers.Defender) != 0)
				multiplier *= this.ScriptGetOrDefault("damage_taken_multiplier", FixedPointNumber.One);
			if ((mods_ & Damage.Modifiers.Global) != 0)
				multiplier *= Sim.Context.ScriptGetOrDefault("damage_multiplier", FixedPointNumber.One);
			if (multiplier < min_) multiplier = min_;
			if (multiplier > max_) multiplier = max_;
			var amount = damage_.Amount * multiplier;

			health.Set(ScriptFunctions.Sub(health.Get(), amount));

			var args = params_ != null ? new Dictionary<string, object>(params_) : new Dictionary<string, object>();
			args["amount"] = amount;
			args["attacker"] = attacker_;
			args["action"] = action_;
			args["combat_log"] = combatLog_;
			DispatchAction("damaged", args);
			if (Sim != null && IsDead)
			{
				DispatchAction("died", args);
				if (Sim != null) Sim.Publish(new NamedEvent("character_died", "char", this), this, Parent);
			}
		}

		/// <summary>
		/// Uses one of this character's abilities: at once, or (queue_) as an ExecuteAbilityCommand
		/// on the "targets" of params_, run by the dungeon.
		/// </summary>
		void Effects.ExecuteAbilityEffect.Handler.Execute(Ability ability_, Dictionary<string, object> params_, bool queue_)
		{
			if (!queue_)
			{
				if (ability_.CanExecute(params_)) ability_.Execute(params_);
				return;
			}
			var ids = new List<int>();
			foreach (var target in params_.GetOrDefaultAs<IEnumerable>("targets", new object[0]))
			{
				var simObject = target as SimObject;
				if (simObject != null) ids.Add(simObject.InstanceID);
			}
			Sim.QueueCommand(new ExecuteAbilityCommand(ability_.InstanceID, ids) { Time = Sim.Now });
		}
	}
}
