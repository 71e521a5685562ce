using System;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "var". Sets a name in the running context to a value, for the effects that
    /// follow it in the same scope. It needs a Context to write into.
    /// </summary>
    [ProtoName("var")]
    public class VarEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@name", Parse.As.Type)]
        public string Name;

        [ProtoSchema("@value", Parse.As.Type)]
        public Expression Value;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Name != null) serializer_.SerializeMember("Name", Name);
            if (Value != null) serializer_.SerializeMember("Value", Value);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Name": Name = (string)value_; break;
                case "Value": Value = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var context = context_ as Context;
            if (context == null) throw new InvalidOperationException("var '" + Name + "' needs a Context to set it in");
            context.Set(Name, Value.Evaluate(context_));
        }
    }
}
