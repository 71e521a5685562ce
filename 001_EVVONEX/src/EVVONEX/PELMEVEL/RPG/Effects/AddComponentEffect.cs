using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "add_component". Instantiates a proto as a component of a target sim object
    /// (the context's "target" when none is given), with the other attributes as its params.
    /// </summary>
    [ProtoName("add_component")]
    public class AddComponentEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@component", Parse.As.Type)]
        public Expression Component;

        [ProtoSchema("@target", Parse.As.Type)]
        public Expression Target;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Component != null) serializer_.SerializeMember("Component", Component);
            if (Target != null) serializer_.SerializeMember("Target", Target);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Component": Component = (Expression)value_; break;
                case "Target": Target = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var target = Target.EvaluateAs<SimObject>(context_) ?? context_.ScriptGetAs<SimObject>("target");
            // Instantiated as a child, then moved to the components, as the proto's own components are.
            var component = Component.EvaluateAs<ProtoSimObject>(context_).Instantiate(target, target.Sim, Params.Evaluate(context_));
            if (component != null && target.Children.Remove(component))
                target.Components.Add(component);
        }
    }
}
