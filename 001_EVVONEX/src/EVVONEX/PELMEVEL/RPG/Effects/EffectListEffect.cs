using System.Collections.Generic;

using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// An effect over a list of child effects (sequence, serial, parallel, async, sync, immediate): the list and its
    /// serialization; each kind says how the list runs.
    /// </summary>
    public abstract class EffectListEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Effects != null) serializer_.SerializeMember("Effects", Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }
    }
}
