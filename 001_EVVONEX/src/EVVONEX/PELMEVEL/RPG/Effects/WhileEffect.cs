using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "while". Runs the effects again and again as long as the test holds,
    /// testing before each round.
    /// </summary>
    [ProtoName("while")]
    public class WhileEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@test", Parse.As.Type)]
        public Expression Test;

        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Test != null) serializer_.SerializeMember("Test", Test);
            if (Effects != null) serializer_.SerializeMember("Effects", Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Test": Test = (Expression)value_; break;
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            while (Test.EvaluateAs<bool>(context_))
            {
                Effects.ExecuteAll(context_);
            }
        }
    }
}
