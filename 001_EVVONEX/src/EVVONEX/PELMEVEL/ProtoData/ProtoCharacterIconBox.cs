/*
 * Describes a character icon control, registered under the element name "character", that adds
 * eight Expression fields to what ProtoControl carries. Each field is filled from the "@"
 * attribute named in its ProtoSchema. Serialize writes it under its C# field name, and Deserialize
 * restores it under that same name. Script code reads it under the attribute name without the "@".
 * ScriptGet, ScriptIsSet and ScriptTryGet share one key table that also covers inherited members,
 * so a key added to one switch must be added to the other two. Unknown keys throw in ScriptGet but
 * only return false in the other two.
 */
using System;
using System.Runtime.CompilerServices;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using UnityEngine;
using EVVONEX.PELMEVEL;
namespace EVVONEX.PELMEVEL.ProtoData
{
    /// <summary>
    /// Because the class lists IBFSerializable, IBFSerializablePackageID and IScriptInspectable
    /// itself, calls through those interfaces reach the matching public members declared below. A
    /// call through a ProtoControl-typed reference binds to the base members that the `new` methods
    /// hide.
    /// </summary>
    [ProtoName(new string[] { "character" })]
    public class ProtoCharacterIconBox : ProtoControl, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        // Read from the "@data" attribute, serialized as "Data" and exposed to script as "data";
        // every field here uses its attribute name without "@" as its script key.
        [ProtoSchema("@data", Parse.As.Type)]
        public Expression Data;
        
        [ProtoSchema("@level", Parse.As.Type)]
        public Expression Level;
        
        // Names diverge on this field: the schema attribute is "@ascension_level" and the script
        // key is "ascension_level", but the member and its serialized name are "PromotionStage".
        [ProtoSchema("@ascension_level", Parse.As.Type)]
        public Expression PromotionStage;
        
        [ProtoSchema("@epic_stage", Parse.As.Type)]
        public Expression EpicStage;
        
        [ProtoSchema("@blessing_level", Parse.As.Type)]
        public Expression BlessingLevel;
        
        // Script key "stars" returns this field and its serialized name is "Tier"; MaxTier below
        // pairs "@max_stars" and "max_stars" with "MaxTier" in the same way.
        [ProtoSchema("@stars", Parse.As.Type)]
        public Expression Tier;
        
        [ProtoSchema("@max_stars", Parse.As.Type)]
        public Expression MaxTier;
        
        [ProtoSchema("@info", Parse.As.Type)]
        public Expression Info;


        public ProtoCharacterIconBox()
        {
        }


        // Always 0; this class reads no version when deserializing and only forwards version_ to
        // the base.
        public byte VERSION
        {
            get
            {
                return 0;
            }
        }


        // Explicit interface member returning null, so it is reachable only through an
        // IBFSerializablePackageID reference, not on the class itself.
        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        // Writes the base members first, then each of the eight fields that is non-null, under its
        // C# name. A null field writes nothing, so after a round trip it keeps the default null of
        // a fresh instance, since these fields have no initializer.
        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (this.Data != null)
            {
                serializer_.SerializeMember("Data", this.Data, null, false);
            }
            if (this.Level != null)
            {
                serializer_.SerializeMember("Level", this.Level, null, false);
            }
            if (this.PromotionStage != null)
            {
                serializer_.SerializeMember("PromotionStage", this.PromotionStage, null, false);
            }
            if (this.EpicStage != null)
            {
                serializer_.SerializeMember("EpicStage", this.EpicStage, null, false);
            }
            if (this.BlessingLevel != null)
            {
                serializer_.SerializeMember("BlessingLevel", this.BlessingLevel, null, false);
            }
            if (this.Tier != null)
            {
                serializer_.SerializeMember("Tier", this.Tier, null, false);
            }
            if (this.MaxTier != null)
            {
                serializer_.SerializeMember("MaxTier", this.MaxTier, null, false);
            }
            if (this.Info != null)
            {
                serializer_.SerializeMember("Info", this.Info, null, false);
            }
        }


        // Routes each stored member back by the name Serialize wrote it under; every other name,
        // including all base members, goes to base.Deserialize. A null value_ sets the field to
        // null, and a value_ that is not an Expression makes the cast throw InvalidCastException.
        public new void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Data":
                this.Data = (Expression)value_;
                break;

                case "Level":
                this.Level = (Expression)value_;
                break;

                case "PromotionStage":
                this.PromotionStage = (Expression)value_;
                break;

                case "EpicStage":
                this.EpicStage = (Expression)value_;
                break;

                case "BlessingLevel":
                this.BlessingLevel = (Expression)value_;
                break;

                case "Tier":
                this.Tier = (Expression)value_;
                break;

                case "MaxTier":
                this.MaxTier = (Expression)value_;
                break;

                case "Info":
                this.Info = (Expression)value_;
                break;

                default:
                base.Deserialize(version_, member_, value_);
                break;
            }
        }


        // Compares the key's ToString text, so a non-string key whose text is "level" also
        // matches. A null key gives null text, which matches no case and reaches the throw. For
        // example, ScriptGet("stars") returns Tier, ScriptGet("foo") throws ArgumentException with
        // message "foo", and ScriptGet(null) throws with message "<null>".
        public new object ScriptGet(object key_)
        {
            string text = (key_ != null) ? key_.ToString() : null;
            switch (text)
            {
                case "anchor":
                return this.Anchor;

                case "ascension_level":
                return this.PromotionStage;

                case "aspect_ratio":
                return this.AspectRatio;

                case "blessing_level":
                return this.BlessingLevel;

                case "click_sound":
                return this.ClickSound;

                case "clip_children":
                return this.ClipChildren;

                case "control_name":
                return this.ControlName;

                // The key "controls" returns the inherited Children member, and "effects" below
                // returns NamedEffects; these script keys do not follow the member names.
                case "controls":
                return this.Children;

                case "data":
                return this.Data;

                case "effects":
                return this.NamedEffects;

                case "enabled":
                return this.Enabled;

                case "epic_stage":
                return this.EpicStage;

                case "exclude_if":
                return this.ExcludeIf;

                case "height":
                return this.Height;

                case "hot_zone_scale":
                return this.HotZoneScale;

                case "include_if":
                return this.IncludeIf;

                case "info":
                return this.Info;

                // Likewise "init" returns InitEffects and "on_click" returns ClickEffects.
                case "init":
                return this.InitEffects;

                case "interactive":
                return this.Interactive;

                case "left":
                return this.Left;

                case "level":
                return this.Level;

                case "max_height":
                return this.MaxHeight;

                case "max_size":
                return this.MaxSize;

                case "max_stars":
                return this.MaxTier;

                case "max_width":
                return this.MaxWidth;

                case "min_height":
                return this.MinHeight;

                case "min_size":
                return this.MinSize;

                case "min_width":
                return this.MinWidth;

                case "name":
                return this.Name;

                case "on_click":
                return this.ClickEffects;

                case "opacity":
                return this.Opacity;

                case "pivot":
                return this.Pivot;

                case "position":
                return this.Position;

                case "prefab":
                return this.Prefab;

                case "rotation":
                return this.Rotation;

                case "scale":
                return this.Scale;

                case "size":
                return this.Size;

                case "stars":
                return this.Tier;

                case "style":
                return this.Style;

                case "tooltip":
                return this.ToolTip;

                case "top":
                return this.Top;

                case "visible":
                return this.Visible;

                case "width":
                return this.Width;

                case "z_order":
                return this.ZOrder;
            }
            // Unlike ScriptTryGet, a missing key is an error here, so a caller unsure of a key
            // should use ScriptTryGet or check ScriptIsSet first.
            throw new ArgumentException((key_ != null) ? key_.ToString() : "<null>");
        }


        // Reports whether the key is one this class knows, not whether its value is non-null.
        // "data" gives true even when Data is null, while any key outside the table, or a null
        // key, gives false.
        public new bool ScriptIsSet(object key_)
        {
            string text = (key_ != null) ? key_.ToString() : null;
            switch (text)
            {
                case "anchor":
                case "ascension_level":
                case "aspect_ratio":
                case "blessing_level":
                case "click_sound":
                case "clip_children":
                case "control_name":
                case "controls":
                case "data":
                case "effects":
                case "enabled":
                case "epic_stage":
                case "exclude_if":
                case "height":
                case "hot_zone_scale":
                case "include_if":
                case "info":
                case "init":
                case "interactive":
                case "left":
                case "level":
                case "max_height":
                case "max_size":
                case "max_stars":
                case "max_width":
                case "min_height":
                case "min_size":
                case "min_width":
                case "name":
                case "on_click":
                case "opacity":
                case "pivot":
                case "position":
                case "prefab":
                case "rotation":
                case "scale":
                case "size":
                case "stars":
                case "style":
                case "tooltip":
                case "top":
                case "visible":
                case "width":
                case "z_order":
				return true;
            }
            return false;
        }


        // Same key table as ScriptGet, but a null or unknown key sets result_ to null and returns
        // false instead of throwing; a known key returns true even when the value it yields is
        // null.
        public new bool ScriptTryGet(object key_, out object result_)
        {
            string text = (key_ != null) ? key_.ToString() : null;
            switch (text)
            {
                case "anchor":
                result_ = this.Anchor;
                return true;

                case "ascension_level":
                result_ = this.PromotionStage;
                return true;

                case "aspect_ratio":
                result_ = this.AspectRatio;
                return true;

                case "blessing_level":
                result_ = this.BlessingLevel;
                return true;

                case "click_sound":
                result_ = this.ClickSound;
                return true;

                case "clip_children":
                result_ = this.ClipChildren;
                return true;

                case "control_name":
                result_ = this.ControlName;
                return true;

                case "controls":
                result_ = this.Children;
                return true;

                case "data":
                result_ = this.Data;
                return true;

                case "effects":
                result_ = this.NamedEffects;
                return true;

                case "enabled":
                result_ = this.Enabled;
                return true;

                case "epic_stage":
                result_ = this.EpicStage;
                return true;

                case "exclude_if":
                result_ = this.ExcludeIf;
                return true;

                case "height":
                result_ = this.Height;
                return true;

                case "hot_zone_scale":
                result_ = this.HotZoneScale;
                return true;

                case "include_if":
                result_ = this.IncludeIf;
                return true;

                case "info":
                result_ = this.Info;
                return true;

                case "init":
                result_ = this.InitEffects;
                return true;

                case "interactive":
                result_ = this.Interactive;
                return true;

                case "left":
                result_ = this.Left;
                return true;

                case "level":
                result_ = this.Level;
                return true;

                case "max_height":
                result_ = this.MaxHeight;
                return true;

                case "max_size":
                result_ = this.MaxSize;
                return true;

                case "max_stars":
                result_ = this.MaxTier;
                return true;

                case "max_width":
                result_ = this.MaxWidth;
                return true;

                case "min_height":
                result_ = this.MinHeight;
                return true;

                case "min_size":
                result_ = this.MinSize;
                return true;

                case "min_width":
                result_ = this.MinWidth;
                return true;

                case "name":
                result_ = this.Name;
                return true;

                case "on_click":
                result_ = this.ClickEffects;
                return true;

                case "opacity":
                result_ = this.Opacity;
                return true;

                case "pivot":
                result_ = this.Pivot;
                return true;

                case "position":
                result_ = this.Position;
                return true;

                case "prefab":
                result_ = this.Prefab;
                return true;

                case "rotation":
                result_ = this.Rotation;
                return true;

                case "scale":
                result_ = this.Scale;
                return true;

                case "size":
                result_ = this.Size;
                return true;

                case "stars":
                result_ = this.Tier;
                return true;

                case "style":
                result_ = this.Style;
                return true;

                case "tooltip":
                result_ = this.ToolTip;
                return true;

                case "top":
                result_ = this.Top;
                return true;

                case "visible":
                result_ = this.Visible;
                return true;

                case "width":
                result_ = this.Width;
                return true;

                case "z_order":
                result_ = this.ZOrder;
                return true;
            }
            // An out parameter must be assigned on every path, so the miss case sets it to null
            // before returning false.
            result_ = null;
            return false;
        }
    }
}
