/*
 * Sets one player flag through the scripting interface. Execute evaluates @value as a bool and
 * writes it to the player's "consumable_warning" through ScriptSet.
 */
using System;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "set_consumable_warning". Sets the "consumable_warning" value of the context's
    /// "player", which says whether to warn before a dungeon run without consumables.
    /// </summary>
    [ProtoName("set_consumable_warning")]
    public class SetConsumableWarningEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Evaluated as a bool at execution; the flag takes whatever value it yields.
        /// </summary>
        [ProtoSchema("@value", Parse.As.Type)]
        public Expression Value;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Value != null) serializer_.SerializeMember("Value", Value);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Value": Value = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // ScriptSet reports success as a bool. A false result throws, so a player object
            // without a settable consumable_warning fails loudly instead of ignoring the effect.
            if (!context_.ScriptGetAs<Player>("player").ScriptSet("consumable_warning", Value.EvaluateAs<bool>(context_)))
                throw new InvalidOperationException("player has no settable consumable_warning");
        }
    }
}
