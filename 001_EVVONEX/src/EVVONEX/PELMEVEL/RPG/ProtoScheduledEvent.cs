/*
 * Defines the prototype record for a scheduled event. Its fields are tagged with ProtoSchema
 * paths, and the class serializes itself member by member, writing only values that differ from
 * their defaults. Scripts read both its own fields and inherited ones through snake_case keys, and
 * any key not listed falls back to the object held in _scriptDefault. Instantiate turns the
 * prototype into a live ScheduledEvent. GetSchedulerData gathers the name, a fixed category, the
 * description, per-scoreboard data and admin values into one dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
namespace EVVONEX.PELMEVEL.RPG {
    public class ProtoScheduledEvent : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {

        [ProtoSchema("@sim_scheduled", As.Type)]
        public bool SimScheduled;
        [ProtoSchema("@display_name", As.Type)]
        public LocalizedString DisplayName;
        [ProtoSchema("@description", As.Type)]
        public LocalizedString Description;
        [ProtoSchema("@duration", As.Type)]
        public TimeSpan Duration;
        [ProtoSchema("@type", As.String)]
        public EventType Type = EventType.Generic;
        [ProtoSchema(".effects.*", As.Type)]
        public Dictionary<string, ProtoEffect> Effects;
        [ProtoSchema(".scoreboards.*", As.Type)]
        public Dictionary<string, ProtoScoreboard> Scoreboards;
        /// <summary>
        /// The explicit numbers matter: Generic must stay 0 for the omit-on-default rule in
        /// Serialize to match the field initializer, and stored values are cast back from these
        /// numbers.
        /// </summary>
        public enum EventType
        {
            Generic = 0,
            Login = 1,
        }

        #region IBFSerializable
        public ProtoScheduledEvent()
        { }

        /// <summary>
        /// Passed back as version_ to Deserialize; this class does not branch on it and only
        /// forwards it to the base.
        /// </summary>
        public byte VERSION => 0;
        string IBFSerializablePackageID.PackageID => null;
        /// <summary>
        /// Base members are written first, then each field only when it is not its default.
        /// Example: a Duration of TimeSpan.Zero and a null Effects are both skipped, and on load
        /// they keep the values a fresh object starts with.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (SimScheduled)
                serializer_.SerializeMember("SimScheduled", SimScheduled, null, false);
            if (DisplayName != null)
                serializer_.SerializeMember("DisplayName", DisplayName, null, false);
            if (Description != null)
                serializer_.SerializeMember("Description", Description, null, false);
            if (Duration != default(TimeSpan))
                serializer_.SerializeMember("Duration", Duration, null, false);
            if (Type != default(EventType))
                serializer_.SerializeMember("Type", Type, null, false);
            if (Effects != null)
                serializer_.SerializeMember("Effects", Effects, null, false);
            if (Scoreboards != null)
                serializer_.SerializeMember("Scoreboards", Scoreboards, null, false);
        }
        /// <summary>
        /// Called once per stored member name. Each value is cast directly to the field's type, so
        /// a value of another type throws InvalidCastException. Names not handled here, which
        /// include every inherited member, go to the base class.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
            case "SimScheduled":
                SimScheduled = (bool)value_;
                break;
            case "DisplayName":
                DisplayName = (LocalizedString)value_;
                break;
            case "Description":
                Description = (LocalizedString)value_;
                break;
            case "Duration":
                Duration = (TimeSpan)value_;
                break;
            case "Type":
                Type = (EventType)value_;
                break;
            case "Effects":
                Effects = (Dictionary<string, ProtoEffect>)value_;
                break;
            case "Scoreboards":
                Scoreboards = (Dictionary<string, ProtoScoreboard>)value_;
                break;
            default:
                base.Deserialize(version_, member_, value_);
                break;
            }
        }
        #endregion IBFSerializable

        #region IBFScriptInspectable Members
        /// <summary>
        /// The key is turned into a string and matched against this class's fields first, then
        /// inherited members. A null key or an unknown name matches no case and is looked up on
        /// _scriptDefault.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
            // Script keys are the schema names without the "@" or "." prefix, for example
            // "display_name" for DisplayName.
            case @"type": return Type;
            case @"effects": return Effects;
            case @"scoreboards": return Scoreboards;
            case @"description": return Description;
            case @"sim_scheduled": return SimScheduled;
            case @"duration": return Duration;
            case @"display_name": return DisplayName;
            // From here on the keys read members inherited from ProtoSimObject. Note that "events"
            // returns EventHandlers, so the key and member names differ.
            case @"abilities": return Abilities;
            case @"actions": return Actions;
            case @"child_added": return ChildAdded;
            case @"child_removed": return ChildRemoved;
            case @"children": return Children;
            case @"components": return Components;
            case @"create": return Create;
            case @"default_action_handler": return DefaultActionHandler;
            case @"dispatch_parent_actions": return DispatchParentActions;
            case @"events": return EventHandlers;
            case @"name": return Name;
            case @"named_effects": return NamedEffects;
            case @"params": return Params;
            case @"persisted_params": return PersistedParams;
            case @"proto_id": return ProtoID;
            case @"proto_values": return ProtoValues;
            case @"remove": return Remove;
            case @"requirements": return Requirements;
            case @"script_name": return ScriptName;
            case @"tables": return Tables;
            case @"tags": return Tags;
            case @"ux": return UX;
            case @"values": return Values;
            }
            // The null-conditional call means that, when _scriptDefault yields no inspectable, the
            // result is null rather than an exception.
            return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
        }
        /// <summary>
        /// Any listed key counts as set even when its field is null, so "set" here means the key is
        /// known, not that it has a value. Keep this list, ScriptGet and ScriptTryGet in step when
        /// adding a field.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
            case @"type":
            case @"effects":
            case @"scoreboards":
            case @"description":
            case @"sim_scheduled":
            case @"duration":
            case @"display_name":
            case @"abilities":
            case @"actions":
            case @"child_added":
            case @"child_removed":
            case @"children":
            case @"components":
            case @"create":
            case @"default_action_handler":
            case @"dispatch_parent_actions":
            case @"events":
            case @"name":
            case @"named_effects":
            case @"params":
            case @"persisted_params":
            case @"proto_id":
            case @"proto_values":
            case @"remove":
            case @"requirements":
            case @"script_name":
            case @"tables":
            case @"tags":
            case @"ux":
            case @"values":
                return true;
            }
            // Unknown keys are checked on _scriptDefault only when it is non-null; otherwise the
            // answer is false.
            return (_scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet(key_));
        }
        /// <summary>
        /// Returns true for every listed key even when the stored value is null, so callers must
        /// check result_ and not just the return value.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
            case @"type":
                result_ = Type;
                return true;
            case @"effects":
                result_ = Effects;
                return true;
            case @"scoreboards":
                result_ = Scoreboards;
                return true;
            case @"description":
                result_ = Description;
                return true;
            case @"sim_scheduled":
                result_ = SimScheduled;
                return true;
            case @"duration":
                result_ = Duration;
                return true;
            case @"display_name":
                result_ = DisplayName;
                return true;
            case @"abilities":
                result_ = Abilities;
                return true;
            case @"actions":
                result_ = Actions;
                return true;
            case @"child_added":
                result_ = ChildAdded;
                return true;
            case @"child_removed":
                result_ = ChildRemoved;
                return true;
            case @"children":
                result_ = Children;
                return true;
            case @"components":
                result_ = Components;
                return true;
            case @"create":
                result_ = Create;
                return true;
            case @"default_action_handler":
                result_ = DefaultActionHandler;
                return true;
            case @"dispatch_parent_actions":
                result_ = DispatchParentActions;
                return true;
            case @"events":
                result_ = EventHandlers;
                return true;
            case @"name":
                result_ = Name;
                return true;
            case @"named_effects":
                result_ = NamedEffects;
                return true;
            case @"params":
                result_ = Params;
                return true;
            case @"persisted_params":
                result_ = PersistedParams;
                return true;
            case @"proto_id":
                result_ = ProtoID;
                return true;
            case @"proto_values":
                result_ = ProtoValues;
                return true;
            case @"remove":
                result_ = Remove;
                return true;
            case @"requirements":
                result_ = Requirements;
                return true;
            case @"script_name":
                result_ = ScriptName;
                return true;
            case @"tables":
                result_ = Tables;
                return true;
            case @"tags":
                result_ = Tags;
                return true;
            case @"ux":
                result_ = UX;
                return true;
            case @"values":
                result_ = Values;
                return true;
            }
            // Unknown keys are delegated to the default object's inspectable, which decides both
            // the return value and result_.
            var scriptInspectable = _scriptDefault.AsScriptInspectable();
            if (scriptInspectable != null)
            {
                return scriptInspectable.ScriptTryGet(key_, out result_);
            }
            // The out parameter must be assigned on every path, so a miss with no default object
            // reports null and false.
            result_ = null;
            return false;
        }
        #endregion IBFScriptInspectable Members


        /// <summary>
        /// Builds the runtime ScheduledEvent from this prototype, the simulation, the params and
        /// the optional lifetime; parent_ is not passed on.
        /// </summary>
        public override SimObject Instantiate(SimObject parent_, Simulation sim_, Dictionary<string, object> params_, TimeSpan? lifetime_ = null)
        {
            return new ScheduledEvent(this, sim_, params_, lifetime_);
        }

        /// <summary>
        /// Maps each scoreboard key to that scoreboard's GetSchedulerData result, presizing the
        /// dictionary to Scoreboards.Count. Returns null when Scoreboards is null and an empty
        /// dictionary when it has no entries, and GetSchedulerData treats the two differently.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> GetSoreboardData()
        {
            if (Scoreboards != null)
            {
                var dict = new Dictionary<string, Dictionary<string, object>>(Scoreboards.Count);
                foreach (var item in Scoreboards)
                    dict.Add(item.Key, item.Value.GetSchedulerData());
                return dict;
            }
            return null;
        }

        private Dictionary<string, object> GetAdminValues()
        {
            // The script context binds "proto" to the loaded RPG data and "proto_this" to this
            // prototype, so GetAdmins on Values can resolve references to either.
            if (Values != null)
                return Values.GetAdmins(ScriptFunctions.Context.With("proto", RPGData.LoadedData, "proto_this", this));
            return null;
        }

        /// <summary>
        /// Always holds "name", "cat" and "desc", while "scoreboards" and "values" are added only
        /// when their helpers return non-null. Example: an event with no Scoreboards and no Values
        /// yields exactly three keys.
        /// </summary>
        public Dictionary<string, object> GetSchedulerData()
        {
            var dict = new Dictionary<string, object>();
            dict["name"] = Name;
            // The category is a fixed string shared by every scheduled event, not taken from Type.
            dict["cat"] = "ScheduledEvents";
            // Stores the LocalizedString object itself, which may be null, not resolved text.
            dict["desc"] = Description;
            var scoreboards = GetSoreboardData();
            if (scoreboards != null)
                dict["scoreboards"] = scoreboards;
            var values = GetAdminValues();
            if (values != null)
                dict["values"] = values;
            return dict;
        }
    }
}
