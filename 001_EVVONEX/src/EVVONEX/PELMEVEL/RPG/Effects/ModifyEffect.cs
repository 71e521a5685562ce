/*
 * Builds a ValueModifier from the op and the evaluated amount at each execution and adds it to the
 * modified value that "value" evaluates to. When "owner" evaluates to a sim object, its token goes
 * with the modifier, otherwise null is passed. With "var" the same modifier instance is set in the
 * context. Serialize writes only members that differ from their defaults, and Deserialize maps
 * those same names back.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "modify". Puts a modifier (add, multiply or set by "amount") on a modified
    /// value. It stays until "remove_modifier" takes it off or, with an "owner", until that sim
    /// object is removed. With a "var" the modifier is also set under that name in the running
    /// context.
    /// </summary>
    [ProtoName("modify")]
    public class ModifyEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@value", Parse.As.Type)]
        public Expression Value;

        /// <summary>
        /// Add is the default both here and in Serialize, so data that omits "Op" loads as Add.
        /// </summary>
        [ProtoSchema("@op", Parse.As.Type)]
        public ValueModifier.Ops Op = ValueModifier.Ops.Add;

        [ProtoSchema("@amount", Parse.As.Type)]
        public Expression Amount;

        [ProtoSchema("@owner", Parse.As.Type)]
        public Expression Owner;

        [ProtoSchema("@var", Parse.As.Type)]
        public string Var;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Value != null) serializer_.SerializeMember("Value", Value);
            // Op is written only when it is not Add; loading then relies on the initializer above
            // to restore Add.
            if (Op != ValueModifier.Ops.Add) serializer_.SerializeMember("Op", Op);
            if (Amount != null) serializer_.SerializeMember("Amount", Amount);
            if (Owner != null) serializer_.SerializeMember("Owner", Owner);
            if (Var != null) serializer_.SerializeMember("Var", Var);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Value": Value = (Expression)value_; break;
                case "Op": Op = (ValueModifier.Ops)value_; break;
                case "Amount": Amount = (Expression)value_; break;
                case "Owner": Owner = (Expression)value_; break;
                case "Var": Var = (string)value_; break;
                // Names not handled here go to the base so Effect's own members still load.
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // Amount is evaluated once, here, so the modifier holds that number and not the
            // expression.
            var modifier = new ValueModifier(Op, Amount.EvaluateAs<FixedPointNumber>(context_));
            var owner = Owner.EvaluateAs<SimObject>(context_);
            Value.EvaluateAs<IModifiedValue>(context_).Modifiers.Add(modifier, owner != null ? owner.Token : null);
            // Setting the name lets later effects running in this same context reach this exact
            // modifier.
            if (Var != null)
                ((Context)context_).Set(Var, modifier);
        }
    }
}
