/*
 * Defines the "hero_rarity" proto type: a ProtoSimObject that adds two fixed-point numbers,
 * PowerBase and AetherPerTierPoint, read from proto data under "power_base" and
 * "aether_per_tier_point". Serialization layers on the base object: the base writes and reads its
 * own members, and this class adds the two numbers only when they differ from their default.
 * Script access maps a fixed alphabetical list of snake_case keys to inherited members and the two
 * new fields, and hands every unknown key to the inherited _scriptDefault object.
 */
using EVVONEX.Core.Math;
using EVVONEX.Core.BFScript;
using System;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RPG
{
    /// <summary>
    /// The proto name ties this type to "hero_rarity" entries in proto data.
    /// </summary>
    [ProtoName("hero_rarity")]
    public class HeroRarity : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Deserialize does not branch on version_, so every stored version is read the same way.
        /// </summary>
        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        /// <summary>
        /// Base members go first; each extra field is skipped when it equals
        /// default(FixedPointNumber), so on load it simply keeps that default.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // The member names written here are the C# names, not the script keys, and must match
            // the cases in Deserialize exactly for a round trip to restore them.
            if (PowerBase != default(FixedPointNumber)) serializer_.SerializeMember("PowerBase", PowerBase, null, false);
            if (AetherPerTierPoint != default(FixedPointNumber)) serializer_.SerializeMember("AetherPerTierPoint", AetherPerTierPoint, null, false);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "PowerBase":
                    // Unboxes directly, so the stored value has to come back as a
                    // FixedPointNumber; any other boxed type throws InvalidCastException.
                    PowerBase = (FixedPointNumber)value_;
                    break;
                case "AetherPerTierPoint":
                    AetherPerTierPoint = (FixedPointNumber)value_;
                    break;
                default:
                    // Names this class does not own are passed to the base so inherited members
                    // still load.
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        #region IScriptInspectable Implementation
        
        /// <summary>
        /// Matches a key by its ToString text, case-sensitively; the 25 listed keys map straight to
        /// members, e.g. "power_base" returns PowerBase and "events" returns EventHandlers.
        /// </summary>
        public object ScriptGet(object key_)
        {
            var key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "abilities":
                    return Abilities;
                case "actions":
                    return Actions;
                case "aether_per_tier_point":
                    return AetherPerTierPoint;
                case "child_added":
                    return ChildAdded;
                case "child_removed":
                    return ChildRemoved;
                case "children":
                    return Children;
                case "components":
                    return Components;
                case "create":
                    return Create;
                case "default_action_handler":
                    return DefaultActionHandler;
                case "dispatch_parent_actions":
                    return DispatchParentActions;
                case "events":
                    return EventHandlers;
                case "name":
                    return Name;
                case "named_effects":
                    return NamedEffects;
                case "params":
                    return Params;
                case "persisted_params":
                    return PersistedParams;
                case "power_base":
                    return PowerBase;
                case "proto_id":
                    return ProtoID;
                case "proto_values":
                    return ProtoValues;
                case "remove":
                    return Remove;
                case "requirements":
                    return Requirements;
                case "script_name":
                    return ScriptName;
                case "tables":
                    return Tables;
                case "tags":
                    return Tags;
                case "ux":
                    return UX;
                case "values":
                    return Values;
                default:
                    // Unlisted keys, and a null key, go to _scriptDefault; the result is null when
                    // it offers no inspectable view.
                    return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        /// <summary>
        /// Every listed key reports true whether or not the member currently holds a value, so this
        /// answers whether the key is known rather than whether it is filled.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            var key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "abilities":
                    return true;
                case "actions":
                    return true;
                case "aether_per_tier_point":
                    return true;
                case "child_added":
                    return true;
                case "child_removed":
                    return true;
                case "children":
                    return true;
                case "components":
                    return true;
                case "create":
                    return true;
                case "default_action_handler":
                    return true;
                case "dispatch_parent_actions":
                    return true;
                case "events":
                    return true;
                case "name":
                    return true;
                case "named_effects":
                    return true;
                case "params":
                    return true;
                case "persisted_params":
                    return true;
                case "power_base":
                    return true;
                case "proto_id":
                    return true;
                case "proto_values":
                    return true;
                case "remove":
                    return true;
                case "requirements":
                    return true;
                case "script_name":
                    return true;
                case "tables":
                    return true;
                case "tags":
                    return true;
                case "ux":
                    return true;
                case "values":
                    return true;
                default:
                    // An unlisted key is set only if _scriptDefault exists and reports that key
                    // itself.
                    return _scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        /// <summary>
        /// Mirrors ScriptGet key for key and returns true for every listed key; the three lookup
        /// methods must list the same keys, or a key could resolve through one and be missing from
        /// another.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            var key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "abilities":
                    result_ = Abilities;
                    return true ;
                case "actions":
                    result_ = Actions;
                    return true ;
                case "aether_per_tier_point":
                    result_ = AetherPerTierPoint;
                    return true ;
                case "child_added":
                    result_ = ChildAdded;
                    return true ;
                case "child_removed":
                    result_ = ChildRemoved;
                    return true ;
                case "children":
                    result_ = Children;
                    return true ;
                case "components":
                    result_ = Components;
                    return true ;
                case "create":
                    result_ = Create;
                    return true ;
                case "default_action_handler":
                    result_ = DefaultActionHandler;
                    return true ;
                case "dispatch_parent_actions":
                    result_ = DispatchParentActions;
                    return true ;
                case "events":
                    result_ = EventHandlers;
                    return true ;
                case "name":
                    result_ = Name;
                    return true ;
                case "named_effects":
                    result_ = NamedEffects;
                    return true ;
                case "params":
                    result_ = Params;
                    return true ;
                case "persisted_params":
                    result_ = PersistedParams;
                    return true ;
                case "power_base":
                    result_ = PowerBase;
                    return true ;
                case "proto_id":
                    result_ = ProtoID;
                    return true ;
                case "proto_values":
                    result_ = ProtoValues;
                    return true ;
                case "remove":
                    result_ = Remove;
                    return true ;
                case "requirements":
                    result_ = Requirements;
                    return true ;
                case "script_name":
                    result_ = ScriptName;
                    return true ;
                case "tables":
                    result_ = Tables;
                    return true ;
                case "tags":
                    result_ = Tags;
                    return true ;
                case "ux":
                    result_ = UX;
                    return true ;
                case "values":
                    result_ = Values;
                    return true ;
                default:
                    // With no inspectable default the out value is null and the call reports
                    // false, so callers can tell an unknown key from a listed key whose value is
                    // null.
                    var target = _scriptDefault.AsScriptInspectable();
                    if (target != null) return target.ScriptTryGet(key_, out result_);
                    result_ = null;
                    return false;
            }
        }

        #endregion

        /// <summary>
        /// Filled from the "power_base" entry of the proto definition and exposed to scripts under
        /// that same key.
        /// </summary>
        [ProtoSchema("power_base", Parse.As.Type)]
        public FixedPointNumber PowerBase;
        /// <summary>
        /// Filled from "aether_per_tier_point" and, like PowerBase, serialized only when it differs
        /// from its default.
        /// </summary>
        [ProtoSchema("aether_per_tier_point", Parse.As.Type)]
        public FixedPointNumber AetherPerTierPoint;
    }
}
