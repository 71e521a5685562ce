/*
 * Holds a named formation, a name plus an array of FVector3 coordinates, and exposes it to the
 * serializer and to scripts. Serialize writes the base members first and then each non-null field
 * under its field name. Deserialize sends each named member back to its field, or to the base when
 * the name is unknown. The three script methods answer "name" and "coordinates" directly and pass
 * any other key to the inspectable wrapper of the coordinates array.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.BFScript;
using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData
{
    public class ProtoFormation : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable 
    {
        [ProtoSchema("name", Parse.As.Type)]
        public string Name;

        [ProtoSchema("coordinates", Parse.As.Type)]
        public FVector3[] Coordinates;

        /// <summary>
        /// Constant 0; Deserialize ignores version_, so every stored formation is read the same
        /// way.
        /// </summary>
        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // A null field is left out of the output entirely rather than written as null.
            if (Name != null)
                serializer_.SerializeMember("Name", Name, null, false);
            if (Coordinates != null)
                serializer_.SerializeMember("Coordinates", Coordinates, null, false);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            // Member names here must match the strings written by Serialize ("Name",
            // "Coordinates"), not the lowercase schema keys; unmatched names fall through to the
            // base so inherited members still load.
            switch (member_)
            {
                case "Name":
                    // These direct casts throw InvalidCastException if the deserializer supplies a
                    // value of another type.
                    Name = (string)value_;
                    break;
                case "Coordinates":
                    Coordinates = (FVector3[])value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        /**
         * Script interface.
         */
        public new object ScriptGet(object key_)
        {
            // Because the class lists IScriptInspectable itself, interface calls reach these new
            // methods rather than the hidden base ones. A null key reaches default; other keys are
            // compared by their ToString text.
            switch (key_ != null ? key_.ToString() : null)
            {
                case "coordinates":
                    return Coordinates;
                case "name":
                    return Name;
                default:
                    // Other keys are looked up on whatever AsScriptInspectable returns for
                    // Coordinates; a null wrapper yields null through ?..
                    return Coordinates.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        public new bool ScriptIsSet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "coordinates":
                    // Both field keys report true even when the field holds null.
                    return true;
                case "name":
                    return true;
                default:
                    return Coordinates != null ? Coordinates.AsScriptInspectable().ScriptIsSet(key_) : false;
            }
        }

        public new bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "coordinates":
                    result_ = Coordinates;
                    return true;
                case "name":
                    result_ = Name;
                    return true;
                default:
                    // Mirrors ScriptGet: forward to the coordinates wrapper if there is one, else
                    // report not found with a null result.
                    var _scriptInspected = Coordinates.AsScriptInspectable();
                    if (_scriptInspected != null)
                        return _scriptInspected.ScriptTryGet(key_, out result_);
                    result_ = null;
                    return false;
            }
        }
    }
}
