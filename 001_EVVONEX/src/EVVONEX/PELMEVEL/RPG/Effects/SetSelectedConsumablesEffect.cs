/*
 * Replaces the player's selected consumables. Execute evaluates @consumables as a list of names
 * and writes it to the player's "selected_consumables" through ScriptSet.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "set_selected_consumables". Sets the "selected_consumables" value of the
    /// context's "player": the names of the consumables taken into the next dungeon run.
    /// </summary>
    [ProtoName("set_selected_consumables")]
    public class SetSelectedConsumablesEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Expected to yield a List&lt;string&gt;; the names are stored as given, and nothing here
        /// checks that they exist.
        /// </summary>
        [ProtoSchema("@consumables", Parse.As.Type)]
        public Expression Consumables;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Consumables != null) serializer_.SerializeMember("Consumables", Consumables);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Consumables": Consumables = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // A null result becomes an empty list, so a null result clears the selection instead
            // of storing null.
            var consumables = Consumables.EvaluateAs<List<string>>(context_) ?? new List<string>();
            // The list object itself is handed to ScriptSet. A false return, meaning no settable
            // value, throws InvalidOperationException.
            if (!context_.ScriptGetAs<Player>("player").ScriptSet("selected_consumables", consumables))
                throw new InvalidOperationException("player has no settable selected_consumables");
        }
    }
}
