/*
 * Invokes a ProtoEffect chosen by the "@effect" expression and passes the remaining attributes as
 * arguments. Each attribute expression is evaluated in the current context before the call, and
 * the ProtoEffect then runs in that same context. Serialize and Deserialize keep the member names
 * ProtoEffect and Params in step.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "custom". Runs a named effect list (a ProtoEffect, e.g. one of a proto's
    /// named effects) with the other attributes, evaluated, as its parameters.
    /// </summary>
    [ProtoName("custom")]
    public class CustomEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@effect", Parse.As.Type)]
        public Expression ProtoEffect;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (ProtoEffect != null) serializer_.SerializeMember("ProtoEffect", ProtoEffect);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "ProtoEffect": ProtoEffect = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // Arguments are packed as a flat name/value sequence in the dictionary's enumeration
            // order: attributes a = 1 and b = "x" become ["a", 1, "b", "x"]. With no Params the
            // array is empty.
            var args = new List<object>();
            if (Params != null)
            {
                foreach (var param in Params)
                {
                    args.Add(param.Key);
                    args.Add(param.Value.Evaluate(context_));
                }
            }
            // All parameters are evaluated before the "@effect" expression is evaluated and the
            // ProtoEffect it gives is run.
            ProtoEffect.EvaluateAs<RPG.ProtoEffect>(context_).Execute(context_, args.ToArray());
        }
    }
}
