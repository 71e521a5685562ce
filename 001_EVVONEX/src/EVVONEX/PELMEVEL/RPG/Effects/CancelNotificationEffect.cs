/*
 * Script effect that cancels a local notification identified by a string key, after the base
 * effect's own execution has run. Key is bound to the @key schema attribute and is serialized by
 * name after the base Effect members.
 */
using System;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("cancel_notification")]
    public class CancelNotificationEffect : EVVONEX.PELMEVEL.ProtoData.Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@key", Parse.As.Type)]
        public string Key;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            // A null Key writes nothing, so after a round trip the field stays null.
            if (Key != null)
                serializer_.SerializeMember("Key", Key);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Key":
                    this.Key = (string)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // This runs only after base.Execute has finished, and passes Key exactly as it was
            // read, even when it is null.
            Hammer.Hammer.CancelLocalNotification(Key);
        }
    }
}
