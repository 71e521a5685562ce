/*
 * Defines two data holders for the RPG layer that scripts can read and that can be serialized.
 * ProtoDivisionRank carries one rank's proto data: index, name, localized name, trophies value and
 * reward table. It writes only non-default members, reads them back by member name and gives
 * scripts the same five values under their schema keys. TimedEventsGroupSnapshot pairs a
 * simulation and a group name with an optional map of overriding values, and any key not in that
 * map is answered by the group's scheduled default from the simulation's proto data.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using System.Collections.Generic;




namespace EVVONEX.PELMEVEL.RPG
{
    public class ProtoDivisionRank : ProtoObject, IScriptInspectable, IBFSerializable
    {
        [ProtoIndex] public int          Index;
        [ProtoSchema("@name",          Parse.As.Type)] public string             Name;
        [ProtoSchema("@friendly_name", Parse.As.Type)] public LocalizedString    FriendlyName;
        [ProtoSchema("@trophies",      Parse.As.Type)] public FixedPointNumber   Trophies;

        [ProtoSchema(".rewards",       Parse.As.Type)] public RandomTable   RewardItems;

        /// <summary>
        /// Deserialize receives version_ but does not branch on it, and it passes the version
        /// unchanged to the base for names it does not handle.
        /// </summary>
        [BFScriptHide]
        public byte VERSION => 0;

        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Base members are written first, and Deserialize forwards any member name it does not
            // claim to the same base, so the two sides stay matched.
            base.Serialize(serializer_);
            // A zero Index is not written, and it reads back as 0 because that is the field's
            // default, so zero still round-trips unchanged.
            if( Index != 0)                                   serializer_.SerializeMember("Index", Index);
            if( Name != null)                                 serializer_.SerializeMember("Name", Name);
            if( FriendlyName != null)                         serializer_.SerializeMember("FriendlyName", FriendlyName);
            // A Trophies value equal to the struct default is skipped the same way and restores as
            // that default.
            if( Trophies != default(FixedPointNumber))        serializer_.SerializeMember("Trophies", Trophies);
            if( RewardItems != null)                          serializer_.SerializeMember("RewardItems", RewardItems);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch(member_)
            {
                // Convert.ToInt32 accepts any convertible numeric the reader produces, so a boxed
                // long 3 becomes 3. The other members are cast directly and throw
                // InvalidCastException on a mismatched type.
                case "Index":                                 Index = System.Convert.ToInt32(value_); break;
                case "Name":                                  Name = (string)value_; break;
                case "FriendlyName":                          FriendlyName = (LocalizedString) value_; break;
                case "Trophies":                              Trophies = (FixedPointNumber) value_; break;
                case "RewardItems":                           RewardItems = (RandomTable) value_; break;
                // Any name not listed here is handled by ProtoObject.
                default:                                      base.Deserialize(version_, member_, value_); break;
            }
        }

        /// <summary>
        /// Keys are the schema names without their "@" or "." prefix, not the field names. A null
        /// key switches on null, reaches default and throws ArgumentException with "&lt;null&gt;".
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch(key_ != null ? key_.ToString() : null)
            {
                case "friendly_name":  return FriendlyName;
                case "index":          return Index;
                case "name":           return Name;
                case "rewards":        return RewardItems;
                case "trophies":       return Trophies;
                default:               throw new System.ArgumentException(key_ != null ? key_.ToString() : "<null>");
            }
        }

        /// <summary>
        /// Returns true for the five known keys even when the field is null or zero, so it reports
        /// that a key exists, not that a value was assigned.
        /// </summary>
        public bool     ScriptIsSet(object key_)
        {
            switch(key_ != null ? key_.ToString() : null)
            {
                case "friendly_name":  return true;
                case "index":          return true;
                case "name":           return true;
                case "rewards":        return true;
                case "trophies":       return true;
                default:               return false;
            }
        }

        /// <summary>
        /// Uses the same key table as ScriptGet, but an unknown or null key gives false and a null
        /// result instead of an exception.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch(key_ != null ? key_.ToString() : null)
            {
                case "friendly_name":
                    result_ =  FriendlyName;
                    return true;
                case "index":
                    result_ =  Index;
                    return true;
                case "name":
                    result_ =  Name;
                    return true;
                case "rewards":
                    result_ =  RewardItems;
                    return true;
                case "trophies":
                    result_ =  Trophies;
                    return true;
                default:               
                    result_ =  null;
                    return false;
            }
        }
    }

    public class TimedEventsGroupSnapshot : IScriptInspectable, IBFSerializable
    {
        /// <summary>
        /// Holds overrides only and may be null, in which case every lookup goes to the group's
        /// scheduled defaults.
        /// </summary>
        [BFSerialize]
        private Dictionary<string, object>  _values;
        [BFSerialize]
        private string                      _group;
        [BFSerialize]
        private Simulation                  _sim;


        /// <summary>
        /// Leaves all three fields null until Deserialize fills them; _sim must be set before any
        /// key falls through to the defaults.
        /// </summary>
        public TimedEventsGroupSnapshot()
        {
        }

        /// <summary>
        /// With no override map, every GetValue call resolves through the scheduled defaults.
        /// </summary>
        public TimedEventsGroupSnapshot(Simulation sim_, string group_)
        {
            _group  = group_;
            _sim    = sim_;
        }

        public TimedEventsGroupSnapshot(Simulation sim_, string group_, Dictionary<string, object> data_)
        {
            _group  = group_;
            _sim    = sim_;
            // Stores the caller's dictionary reference, so later changes the caller makes to it
            // show through GetValue.
            _values = data_;
        }

        [BFScriptHide]
        public byte VERSION => 0;

        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Null members are skipped, and the matching Deserialize cases then simply leave them
            // null.
            if(_values != null) serializer_.SerializeMember("_values", _values);
            if(_group != null)  serializer_.SerializeMember("_group", _group);
            if(_sim != null)    serializer_.SerializeMember("_sim", _sim);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            // There is no default case, so member names other than these three are ignored rather
            // than forwarded.
            switch(member_)
            {
                case "_values":     _values = (Dictionary<string, object>) value_;  break;
                case "_group":      _group  = (string)                     value_;  break;
                case "_sim":        _sim    = (Simulation)                 value_;  break;
            }
        }

        public virtual void     PostObjectDeserialize()                             {}
        public virtual void     PreObjectSerialize()                                {}
        /// <summary>
        /// Returns false for every member and exception; subclasses can override it.
        /// </summary>
        public virtual bool     MemberDeserializationError(string member_, System.Exception exception_)  { return false; }

        public object GetValue(string key_)
        {
            object value;
            // A key present in _values wins even when its value is null. With _values {"a": 5},
            // GetValue("a") returns 5 whatever the group default is, while GetValue("b") goes to
            // the default.
            if(_values != null && _values.TryGetValue(key_, out value))
                return value;

            return TimedEventsGroup.GetScheduledValueDefault(_sim.ProtoData, _group, key_);
        }

        /// <summary>
        /// key_ must be non-null because ToString is called on it directly.
        /// </summary>
        public object ScriptGet(object key_)         { return GetValue(key_.ToString()); }
        /// <summary>
        /// Every key counts as set, and ScriptTryGet always returns true, so a script cannot use
        /// these methods to detect an unknown key; the result is whatever GetValue returns.
        /// </summary>
        public bool   ScriptIsSet(object key_)       { return true; }
        public bool   ScriptTryGet(object key_, out object result_)
        {
            result_ = ScriptGet(key_);
            return true;
        }
    }
}
