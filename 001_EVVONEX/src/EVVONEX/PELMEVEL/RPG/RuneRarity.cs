/*
 * Holds one rune rarity tier as a proto object whose fields carry ProtoSchema paths, can be
 * written and read back by member name, and can be read by scripts by key. Serialize lets the base
 * class write its members first, then writes each field declared here only when it differs from
 * its default. Deserialize matches the same member names and hands any other name to the base
 * class, so both methods must keep their name strings in step. ScriptGet, ScriptIsSet and
 * ScriptTryGet share one key list that covers these fields and inherited members, and send unknown
 * keys on to the script default object.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG
{
    /// <summary>
    /// Because these interfaces are named in this class's own base list, calls made through them
    /// bind to the public members declared here, including the ones marked new, rather than to the
    /// base class versions.
    /// </summary>
    public class RuneRarity : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        [ProtoSchema("@value", Parse.As.Type)]
        public int Value;

        [ProtoSchema(".modifier_offsets@*", Parse.As.Type)]
        public Dictionary<string, int> ModifierOffsets;

        /// <summary>
        /// Deserialize casts the stored object straight back to this exact dictionary type, so a
        /// stored dictionary with any other value type fails the cast.
        /// </summary>
        [ProtoSchema(".binder_chances@*", Parse.As.Type)]
        public Dictionary<string, FixedPointNumber> BinderChances;

        [ProtoSchema("@level_max", Parse.As.Type)]
        public int LevelMax;

        [ProtoSchema("@frame_icon", Parse.As.Type)]
        public string FrameIcon;

        [ProtoSchema("@friendly_name", Parse.As.Type)]
        public LocalizedString FriendlyName;

        [ProtoSchema("@description", Parse.As.Type)]
        public LocalizedString Description;

        [ProtoSchema("stats_id", Parse.As.Type)]
        public string StatsId;

        /// <summary>
        /// Fixed at 0, and Deserialize only passes the version byte on to the base class, so no
        /// member here is read differently by version.
        /// </summary>
        public byte VERSION
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Explicit implementation, so this member is reachable only through an
        /// IBFSerializablePackageID reference, and it always gives null.
        /// </summary>
        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Hides the base Serialize with new, so a call through a base-class reference runs the
        /// base version only. Base members are written first, then these fields in a fixed order,
        /// each skipped when it is 0 or null. For example, a rarity with Value 3, LevelMax 0 and
        /// only FrameIcon set writes Value and FrameIcon after the base members, and nothing for
        /// LevelMax.
        /// </summary>
        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // Skipping zero keeps round trips exact: no "Value" member is written, Deserialize is
            // never called for it, and the field keeps its default of 0.
            if (Value != 0)
            {
                serializer_.SerializeMember("Value", Value);
            }
            if (ModifierOffsets != null)
            {
                serializer_.SerializeMember("ModifierOffsets", ModifierOffsets);
            }
            if (BinderChances != null)
            {
                serializer_.SerializeMember("BinderChances", BinderChances);
            }
            if (LevelMax != 0)
            {
                serializer_.SerializeMember("LevelMax", LevelMax);
            }
            if (FrameIcon != null)
            {
                serializer_.SerializeMember("FrameIcon", FrameIcon);
            }
            if (FriendlyName != null)
            {
                serializer_.SerializeMember("FriendlyName", FriendlyName);
            }
            if (Description != null)
            {
                serializer_.SerializeMember("Description", Description);
            }
            if (StatsId != null)
            {
                serializer_.SerializeMember("StatsId", StatsId);
            }
        }

        /// <summary>
        /// Member names must match the strings Serialize writes exactly, including case; a name
        /// with no case here goes to the base class along with the same version byte.
        /// </summary>
        public new void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Value":
                {
                    // Convert.ToInt32 accepts any convertible boxed number, so a value stored as a
                    // long or double still loads; a double is rounded to the nearest integer, a
                    // null gives 0, and a value outside int range throws OverflowException.
                    Value = Convert.ToInt32(value_);
                    return;
                }
                case "ModifierOffsets":
                {
                    // A direct cast: a null value loads as null, and an object of any other type
                    // throws InvalidCastException.
                    ModifierOffsets = (Dictionary<string, int>)value_;
                    return;
                }
                case "BinderChances":
                {
                    BinderChances = (Dictionary<string, FixedPointNumber>)value_;
                    return;
                }
                case "LevelMax":
                {
                    LevelMax = Convert.ToInt32(value_);
                    return;
                }
                case "FrameIcon":
                {
                    FrameIcon = (string)value_;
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
                case "StatsId":
                {
                    StatsId = (string)value_;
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
        /// Hides the base ScriptGet. Keys are compared by their ToString text, so a non-string key
        /// matches when its text equals one of these snake_case names. The list also returns
        /// inherited members such as Abilities, Children and ProtoID, so a key added on the base
        /// class needs a case here as well to be answered without the fallback.
        /// </summary>
        public new object ScriptGet(object key_)
        {
            // A null key becomes a null string, which matches no case in the switch and falls
            // through to the fallback below.
            string str = key_ != null ? key_.ToString() : null;
            switch (str)
            {
                case "abilities":
                {
                    return Abilities;
                }
                case "actions":
                {
                    return Actions;
                }
                case "binder_chances":
                {
                    return BinderChances;
                }
                case "child_added":
                {
                    return ChildAdded;
                }
                case "child_removed":
                {
                    return ChildRemoved;
                }
                case "children":
                {
                    return Children;
                }
                case "components":
                {
                    return Components;
                }
                case "create":
                {
                    return Create;
                }
                case "default_action_handler":
                {
                    return DefaultActionHandler;
                }
                case "description":
                {
                    return Description;
                }
                case "dispatch_parent_actions":
                {
                    return DispatchParentActions;
                }
                case "events":
                {
                    return EventHandlers;
                }
                case "frame_icon":
                {
                    return FrameIcon;
                }
                case "friendly_name":
                {
                    return FriendlyName;
                }
                case "level_max":
                {
                    // level_max and value come back boxed as int.
                    return LevelMax;
                }
                case "modifier_offsets":
                {
                    return ModifierOffsets;
                }
                case "name":
                {
                    return Name;
                }
                case "named_effects":
                {
                    return NamedEffects;
                }
                case "params":
                {
                    return Params;
                }
                case "persisted_params":
                {
                    return PersistedParams;
                }
                case "proto_id":
                {
                    return ProtoID;
                }
                case "proto_values":
                {
                    return ProtoValues;
                }
                case "remove":
                {
                    return Remove;
                }
                case "requirements":
                {
                    return Requirements;
                }
                case "script_name":
                {
                    return ScriptName;
                }
                case "stats_id":
                {
                    return StatsId;
                }
                case "tables":
                {
                    return Tables;
                }
                case "tags":
                {
                    return Tags;
                }
                case "ux":
                {
                    return UX;
                }
                case "value":
                {
                    return Value;
                }
                case "values":
                {
                    return Values;
                }
            }
            // Any key not listed falls back to the script default object; with no script default,
            // the result is null, as in ScriptIsSet.
            if (_scriptDefault == null)
            {
                return null;
            }
            return _scriptDefault.AsScriptInspectable().ScriptGet(key_);
        }

        /// <summary>
        /// Answers true for each listed key even when the field behind it is null or zero, so it
        /// reports which keys this object knows, not which hold values. Other keys, including null,
        /// are asked of the script default object, or give false when there is none.
        /// </summary>
        public new bool ScriptIsSet(object key_)
        {
            string str = key_ != null ? key_.ToString() : null;
            switch (str)
            {
                case "abilities":
                case "actions":
                case "binder_chances":
                case "child_added":
                case "child_removed":
                case "children":
                case "components":
                case "create":
                case "default_action_handler":
                case "description":
                case "dispatch_parent_actions":
                case "events":
                case "frame_icon":
                case "friendly_name":
                case "level_max":
                case "modifier_offsets":
                case "name":
                case "named_effects":
                case "params":
                case "persisted_params":
                case "proto_id":
                case "proto_values":
                case "remove":
                case "requirements":
                case "script_name":
                case "stats_id":
                case "tables":
                case "tags":
                case "ux":
                case "value":
                case "values":
                {
                    return true;
                }
            }
            if (_scriptDefault == null)
            {
                return false;
            }
            return _scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
        }

        /// <summary>
        /// Same key list and results as ScriptGet, but reports success in the return value; a
        /// listed key returns true even when result_ is set to null.
        /// </summary>
        public new bool ScriptTryGet(object key_, out object result_)
        {
            string str = key_ != null ? key_.ToString() : null;
            switch (str)
            {
                case "abilities":
                {
                    result_ = Abilities;
                    return true;
                }
                case "actions":
                {
                    result_ = Actions;
                    return true;
                }
                case "binder_chances":
                {
                    result_ = BinderChances;
                    return true;
                }
                case "child_added":
                {
                    result_ = ChildAdded;
                    return true;
                }
                case "child_removed":
                {
                    result_ = ChildRemoved;
                    return true;
                }
                case "children":
                {
                    result_ = Children;
                    return true;
                }
                case "components":
                {
                    result_ = Components;
                    return true;
                }
                case "create":
                {
                    result_ = Create;
                    return true;
                }
                case "default_action_handler":
                {
                    result_ = DefaultActionHandler;
                    return true;
                }
                case "description":
                {
                    result_ = Description;
                    return true;
                }
                case "dispatch_parent_actions":
                {
                    result_ = DispatchParentActions;
                    return true;
                }
                case "events":
                {
                    result_ = EventHandlers;
                    return true;
                }
                case "frame_icon":
                {
                    result_ = FrameIcon;
                    return true;
                }
                case "friendly_name":
                {
                    result_ = FriendlyName;
                    return true;
                }
                case "level_max":
                {
                    result_ = LevelMax;
                    return true;
                }
                case "modifier_offsets":
                {
                    result_ = ModifierOffsets;
                    return true;
                }
                case "name":
                {
                    result_ = Name;
                    return true;
                }
                case "named_effects":
                {
                    result_ = NamedEffects;
                    return true;
                }
                case "params":
                {
                    result_ = Params;
                    return true;
                }
                case "persisted_params":
                {
                    result_ = PersistedParams;
                    return true;
                }
                case "proto_id":
                {
                    result_ = ProtoID;
                    return true;
                }
                case "proto_values":
                {
                    result_ = ProtoValues;
                    return true;
                }
                case "remove":
                {
                    result_ = Remove;
                    return true;
                }
                case "requirements":
                {
                    result_ = Requirements;
                    return true;
                }
                case "script_name":
                {
                    result_ = ScriptName;
                    return true;
                }
                case "stats_id":
                {
                    result_ = StatsId;
                    return true;
                }
                case "tables":
                {
                    result_ = Tables;
                    return true;
                }
                case "tags":
                {
                    result_ = Tags;
                    return true;
                }
                case "ux":
                {
                    result_ = UX;
                    return true;
                }
                case "value":
                {
                    result_ = Value;
                    return true;
                }
                case "values":
                {
                    result_ = Values;
                    return true;
                }
            }
            // Unlisted keys are delegated when AsScriptInspectable yields an inspectable;
            // otherwise result_ is set to null and the call returns false.
            IScriptInspectable inspectable = _scriptDefault.AsScriptInspectable();
            if (inspectable != null)
            {
                return inspectable.ScriptTryGet(key_, out result_);
            }
            result_ = null;
            return false;
        }
    }
}
