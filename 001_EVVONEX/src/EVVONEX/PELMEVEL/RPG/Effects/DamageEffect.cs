/*
 * Applies scripted damage to every Character among the resolved targets that is alive and has a
 * Sim. Execute does nothing unless the amount is positive. It takes the action from the context,
 * the attacker from its expression, and the targets from the defender expression or the context.
 * Each multiplier bound comes from the effect's own expression if set, otherwise from a global
 * proto-data expression, otherwise from Zero or MaxValue. One Damage built from the amount and
 * multiplier is passed to Character.ApplyDamage for every qualifying target, together with the
 * bounds, modifiers and extra parameters.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Core.Math;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL;
using IBFSerializable = EVVONEX.Core.Serialization.IBFSerializable;
using IBFSerializablePackageID = EVVONEX.Core.Serialization.IBFSerializablePackageID;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("damage")]
    public class DamageEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("attacker", Parse.As.Type)]
        public Expression Attacker;

        [ProtoSchema("defender", Parse.As.Type)]
        public Expression Defender;

        [ProtoSchema("amount", Parse.As.Type)]
        public Expression Amount;

        [ProtoSchema("multiplier", Parse.As.Type)]
        public Expression Multiplier;

        [ProtoSchema("damage_mods", Parse.As.Type)]
        public Expression DamageMods;

        [ProtoSchema("combat_log", Parse.As.Type)]
        public Expression CombatLog;

        [ProtoSchema( "min_multiplier", Parse.As.Type )]
        public Expression MinMultiplier;

        [ProtoSchema( "max_multiplier", Parse.As.Type )]
        public Expression MaxMultiplier;

        /// <summary>
        /// Catches every remaining attribute ("@*") as a named expression, evaluated and passed to
        /// ApplyDamage as extra parameters.
        /// </summary>
        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        /// <summary>
        /// Schema version 0; Deserialize only forwards it to the base class and never branches on
        /// it.
        /// </summary>
        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        /// <summary>
        /// Writes base members first, then only the fields that are set, so a null expression
        /// leaves no entry and stays null after loading.
        /// </summary>
        public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Attacker != null)
                serializer_.SerializeMember("Attacker", Attacker);
            if (Defender != null)
                serializer_.SerializeMember("Defender", Defender);
            if (Amount != null)
                serializer_.SerializeMember("Amount", Amount);
            if (Multiplier != null)
                serializer_.SerializeMember("Multiplier", Multiplier);
            if (DamageMods != null)
                serializer_.SerializeMember("DamageMods", DamageMods);
            if (CombatLog != null)
                serializer_.SerializeMember("CombatLog", CombatLog);
            if( MinMultiplier != null )
                serializer_.SerializeMember( "MinMultiplier", MinMultiplier );
            if( MaxMultiplier != null )
                serializer_.SerializeMember( "MaxMultiplier", MaxMultiplier );
            if (Params != null)
                serializer_.SerializeMember("Params", Params);
        }

        /// <summary>
        /// Called once per stored member. Names must match those written by Serialize, and any
        /// other name goes to Effect so base members still load. A value of the wrong type makes
        /// the cast throw InvalidCastException.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Attacker":
                    Attacker = (Expression) value_;
                    break;
                case "Defender":
                    Defender = (Expression) value_;
                    break;
                case "Amount":
                    Amount = (Expression) value_;
                    break;
                case "Multiplier":
                    Multiplier = (Expression) value_;
                    break;
                case "DamageMods":
                    DamageMods = (Expression) value_;
                    break;
				case "CombatLog":
					CombatLog = (Expression) value_;
					break;
                case "MinMultiplier":
                    MinMultiplier = (Expression) value_;
		            break;
                case "MaxMultiplier":
                    MaxMultiplier = (Expression) value_;
		            break;
                case "Params":
                    Params = (Dictionary<string, Expression>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }

        }

	    public override void Execute( IScriptInspectable context_ )
	    {
		    base.Execute(context_);

		    FixedPointNumber amount = Amount.EvaluateAs<FixedPointNumber>(context_, FixedPointNumber.Zero);
		    // A zero or negative amount ends the effect here: no targets are resolved and no
		    // damage is applied.
		    if (amount > FixedPointNumber.Zero)
		    {
			    Action action = context_.ScriptGetOrDefault<Action>("action", null);
			    SimObject attacker = Attacker.EvaluateAs<SimObject>(context_, null);
			    // Target fallback order is the defender expression, then the context's "targets"
			    // array, then "char"; the first non-null array wins, even an empty one.
			    SimObject[] targets = Defender.EvaluateAsArray<SimObject>(context_) ??
			                          context_.ScriptGetAsArray<SimObject>("targets") ??
			                          context_.ScriptGetAsArray<SimObject>("char");
			    // The multiplier falls back to One and becomes Damage's second constructor
			    // argument.
			    FixedPointNumber accuracy = Multiplier.EvaluateAs(context_, FixedPointNumber.One);
				// Proto data is fetched only when at least one bound has no expression of its own,
				// because only the global fallbacks need it.
				var protodata = MinMultiplier == null || MaxMultiplier == null ?
								context_.ScriptGetAs<RPGData>( "proto_data", null ) : null;
			    // Starting bounds are Zero and MaxValue, the widest range, used when neither an
			    // expression nor a global entry supplies a value.
			    FixedPointNumber min_multi = FixedPointNumber.Zero;
			    FixedPointNumber max_multi = FixedPointNumber.MaxValue;
			    if (MinMultiplier != null)
			    {
				    min_multi = MinMultiplier.EvaluateAs( context_, FixedPointNumber.Zero );
			    }
			    else if( protodata != null && protodata.GlobalExpressions != null )
			    {
				    // Global fallback: the proto data's "combat_damage_min_multiplier" expression,
				    // evaluated with Zero as its default.
				    min_multi = protodata.GlobalExpressions.GetOrDefault( "combat_damage_min_multiplier" ).EvaluateAs( context_, min_multi );
			    }
			    if (MaxMultiplier != null)
			    {
				    max_multi = MaxMultiplier.EvaluateAs( context_, FixedPointNumber.MaxValue );
			    }
			    else if( protodata != null && protodata.GlobalExpressions != null )
			    {
                    // Same fallback for the upper bound from "combat_damage_max_multiplier",
                    // defaulting to MaxValue.
                    max_multi = protodata.GlobalExpressions.GetOrDefault( "combat_damage_max_multiplier" ).EvaluateAs( context_, max_multi );
			    }
			    // With no modifier value, Damage.Modifiers.All is used.
			    Damage.Modifiers mods = DamageMods.EvaluateAs(context_, Damage.Modifiers.All);
			    // Built once and reused for every target, so each defender gets the same base
			    // amount and multiplier.
			    var damage = new Damage(amount, accuracy);
			    string combatLog = null;
				for (int i = 0; i < targets.Length; ++i)
			    {
				    Character defender = targets[i] as Character;
				    // Skips entries that are not Characters, have no Sim, or are dead. For
				    // example, from [dead Character, living Character] only the second is damaged.
				    if (defender != null && defender.Sim != null && !defender.IsDead)
				    {
					    // Params is evaluated again for each defender that is damaged.
					    defender.ApplyDamage(damage, min_multi, max_multi, action, attacker, mods, Params.Evaluate(context_), combatLog);
				    }
			    }
		    }
        }
    }
}
