/*
 * Describes a gem subscription by three integers: the up-front gem grant, the daily gem rate and
 * the length in days. These sit on top of the inherited sim-object members. Serialize writes the
 * base members first and then only the non-zero integers, under their field names. Deserialize
 * converts each named value back to int and hands every unknown name to the base. The three script
 * methods map the same lowercase keys to fields, the inherited ones plus "initial", "rate" and
 * "duration", and forward any other key to the inherited _scriptDefault's wrapper, so all three
 * must be kept in step when a key is added.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData
{
    /// <summary>
    /// Describes a Gem Subscription.
    /// </summary>
    [ProtoName("gem_sub"), RecursiveImport(true)]
    public class ProtoGemSubscription : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Amount of gems initially given to player upon purchase.
        /// </summary>
        [ProtoSchema("@initial", Parse.As.Type)]
        public int InitialReward;

        /// <summary>
        /// Amount of gems collected daily.
        /// </summary>
        [ProtoSchema("@rate", Parse.As.Type)]
        public int DailyRate;

        /// <summary>
        /// Amount of days until elapsed and the reward is expended.
        /// </summary>
        [ProtoSchema("@duration", Parse.As.Type)]
        public int DurationInDays;

        /// <summary>
        /// Constant 0 and unused by Deserialize, so every stored subscription is read with one
        /// layout.
        /// </summary>
        public byte VERSION
        {
            get { return 0; }
        }

        /// <summary>
        /// Returns a null package id; because the property is implemented explicitly, it is
        /// reachable only through the IBFSerializablePackageID interface.
        /// </summary>
        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        #region BFData Code generation
        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Inherited members are written before the subscription's own fields, into the same
            // serializer.
            base.Serialize(serializer_);

            // Zero is treated as the default and omitted; an unset int field reads back as 0, so a
            // DailyRate of 0 round-trips without being stored. Negative values are still written.
            if (InitialReward != 0)
                serializer_.SerializeMember("InitialReward", InitialReward, null, false);
            if (DailyRate != 0)
                serializer_.SerializeMember("DailyRate", DailyRate, null, false);
            if (DurationInDays != 0)
                serializer_.SerializeMember("DurationInDays", DurationInDays, null, false);
        }

        /// <summary>
        /// Member names are the field names written by Serialize, so renaming a field without
        /// changing both strings sends stored values to the base handler instead.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "InitialReward":
                    // Convert.ToInt32 accepts any convertible boxed number or numeric string, not
                    // just a boxed int. A long 30 gives 30, a double 2.5 rounds to 2, null gives
                    // 0, and a value beyond int range throws OverflowException.
                    InitialReward = System.Convert.ToInt32(value_);
                    break;
                case "DailyRate":
                    DailyRate = System.Convert.ToInt32(value_);
                    break;
                case "DurationInDays":
                    DurationInDays = System.Convert.ToInt32(value_);
                    break;
                // Unknown names, including all inherited members, are delegated so the base can
                // restore them.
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
            // Keys are script names, not field names: "initial", "rate" and "duration" are the
            // ProtoSchema names without the @ prefix, and every other case reads an inherited
            // member. Because the class lists IScriptInspectable itself, interface calls reach
            // these new methods. A null key matches no case and reaches default.
            switch (key_ != null ? key_.ToString() : null)
            {
                case "abilities":
                    return Abilities;
                case "actions":
                    return Actions;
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
                case "duration":
                    // Returned boxed as int, so a script sees 0 when no duration was loaded.
                    return DurationInDays;
                case "events":
                    return EventHandlers;
                case "initial":
                    return InitialReward;
                case "name":
                    return Name;
                case "named_effects":
                    return NamedEffects;
                case "params":
                    return Params;
                case "persisted_params":
                    return PersistedParams;
                case "proto_id":
                    return ProtoID;
                case "proto_values":
                    return ProtoValues;
                case "rate":
                    return DailyRate;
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
                    // Unmatched keys fall back to the wrapper around the inherited _scriptDefault;
                    // ?. returns null when that wrapper is null.
                    return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        public new bool ScriptIsSet(object key_)
        {
            // Every named key reports true regardless of its value, so a DailyRate of 0 or a null
            // Name still counts as set; only default consults other data.
            switch (key_ != null ? key_.ToString() : null)
            {
                case "abilities":
                    return true;
                case "actions":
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
                case "duration":
                    return true;
                case "events":
                    return true;
                case "initial":
                    return true;
                case "name":
                    return true;
                case "named_effects":
                    return true;
                case "params":
                    return true;
                case "persisted_params":
                    return true;
                case "proto_id":
                    return true;
                case "proto_values":
                    return true;
                case "rate":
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
                    // For unknown keys the answer comes from _scriptDefault's wrapper when
                    // _scriptDefault is not null, otherwise false.
                    return _scriptDefault != null ? _scriptDefault.AsScriptInspectable().ScriptIsSet(key_) : false;
            }
        }

        public new bool ScriptTryGet(object key_, out object result_)
        {
            // Uses the same key table as ScriptGet but separates "found, value null" (true) from
            // "not found" (false), which ScriptGet cannot express.
            switch (key_ != null ? key_.ToString() : null)
            {
                case "abilities":
                    result_ = Abilities;
                    return true;
                case "actions":
                    result_ = Actions;
                    return true;
                case "child_added":
                    result_ = ChildAdded;
                    return true;
                case "child_removed":
                    result_ = ChildRemoved;
                    return true;
                case "children":
                    result_ = Children;
                    return true;
                case "components":
                    result_ = Components;
                    return true;
                case "create":
                    result_ = Create;
                    return true;
                case "default_action_handler":
                    result_ = DefaultActionHandler;
                    return true;
                case "dispatch_parent_actions":
                    result_ = DispatchParentActions;
                    return true;
                case "duration":
                    result_ = DurationInDays;
                    return true;
                case "events":
                    result_ = EventHandlers;
                    return true;
                case "initial":
                    result_ = InitialReward;
                    return true;
                case "name":
                    result_ = Name;
                    return true;
                case "named_effects":
                    result_ = NamedEffects;
                    return true;
                case "params":
                    result_ = Params;
                    return true;
                case "persisted_params":
                    result_ = PersistedParams;
                    return true;
                case "proto_id":
                    result_ = ProtoID;
                    return true;
                case "proto_values":
                    result_ = ProtoValues;
                    return true;
                case "rate":
                    result_ = DailyRate;
                    return true;
                case "remove":
                    result_ = Remove;
                    return true;
                case "requirements":
                    result_ = Requirements;
                    return true;
                case "script_name":
                    result_ = ScriptName;
                    return true;
                case "tables":
                    result_ = Tables;
                    return true;
                case "tags":
                    result_ = Tags;
                    return true;
                case "ux":
                    result_ = UX;
                    return true;
                case "values":
                    result_ = Values;
                    return true;
                default:
                    // Forwards to the _scriptDefault wrapper when there is one; otherwise result_
                    // is still assigned before returning false, as an out parameter requires.
                    var _scriptInspected = _scriptDefault.AsScriptInspectable();
                    if (_scriptInspected != null)
                        return _scriptInspected.ScriptTryGet(key_, out result_);
                    result_ = null;
                    return false;
            }
        }
        #endregion
    }
}
