using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "add_ability". Gives a target sim object (the context's "target" when none is
    /// given) a new ability of the given proto, which goes through the ability's own add rules
    /// (stacking, requirements). The running "action", if any, is its instigator.
    /// </summary>
    [ProtoName("add_ability")]
    public class AddAbilityEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@ability", Parse.As.Type)]
        public Expression Ability;

        [ProtoSchema("@target", Parse.As.Type)]
        public Expression Target;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Ability != null) serializer_.SerializeMember("Ability", Ability);
            if (Target != null) serializer_.SerializeMember("Target", Target);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Ability": Ability = (Expression)value_; break;
                case "Target": Target = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var target = Target.EvaluateAs<SimObject>(context_) ?? context_.ScriptGetAs<SimObject>("target");
            new Ability(Ability.EvaluateAs<ProtoAbility>(context_), target, Params.Evaluate(context_)).Add(context_.ScriptGetAs<Action>("action"));
        }
    }
}
