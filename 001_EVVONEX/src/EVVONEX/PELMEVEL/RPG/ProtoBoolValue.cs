/*
 * Exposes the fields of a boolean proto value to the script runtime by string key. The three
 * lookup methods share one key table: ScriptGet returns the mapped member or throws, ScriptIsSet
 * reports whether the key is in the table, and ScriptTryGet returns the member with a success flag
 * instead of throwing. Keys are compared after ToString(), so a null key matches nothing and takes
 * each method's default branch. Any key added to one switch has to be added to the other two, or
 * the methods disagree.
 */
using System;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG
{
    [ProtoName("bool")]
    public class ProtoBoolValue : ProtoValue<bool>, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        #region IBFSerializable Implementation

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }
        #endregion

        #region Scripting
        static Dictionary<string, int> bti;
        static Dictionary<string, int> btj;
        static Dictionary<string, int> btk;

        public object ScriptGet(object key_)
        {
            // Lookup is by exact, case-sensitive text. "@max" and "@min" read MaxAttrib and
            // MinAttrib, while bare "max" and "min" read MaxChild and MinChild, so the "@" prefix
            // alone selects between the two pairs.
            switch(key_?.ToString())
            {
                case "@max": return MaxAttrib;
                case "@min": return MinAttrib;
                case "admin": return Admin;
                case "cs_modify": return CsModify;
                case "depends_on": return DependsOn;
                case "friendly_description": return FriendlyDescription;
                case "friendly_name": return FriendlyName;
                case "icon": return Icon;
                case "lazy": return LazyDefault;
                case "max": return MaxChild;
                case "min": return MinChild;
                case "name": return Name;
                case "on_change": return OnChange;
                case "params": return Params;
                case "shop_category": return ShopCategory;
                case "sound": return Sound;
                case "tags": return Tags;
                case "value": return Value;
                // Unknown and null keys fail loudly here, and the message carries the key text or
                // "<null>" when key_ is null; for example, ScriptGet("color") throws
                // ArgumentException("color").
                default: throw new ArgumentException(key_?.ToString() ?? "<null>");
            }
        }

        public bool ScriptIsSet(object key_)
        {
            // Answers only whether the key is recognised: "icon" returns true even when Icon holds
            // null, so callers cannot use this to test for a stored value.
            switch(key_?.ToString())
            {
                case "@max": return true;
                case "@min": return true;
                case "admin": return true;
                case "cs_modify": return true;
                case "depends_on": return true;
                case "friendly_description": return true;
                case "friendly_name": return true;
                case "icon": return true;
                case "lazy": return true;
                case "max": return true;
                case "min": return true;
                case "name": return true;
                case "on_change": return true;
                case "params": return true;
                case "shop_category": return true;
                case "sound": return true;
                case "tags": return true;
                case "value": return true;
                default: return false;
            }
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            switch(key_?.ToString())
            {
                case "@max": result_ = MaxAttrib; return true;
                case "@min": result_ = MinAttrib; return true;
                case "admin": result_ = Admin; return true;
                case "cs_modify": result_ = CsModify; return true;
                case "depends_on": result_ = DependsOn; return true;
                case "friendly_description": result_ = FriendlyDescription; return true;
                case "friendly_name": result_ = FriendlyName; return true;
                case "icon": result_ = Icon; return true;
                case "lazy": result_ = LazyDefault; return true;
                case "max": result_ = MaxChild; return true;
                case "min": result_ = MinChild; return true;
                case "name": result_ = Name; return true;
                case "on_change": result_ = OnChange; return true;
                case "params": result_ = Params; return true;
                case "shop_category": result_ = ShopCategory; return true;
                case "sound": result_ = Sound; return true;
                case "tags": result_ = Tags; return true;
                case "value": result_ = Value; return true;
                // Unknown keys report false and set result_ to null, which is how callers tell an
                // absent key from a known key whose member is null; a known key returns true
                // regardless.
                default: result_ = null; return false;
            }
        }
        #endregion
    }
}
