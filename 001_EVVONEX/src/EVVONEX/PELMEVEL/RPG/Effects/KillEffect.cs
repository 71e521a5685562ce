/*
 * Kills or removes each object that the "@target" expression yields. A character with a Health
 * value takes damage equal to its current health through ApplyDamage, with the context's "action"
 * passed along. Anything else is removed from the sim directly.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "kill". A target character takes its whole health as plain damage, so it
    /// dies as from a hit ("died", "character_died"); any other target leaves the simulation.
    /// </summary>
    [ProtoName("kill")]
    public class KillEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@target", Parse.As.Type)]
        public Expression Target;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Target != null) serializer_.SerializeMember("Target", Target);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Target": Target = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var targets = Target.EvaluateAsArray<SimObject>(context_);
            // A null target array is skipped, so the effect then does nothing.
            for (int i = 0; targets != null && i < targets.Length; ++i)
            {
                var character = targets[i] as Character;
                // A character without Health is removed like a non-character. Otherwise the damage
                // equals the current health, e.g. health 37 gives Damage(37), with both
                // FixedPointNumber arguments at One; a health value that does not cast gives
                // Damage(0).
                if (character == null || character.Health == null)
                    targets[i].RemoveFromSim();
                else
                    character.ApplyDamage(new Damage(character.Health.Get().CastOrDefault(FixedPointNumber.Zero)), FixedPointNumber.One, FixedPointNumber.One,
                        context_.ScriptGetAs<Action>("action"), null, Damage.Modifiers.None, null, null);
            }
        }
    }
}
