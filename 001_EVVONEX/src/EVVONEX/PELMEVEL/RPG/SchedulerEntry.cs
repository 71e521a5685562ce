/*
 * Represents one scheduled occurrence of a ProtoScheduledEvent, with an instance ID, a start and
 * an end time and a value dictionary. TryParse builds an entry from a string-keyed dictionary
 * whose "id", "absStart" and "absEnd" entries give the ID and two long timestamps, and reports
 * each failure through a callback. For storage the event is reduced to its ProtoID through the
 * _protoID property. On load that ID is looked up again in RPGData.LoadedData, so that data must
 * be loaded before entries are deserialized. Scripts read the five fields by snake_case key.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG
{
    /// <summary>
    /// Has no base class, so Serialize and Deserialize handle every member themselves with no base
    /// call.
    /// </summary>
    public class SchedulerEntry : IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        public string InstanceID;
        public DateTime StartTime;
        public DateTime EndTime;
        public Dictionary<string, object> Values;
        public ProtoScheduledEvent ProtoEvent;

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

        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Written with no default check, so an entry without an event still writes 0, and
            // loading it looks up ID 0.
            serializer_.SerializeMember("_protoID", _protoID);
            if (InstanceID != null)
            {
                serializer_.SerializeMember("InstanceID", InstanceID);
            }
            // new DateTime() equals DateTime.MinValue, so an unset time is skipped and reloads as
            // MinValue.
            if (!StartTime.Equals(new DateTime()))
            {
                serializer_.SerializeMember("StartTime", StartTime);
            }
            if (!EndTime.Equals(new DateTime()))
            {
                serializer_.SerializeMember("EndTime", EndTime);
            }
            if (Values != null)
            {
                serializer_.SerializeMember("Values", Values);
            }
        }

        /// <summary>
        /// Unknown or null member names are ignored rather than reported, and the version byte is
        /// not read.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            string str = member_;
            if (str != null)
            {
                switch (str)
                {
                    case "_protoID":
                    {
                        // Going through the _protoID setter replaces ProtoEvent with the event of
                        // that ID from RPGData.LoadedData.
                        _protoID = Convert.ToInt32(value_);
                        return;
                    }
                    case "InstanceID":
                    {
                        InstanceID = (string)value_;
                        return;
                    }
                    case "StartTime":
                    {
                        StartTime = (DateTime)value_;
                        return;
                    }
                    case "EndTime":
                    {
                        EndTime = (DateTime)value_;
                        return;
                    }
                    case "Values":
                    {
                        Values = (Dictionary<string, object>)value_;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Empty hooks that subclasses can override.
        /// </summary>
        public virtual void PostObjectDeserialize()
        {
        }

        public virtual void PreObjectSerialize()
        {
        }

        /// <summary>
        /// Returns false for every member and exception; subclasses can override it.
        /// </summary>
        public virtual bool MemberDeserializationError(string member_, Exception exception_)
        {
            return false;
        }

        /// <summary>
        /// ProtoEvent is returned as the object itself, not as its ID, and the times come back
        /// boxed as DateTime. Unknown and null keys throw ArgumentException.
        /// </summary>
        public object ScriptGet(object key_)
        {
            string str = key_ != null ? key_.ToString() : null;
            switch (str)
            {
                case "end_time":
                {
                    return EndTime;
                }
                case "instance_id":
                {
                    return InstanceID;
                }
                case "proto_event":
                {
                    return ProtoEvent;
                }
                case "start_time":
                {
                    return StartTime;
                }
                case "values":
                {
                    return Values;
                }
            }
            throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
        }

        /// <summary>
        /// True for the five listed keys regardless of their values, false for null and any other
        /// key.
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
                case "end_time":
                case "instance_id":
                case "proto_event":
                case "start_time":
                case "values":
                {
                    return true;
                }
            }
            return false;
        }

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
                case "end_time":
                {
                    result_ = EndTime;
                    return true;
                }
                case "instance_id":
                {
                    result_ = InstanceID;
                    return true;
                }
                case "proto_event":
                {
                    result_ = ProtoEvent;
                    return true;
                }
                case "start_time":
                {
                    result_ = StartTime;
                    return true;
                }
                case "values":
                {
                    result_ = Values;
                    return true;
                }
            }
            result_ = null;
            return false;
        }

        /// <summary>
        /// Bridges the stored ID and the ProtoEvent reference: the getter gives 0 when no event is
        /// set, and the setter always overwrites ProtoEvent with the lookup result.
        /// </summary>
        protected int _protoID
        {
            get
            {
                ProtoScheduledEvent protoScheduledEvent = ProtoEvent;
                if (protoScheduledEvent == null)
                {
                    return 0;
                }
                return protoScheduledEvent.ProtoID;
            }
            set
            {
                ProtoEvent = RPGData.LoadedData.GetByID<ProtoScheduledEvent>(value);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: null event, data_ not a
        /// Dictionary&lt;string, object&gt;, then a missing "id", "absStart" or "absEnd". Each
        /// failure passes a message naming the event to onError_ through SafeInvoke, leaves result_
        /// null and returns false.
        /// </summary>
        public static bool TryParse(object data_, ProtoScheduledEvent event_, Dictionary<string, object> values_, out SchedulerEntry result_, Action<string> onError_)
        {
            result_ = null;
            if (event_ == null)
            {
                HelperExtensions.SafeInvoke<string>(onError_, "SchedulerEntry.Parse - event_ == null");
                return false;
            }
            // The as cast yields null for any other type, including a dictionary with different
            // type arguments such as Dictionary<string, string>.
            Dictionary<string, object> entryData = data_ as Dictionary<string, object>;
            if (entryData == null)
            {
                HelperExtensions.SafeInvoke<string>(onError_, string.Format("SchedulerEntry.Parse - '{0}' data_ is not a Dictionary", event_.Name));
                return false;
            }
            if (!entryData.ContainsKey("id"))
            {
                HelperExtensions.SafeInvoke<string>(onError_, string.Format("SchedulerEntry.Parse - '{0}' data_ missing 'id'", event_.Name));
                return false;
            }
            if (!entryData.ContainsKey("absStart"))
            {
                HelperExtensions.SafeInvoke<string>(onError_, string.Format("SchedulerEntry.Parse - '{0}' data_ missing 'absStart'", event_.Name));
                return false;
            }
            // Only the presence of each key is checked; the values are converted by
            // GetOrDefaultAs, with null or 0 as the fallback, and absEnd is not compared with
            // absStart, so an end earlier than the start still parses.
            if (entryData.ContainsKey("absEnd"))
            {
                string instanceId = entryData.GetOrDefaultAs<string>("id", null);
                long startMs = entryData.GetOrDefaultAs<long>("absStart", 0L);
                long endMs = entryData.GetOrDefaultAs<long>("absEnd", 0L);
                // Both long values are passed to TimeUtils.FromMillisecondsSinceUnixEpoch. values_
                // is assigned as is, so the entry shares that same dictionary instance with the
                // caller.
                result_ = new SchedulerEntry()
                {
                    ProtoEvent = event_,
                    InstanceID = instanceId,
                    StartTime = TimeUtils.FromMillisecondsSinceUnixEpoch(startMs),
                    EndTime = TimeUtils.FromMillisecondsSinceUnixEpoch(endMs),
                    Values = values_
                };
                return true;
            }
            HelperExtensions.SafeInvoke<string>(onError_, string.Format("SchedulerEntry.Parse - '{0}' data_ missing 'absEnd'", event_.Name));
            return false;
        }

        public override string ToString()
        {
            // Shows "<missing>" in place of the event name when ProtoEvent is null, for example
            // "SchedulerEntry <missing> abc".
            return string.Format("SchedulerEntry {0} {1}", (ProtoEvent != null ? ProtoEvent.Name : "<missing>"), InstanceID);
        }
    }
}
