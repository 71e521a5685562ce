/*
 * Describes one scoreboard prototype: its name, type, mail and processing types, top size, tags,
 * two free-form config dictionaries, optional player and group leaderboards, and a flag for
 * showing past player entries. Serialization follows the usual pattern: the base class first, then
 * only the members that differ from their defaults, read back by exact member name. Scripts can
 * read a closed set of keys that includes the computed CanDisplay. ScriptGet throws on any other
 * key, while ScriptIsSet and ScriptTryGet report false. GetSchedulerData packs the scheduling
 * fields into a new dictionary, using copies of the config dictionaries so that adding top_size
 * never changes this object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;
using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.PELMEVEL.RPG
{
    public class ProtoScoreboard : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        [ProtoName]
        public string Name;
        [ProtoSchema("@mail_type", As.Type)]
        public string MailType;
        [ProtoSchema("@type", As.Type)]
        public string Type;
        /// <summary>
        /// A value of 0 is not serialized, and GetSchedulerData adds it to the config only when it
        /// is greater than 0.
        /// </summary>
        [ProtoSchema("@top_size", As.Type)]
        public int TopSize;
        [ProtoSchema("@processing_type", As.Type)]
        public string ProcessingType;
        [ProtoSchema("@tags", As.Type)]
        public string[] Tags;
        /// <summary>
        /// Filled from the attributes of the config element. GetSchedulerData reads a copy of this
        /// dictionary, never this instance.
        /// </summary>
        [ProtoSchema(".config@*", As.Type)]
        public Dictionary<string, object> ConfigParams;
        [ProtoSchema(".secondary_config@*", As.Type)]
        public Dictionary<string, object> SecondaryConfigParams;
        [ProtoSchema(".player_leaderboard", As.Type)]
        public ProtoLeaderboard PlayerLeaderboard;
        [ProtoSchema(".group_leaderboard", As.Type)]
        public ProtoLeaderboard GroupLeaderboard;
        [ProtoSchema("@show_past_player_entries", As.Type)]
        public bool ShowPastPlayerEntries;

        /// <summary>
        /// Always 0. Deserialize forwards version_ only to the base class.
        /// </summary>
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

        /// <summary>
        /// Base members first, then each scoreboard member unless it is null, 0 or false. Field
        /// defaults restore the skipped members on load.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Name != null)
            {
                serializer_.SerializeMember("Name", Name, null, false);
            }
            if (MailType != null)
            {
                serializer_.SerializeMember("MailType", MailType, null, false);
            }
            if (Type != null)
            {
                serializer_.SerializeMember("Type", Type, null, false);
            }
            if (TopSize != 0)
            {
                serializer_.SerializeMember("TopSize", TopSize, null, false);
            }
            if (ProcessingType != null)
            {
                serializer_.SerializeMember("ProcessingType", ProcessingType, null, false);
            }
            if (Tags != null)
            {
                serializer_.SerializeMember("Tags", Tags, null, false);
            }
            if (ConfigParams != null)
            {
                serializer_.SerializeMember("ConfigParams", ConfigParams, null, false);
            }
            if (SecondaryConfigParams != null)
            {
                serializer_.SerializeMember("SecondaryConfigParams", SecondaryConfigParams, null, false);
            }
            if (PlayerLeaderboard != null)
            {
                serializer_.SerializeMember("PlayerLeaderboard", PlayerLeaderboard, null, false);
            }
            if (GroupLeaderboard != null)
            {
                serializer_.SerializeMember("GroupLeaderboard", GroupLeaderboard, null, false);
            }
            if (ShowPastPlayerEntries)
            {
                serializer_.SerializeMember("ShowPastPlayerEntries", ShowPastPlayerEntries, null, false);
            }
        }

        /// <summary>
        /// Tags must be stored as a string[]. Another collection type, such as List&lt;string&gt;,
        /// makes the cast throw. TopSize goes through Convert.ToInt32, so any numeric type is
        /// accepted.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Name":
                    Name = (string)value_;
                    break;
                case "MailType":
                    MailType = (string)value_;
                    break;
                case "Type":
                    Type = (string)value_;
                    break;
                case "TopSize":
                    TopSize = Convert.ToInt32(value_);
                    break;
                case "ProcessingType":
                    ProcessingType = (string)value_;
                    break;
                case "Tags":
                    Tags = (string[])value_;
                    break;
                case "ConfigParams":
                    ConfigParams = (Dictionary<string, object>)value_;
                    break;
                case "SecondaryConfigParams":
                    SecondaryConfigParams = (Dictionary<string, object>)value_;
                    break;
                case "PlayerLeaderboard":
                    PlayerLeaderboard = (ProtoLeaderboard)value_;
                    break;
                case "GroupLeaderboard":
                    GroupLeaderboard = (ProtoLeaderboard)value_;
                    break;
                case "ShowPastPlayerEntries":
                    ShowPastPlayerEntries = (bool)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        /// <summary>
        /// No fallback object exists here. An unknown key throws ArgumentException carrying the key
        /// text, and a null key throws with "&lt;null&gt;". Callers that cannot be sure of the key
        /// should use ScriptTryGet.
        /// </summary>
        public object ScriptGet(object key_)
        {
            string key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "can_display": return CanDisplay;
                case "config": return ConfigParams;
                case "group_leaderboard": return GroupLeaderboard;
                case "mail_type": return MailType;
                case "name": return Name;
                case "player_leaderboard": return PlayerLeaderboard;
                case "processing_type": return ProcessingType;
                case "secondary_config": return SecondaryConfigParams;
                case "show_past_player_entries": return ShowPastPlayerEntries;
                case "tags": return Tags;
                case "top_size": return TopSize;
                case "type": return Type;
                default:
                    throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
            }
        }

        /// <summary>
        /// Returns true for exactly the keys ScriptGet handles, whatever their current values, so a
        /// true answer means ScriptGet will not throw.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            string key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "can_display":
                case "config":
                case "group_leaderboard":
                case "mail_type":
                case "name":
                case "player_leaderboard":
                case "processing_type":
                case "secondary_config":
                case "show_past_player_entries":
                case "tags":
                case "top_size":
                case "type":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same key table as ScriptGet, but an unknown or null key gives false with a null result
        /// instead of an exception.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            string key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "can_display": result_ = CanDisplay; return true;
                case "config": result_ = ConfigParams; return true;
                case "group_leaderboard": result_ = GroupLeaderboard; return true;
                case "mail_type": result_ = MailType; return true;
                case "name": result_ = Name; return true;
                case "player_leaderboard": result_ = PlayerLeaderboard; return true;
                case "processing_type": result_ = ProcessingType; return true;
                case "secondary_config": result_ = SecondaryConfigParams; return true;
                case "show_past_player_entries": result_ = ShowPastPlayerEntries; return true;
                case "tags": result_ = Tags; return true;
                case "top_size": result_ = TopSize; return true;
                case "type": result_ = Type; return true;
                default:
                    result_ = null;
                    return false;
            }
        }
        
        /// <summary>
        /// True when at least one leaderboard is present. For example, a null PlayerLeaderboard
        /// with a set GroupLeaderboard gives true, and both null gives false.
        /// </summary>
        public bool CanDisplay
        {
            get
            {
                return PlayerLeaderboard != null || GroupLeaderboard != null;
            }
        }

        /// <summary>
        /// Builds a new dictionary on every call. The config dictionaries are copied entry by
        /// entry, but the values inside them and the Tags array are shared with this object, not
        /// cloned.
        /// </summary>
        public Dictionary<string, object> GetSchedulerData()
        {
            Dictionary<string, object> cfg = null;
            Dictionary<string, object> cfg2 = null;
            
            if (ConfigParams != null)
            {
                cfg = new Dictionary<string, object>(ConfigParams);
            }

            if (SecondaryConfigParams != null)
            {
                cfg2 = new Dictionary<string, object>(SecondaryConfigParams);
            }

            // Only a positive TopSize is added, and it overwrites any top_size already in the
            // config. With ConfigParams { top_size: 5 } and TopSize 10, cfg holds 10. With
            // ConfigParams null and TopSize 10, cfg becomes { top_size: 10 }. With TopSize 0, the
            // config's own 5 is kept.
            if (TopSize > 0)
            {
                cfg = cfg ?? new Dictionary<string, object>();
                cfg["top_size"] = TopSize;
            }
            
            // These four keys are always present, even when their values are null.
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                {"name", this.Name },
                {"type", this.Type },
                {"mail_type", this.MailType },
                {"processing_type", this.ProcessingType },
            };

            // An empty config is left out. With an empty ConfigParams and TopSize 0, the result
            // has no "cfg" key at all.
            if (cfg != null && cfg.Count > 0)
            {
                data["cfg"] = cfg;
            }

            if (cfg2 != null && cfg2.Count > 0)
            {
                data["secondary_cfg"] = cfg2;
            }

            // The array is stored by reference, so changes to Tags after this call also show in
            // the returned data.
            if (Tags != null)
            {
                data["tags"] = Tags;
            }
            
            return data;
        }
    }
}
