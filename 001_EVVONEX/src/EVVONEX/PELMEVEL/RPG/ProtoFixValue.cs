/*
 * Exposes a fixed-point prototype value to a script layer by mapping eighteen fixed string keys
 * onto the object's members, and answers two serialization queries with constants. The three
 * lookups share one key list: ScriptGet throws on an unknown key, ScriptTryGet reports failure
 * instead, and ScriptIsSet only says whether the key is in the list. Adding or renaming a key
 * means editing all three switches in step, or they will disagree about which keys exist.
 */
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RPG
{
    [ProtoName(new string[] { "fix" })]
    public class ProtoFixValue : ProtoValue<FixedPointNumber>, EVVONEX.Core.Serialization.IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID, EVVONEX.Core.BFScript.IScriptInspectable
    {
        // A constant 0, so every instance reports the same version.
        public byte VERSION { get
            {
                return 0;
            }
        }

        // Explicit interface implementation, so it is reachable only through an
        // IBFSerializablePackageID reference, and it always yields null.
        string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        // Returns the member that matches the key. A key that matches no case throws, so callers
        // that may pass unknown keys should use ScriptTryGet.
        public object ScriptGet(object key_)
        {
            // Keys are compared by their ToString text with exact, case-sensitive string matching,
            // so any object whose text is "name" works like the string "name". A null key becomes
            // null here, matches no case and reaches the throw.
            switch (key_?.ToString())
            {
                // The "@" prefix picks different members: "@max" returns MaxAttrib, while plain
                // "max" below returns MaxChild. The same holds for "@min" and "min".
                case "@max":
                    return this.MaxAttrib;
                case "@min":
                    return this.MinAttrib;
                case "admin":
                    return this.Admin;
                case "cs_modify":
                    return this.CsModify;
                case "depends_on":
                    return this.DependsOn;
                case "friendly_description":
                    return this.FriendlyDescription;
                case "friendly_name":
                    return this.FriendlyName;
                case "icon":
                    return this.Icon;
                // The key is "lazy" but the member it reads is LazyDefault.
                case "lazy":
                    return this.LazyDefault;
                case "max":
                    return this.MaxChild;
                case "min":
                    return this.MinChild;
                case "name":
                    return this.Name;
                case "on_change":
                    return this.OnChange;
                case "params":
                    return this.Params;
                case "shop_category":
                    return this.ShopCategory;
                case "sound":
                    return this.Sound;
                case "tags":
                    return this.Tags;
                case "value":
                    return this.Value;
            }
            // The exception message is the key's text, or "<null>" for a null key.
            throw new System.ArgumentException(key_?.ToString() ?? "<null>");
        }

        // Returns true for each of the eighteen keys even when the matching member holds null. It
        // tests whether the key is known, not whether a value is present.
        public bool ScriptIsSet(object key_)
        {
            switch (key_?.ToString())
            {
                case "@max":
                    return true;
                case "@min":
                    return true;
                case "admin":
                    return true;
                case "cs_modify":
                    return true;
                case "depends_on":
                    return true;
                case "friendly_description":
                    return true;
                case "friendly_name":
                    return true;
                case "icon":
                    return true;
                case "lazy":
                    return true;
                case "max":
                    return true;
                case "min":
                    return true;
                case "name":
                    return true;
                case "on_change":
                    return true;
                case "params":
                    return true;
                case "shop_category":
                    return true;
                case "sound":
                    return true;
                case "tags":
                    return true;
                case "value":
                    return true;
            }
            return false;
        }

        // Uses the same key-to-member mapping as ScriptGet, but signals an unknown key by
        // returning false instead of throwing.
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case "@max":
                    result_ = this.MaxAttrib;
                    return true;
                case "@min":
                    result_ = this.MinAttrib;
                    return true;
                case "admin":
                    result_ = this.Admin;
                    return true;
                case "cs_modify":
                    result_ = this.CsModify;
                    return true;
                case "depends_on":
                    result_ = this.DependsOn;
                    return true;
                case "friendly_description":
                    result_ = this.FriendlyDescription;
                    return true;
                case "friendly_name":
                    result_ = this.FriendlyName;
                    return true;
                case "icon":
                    result_ = this.Icon;
                    return true;
                case "lazy":
                    result_ = this.LazyDefault;
                    return true;
                case "max":
                    result_ = this.MaxChild;
                    return true;
                case "min":
                    result_ = this.MinChild;
                    return true;
                case "name":
                    result_ = this.Name;
                    return true;
                case "on_change":
                    result_ = this.OnChange;
                    return true;
                case "params":
                    result_ = this.Params;
                    return true;
                case "shop_category":
                    result_ = this.ShopCategory;
                    return true;
                case "sound":
                    result_ = this.Sound;
                    return true;
                case "tags":
                    result_ = this.Tags;
                    return true;
                case "value":
                    result_ = this.Value;
                    return true;
            }
            // The out parameter must be assigned on every path, so an unknown or null key yields
            // null together with false.
            result_ = null;
            return false;
        }
    }
}
