/*
 * Detaches a modifier. Execute evaluates @value to a modified value and @modifier to a modifier,
 * then removes the modifier from the value's Modifiers.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "remove_modifier". Takes a modifier put on by "modify" off a modified value.
    /// </summary>
    [ProtoName("remove_modifier")]
    public class RemoveModifierEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Must evaluate to an IModifiedValue; the result is used only for its Modifiers
        /// collection.
        /// </summary>
        [ProtoSchema("@value", Parse.As.Type)]
        public Expression Value;

        [ProtoSchema("@modifier", Parse.As.Type)]
        public Expression Modifier;

        /// <summary>
        /// Deserialize reads every member the same way, whatever version_ it receives.
        /// </summary>
        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Value != null) serializer_.SerializeMember("Value", Value);
            if (Modifier != null) serializer_.SerializeMember("Modifier", Modifier);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Value": Value = (Expression)value_; break;
                case "Modifier": Modifier = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // Removal is decided by that collection's Remove, so @modifier has to evaluate to the
            // object it holds, or to one it counts as equal, for anything to change.
            Value.EvaluateAs<IModifiedValue>(context_).Modifiers.Remove(Modifier.EvaluateAs<IModifier>(context_));
        }
    }
}
