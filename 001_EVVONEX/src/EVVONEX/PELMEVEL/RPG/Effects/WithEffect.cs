/*
 * Runs the "with" script effect: every attribute is evaluated against the caller's context and
 * stored under its name in a new child context, then the child effects run there at once. Params
 * and Effects are serialized only when set, under the names Deserialize matches.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "with". Evaluates its attributes once, in the outer context, and runs the
    /// effects with those names set in front of it.
    /// </summary>
    [ProtoName("with")]
    public class WithEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Params != null) serializer_.SerializeMember("Params", Params);
            if (Effects != null) serializer_.SerializeMember("Effects", Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The child context wraps the caller's, so names not set here still resolve outward,
            // and these names do not leak into the caller's context.
            var context = new Context(context_);
            if (Params != null)
            {
                // Values are evaluated in the outer context, not the new one, so an attribute
                // cannot refer to another attribute of the same "with".
                foreach (var param in Params) context.Set(param.Key, param.Value.Evaluate(context_));
            }
            // ExecuteAll runs the effects now, inside this call, unlike the QueueAll used by the
            // UX effects.
            Effects.ExecuteAll(context);
        }
    }
}
