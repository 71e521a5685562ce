/*
 * Describes one rune slot through names, two icon strings, two BFColor values, a ProtoUX and a
 * dictionary of Expression values, as a proto object that serializes by member name and answers
 * scripts by key. Serialize writes the base members first, then each field here that is not null
 * or default; Deserialize reads the same names and passes any other name to the base class. Script
 * access covers only the nine fields declared here: ScriptGet throws for any other key, while
 * ScriptIsSet and ScriptTryGet return false instead.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG
{
    /// <summary>
    /// Unlike RuneRarity, the script methods here are not marked new, expose no inherited members
    /// and have no fallback object.
    /// </summary>
    public class RuneSlot : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        [ProtoName()]
        public string Name;

        [ProtoSchema("@friendly_name", Parse.As.Type)]
        public LocalizedString FriendlyName;

        [ProtoSchema("@description", Parse.As.Type)]
        public LocalizedString Description;

        [ProtoSchema("@icon", Parse.As.Type)]
        public string Icon;

        [ProtoSchema("@slot_icon", Parse.As.Type)]
        public string SlotIcon;

        [ProtoSchema("@color", Parse.As.Type)]
        public BFColor Color;

        [ProtoSchema("@fx_color", Parse.As.Type)]
        public BFColor FXColor;

        [ProtoSchema("@doober", Parse.As.Type)]
        public ProtoUX Doober;

        /// <summary>
        /// Serialized as one member and cast back on load to exactly Dictionary&lt;string,
        /// Expression&gt;; ScriptGet hands back the dictionary itself under "params".
        /// </summary>
        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION
        {
            get
            {
                return 0;
            }
        }

        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Name != null)
            {
                serializer_.SerializeMember("Name", Name);
            }
            if (FriendlyName != null)
            {
                serializer_.SerializeMember("FriendlyName", FriendlyName);
            }
            if (Description != null)
            {
                serializer_.SerializeMember("Description", Description);
            }
            if (Icon != null)
            {
                serializer_.SerializeMember("Icon", Icon);
            }
            if (SlotIcon != null)
            {
                serializer_.SerializeMember("SlotIcon", SlotIcon);
            }
            // Colors are compared with default(BFColor) instead of null, so a color equal to the
            // default is not written and reloads as that same default.
            if (Color != default(BFColor))
            {
                serializer_.SerializeMember("Color", Color);
            }
            if (FXColor != default(BFColor))
            {
                serializer_.SerializeMember("FXColor", FXColor);
            }
            if (Doober != null)
            {
                serializer_.SerializeMember("Doober", Doober);
            }
            if (Params != null)
            {
                serializer_.SerializeMember("Params", Params);
            }
        }

        /// <summary>
        /// The version byte goes only to the base class; none of these cases depends on it.
        /// </summary>
        public new void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Name":
                {
                    Name = (string)value_;
                    return;
                }
                case "FriendlyName":
                {
                    FriendlyName = (LocalizedString)value_;
                    return;
                }
                case "Description":
                {
                    Description = (LocalizedString)value_;
                    return;
                }
                case "Icon":
                {
                    Icon = (string)value_;
                    return;
                }
                case "SlotIcon":
                {
                    SlotIcon = (string)value_;
                    return;
                }
                case "Color":
                {
                    Color = (BFColor)value_;
                    return;
                }
                case "FXColor":
                {
                    FXColor = (BFColor)value_;
                    return;
                }
                case "Doober":
                {
                    Doober = (ProtoUX)value_;
                    return;
                }
                case "Params":
                {
                    Params = (Dictionary<string, Expression>)value_;
                    return;
                }
                default:
                {
                    base.Deserialize(version_, member_, value_);
                    return;
                }
            }
        }

        /// <summary>
        /// Unknown keys and a null key throw ArgumentException whose message is the key text or
        /// "&lt;null&gt;", so callers that may pass other keys should check with ScriptIsSet or use
        /// ScriptTryGet.
        /// </summary>
        public object ScriptGet(object key_)
        {
            string str = key_ != null ? key_.ToString() : null;
            switch (str)
            {
                case "color":
                {
                    return Color;
                }
                case "description":
                {
                    return Description;
                }
                case "doober":
                {
                    return Doober;
                }
                case "friendly_name":
                {
                    return FriendlyName;
                }
                case "fx_color":
                {
                    return FXColor;
                }
                case "icon":
                {
                    return Icon;
                }
                case "name":
                {
                    return Name;
                }
                case "params":
                {
                    return Params;
                }
                case "slot_icon":
                {
                    return SlotIcon;
                }
            }
            throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
        }

        /// <summary>
        /// Returns true for each of the nine listed keys whatever the field holds, including null,
        /// and false for null and unknown keys.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            string str = key_ != null ? key_.ToString() : null;
            if (str == null)
            {
                return false;
            }
            switch (str)
            {
                case "color":
                case "description":
                case "doober":
                case "friendly_name":
                case "fx_color":
                case "icon":
                case "name":
                case "params":
                case "slot_icon":
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirrors ScriptGet without throwing: a miss sets result_ to null and returns false, while
        /// a hit returns true even when the field is null, so a null result_ alone does not tell a
        /// null field from a missing key.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            string str = key_ != null ? key_.ToString() : null;
            if (str == null)
            {
                result_ = null;
                return false;
            }
            switch (str)
            {
                case "color":
                {
                    result_ = Color;
                    return true;
                }
                case "description":
                {
                    result_ = Description;
                    return true;
                }
                case "doober":
                {
                    result_ = Doober;
                    return true;
                }
                case "friendly_name":
                {
                    result_ = FriendlyName;
                    return true;
                }
                case "fx_color":
                {
                    result_ = FXColor;
                    return true;
                }
                case "icon":
                {
                    result_ = Icon;
                    return true;
                }
                case "name":
                {
                    result_ = Name;
                    return true;
                }
                case "params":
                {
                    result_ = Params;
                    return true;
                }
                case "slot_icon":
                {
                    result_ = SlotIcon;
                    return true;
                }
            }
            result_ = null;
            return false;
        }
    }
}
