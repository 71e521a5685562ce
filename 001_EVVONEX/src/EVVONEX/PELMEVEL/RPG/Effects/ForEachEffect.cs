using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "foreach". Runs the effects once per item of "in", with the item under the
    /// name "var" and its position under "index". A null "in" runs nothing.
    /// </summary>
    [ProtoName("foreach")]
    public class ForEachEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@in", Parse.As.Type)]
        public Expression In;

        [ProtoSchema("@var", Parse.As.Type)]
        public string Var = "item";

        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (In != null) serializer_.SerializeMember("In", In);
            if (Var != null) serializer_.SerializeMember("Var", Var);
            if (Effects != null) serializer_.SerializeMember("Effects", Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "In": In = (Expression)value_; break;
                case "Var": Var = (string)value_; break;
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The items are taken once, so effects that change the collection do not change the
            // loop.
            var items = In.EvaluateAsArray<object>(context_);
            for (int i = 0; items != null && i < items.Length; ++i)
            {
                Effects.ExecuteAll(context_.With(Var, items[i], "index", i));
            }
        }
    }
}
