/*
 * Holds a name-keyed map of sim object prototypes, writes and reads it through the member
 * serializer, and exposes it to script lookups. Serialize writes the base members and then the map
 * when present, while Deserialize takes the map by member name and passes any other member to the
 * base. The script methods answer the key "proto_sim_objects" with the map itself and forward
 * every other key to the map's script view.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace EVVONEX.PELMEVEL.RPG
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ProtoSimObjectCollection : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        [ProtoSchema(@".*", ProtoData.Parse.As.Type)]
        public Dictionary<string, ProtoSimObject> ProtoSimObjects;

        string IBFSerializablePackageID.PackageID => null;

        public byte VERSION => 0;

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            // A null map is not written, so reading that data back never calls Deserialize for it
            // and the field stays null.
            if (ProtoSimObjects != null)
                serializer_.SerializeMember(nameof(ProtoSimObjects), ProtoSimObjects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(ProtoSimObjects):
                    // The value must already be this exact dictionary type, or the cast throws
                    // InvalidCastException.
                    ProtoSimObjects = (Dictionary<string, ProtoSimObject>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public object ScriptGet(object key_)
        {
            // A null key yields null here and falls to the default branch.
            switch (key_?.ToString())
            {
                case @"proto_sim_objects":
                    return ProtoSimObjects;
                default:
                    return ProtoSimObjects.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        public bool ScriptIsSet(object key_)
        {
            switch (key_?.ToString())
            {
                case @"proto_sim_objects":
                    // Reported as set even while the map is null.
                    return true;
                default:
                    // A null map answers false without asking the map.
                    return ProtoSimObjects != null && ProtoSimObjects.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case @"proto_sim_objects":
                    result_ = ProtoSimObjects;
                    return true;
                default:
                    var inspectable = ProtoSimObjects.AsScriptInspectable();
                    if (inspectable != null)
                        return inspectable.ScriptTryGet(key_, out result_);

                    // With no script view to ask, the lookup fails with a null result.
                    result_ = null;
                    return false;
            }
        }

        public override string ToString() => ProtoSimObjects != null ? ProtoSimObjects.Print() : @"{}";
    }
}
