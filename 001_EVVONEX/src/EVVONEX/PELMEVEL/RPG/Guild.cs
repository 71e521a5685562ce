/*
 * Wraps one guild as a scripted object. A ProtoGuild template and the running Simulation produce a
 * Context built on the simulation's context and a ValueCollection seeded from the proto's values.
 * Only the proto ID, the simulation and the external values are serialized. Context and values are
 * rebuilt by Initialize, called from the constructor or from PostDeserialize once both proto and
 * simulation are restored. Scripts read three fixed keys directly, and every other key, like the
 * named guild properties, goes through the value collection.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
    public class Guild : IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Leaves proto, simulation, context and values unset; the deserializer fills members, and
        /// PostDeserialize must then run before Values or any guild property is read.
        /// </summary>
        public Guild() { }
        public Guild(ProtoGuild proto_, Simulation sim_)
        {
            if (proto_ == null) throw new ArgumentNullException("proto_");
            if (sim_ == null) throw new ArgumentNullException("sim_");
            _proto = proto_;
            _sim = sim_;
            // Runs last because Initialize reads both _proto and _sim.
            Initialize();
        }

        #region IBFSerializable

        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Each member is written only when set, so a zero proto ID or a null simulation or
            // dictionary is left out and Deserialize keeps that field's default.
            if (_protoID != 0) serializer_.SerializeMember("_protoID", _protoID, null, false);
            if (_sim != null) serializer_.SerializeMember("_sim", _sim, null, false);
            if (_externalValues != null) serializer_.SerializeMember("_externalValues", _externalValues, null, false);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_protoID":
                    // Assigning through the _protoID property resolves the template from
                    // RPGData.LoadedData by ID; Convert.ToInt32 accepts whichever numeric type the
                    // stored value comes back as. Unrecognized member names fall through and are
                    // ignored.
                    _protoID = Convert.ToInt32(value_);
                    break;
                case "_sim":
                    _sim = (Simulation)value_;
                    break;
                case "_externalValues":
                    _externalValues = (Dictionary<string, object>)value_;
                    break;
            }
        }

        public virtual void PostObjectDeserialize() { }

        public virtual void PreObjectSerialize() { }

        public virtual bool MemberDeserializationError(string member_, Exception exception_)
        {
            return false;
        }

        #endregion IBFSerializable

        #region IScriptInspectable

        public object ScriptGet(object key_)
        {
            var key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "external_values":
                    return ExternalValues;
                case "should_sync_data":
                    return ShouldSyncData;
                case "values":
                    return Values;
                default:
                    // Any other key, a null key included, is looked up on the value collection;
                    // the null-conditional yields null when it has no inspectable view.
                    return Values.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        public bool ScriptIsSet(object key_)
        {
            var key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "external_values":
                    return true;
                case "should_sync_data":
                    return true;
                case "values":
                    return true;
                default:
                    // Fixed keys count as set even when their value is null; other keys are false
                    // while the value collection has not been built.
                    return Values != null && Values.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            var key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "external_values":
                    result_ = ExternalValues;
                    return true;
                case "should_sync_data":
                    result_ = ShouldSyncData;
                    return true;
                case "values":
                    result_ = Values;
                    return true;
                default:
                    var target = Values.AsScriptInspectable();
                    if (target != null) return target.ScriptTryGet(key_, out result_);
                    result_ = null;
                    return false;
            }
        }

        #endregion IScriptInspectable

        private int _protoID
        {
            get { return _proto.ProtoID; }
            // Swaps the template only; _values is not rebuilt here, so the new proto's values take
            // effect when Initialize next runs.
            set { _proto = RPGData.LoadedData.GetByID<ProtoGuild>(value); }
        }
        
        public Dictionary<string, object> ExternalValues
        {
            get { return _externalValues; }
            set
            {
                _externalValues = value;
                // Replacing the dictionary clears ShouldSyncData, whereas Deserialize writes the
                // field directly and leaves the flag as it was.
                ShouldSyncData = false;
            }
        }

        public ValueCollection Values
        {
            get { return _values; }
        }

        public bool ShouldSyncData { get; set; }

        public long GuildID
        {
            get { return _values.ScriptInvoke<long>("guild_id"); }
        }

        public string Name
        {
            get { return _values.ScriptInvoke<string>("name"); }
        }

        public string Motto
        {
            get { return _values.ScriptInvoke<string>("motto"); }
        }

        public string MOTD
        {
            get { return _values.ScriptInvoke<string>("motd"); }
        }

        public int? ChannelID
        {
            get
            {
                int channelID;
                // Yields null rather than a number when the "channel_id" lookup fails.
                return _values.ScriptTryGetAs<int>("channel_id", out channelID) ? channelID : (int?)null;
            }
        }

        public void PostDeserialize()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Built on the simulation's context, with "this" and "guild" both bound to this guild;
            // each call replaces the context and value collection outright.
            _context = new Context(_sim.Context);
            _context.Set("this", this);
            _context.Set("guild", this);

            _values = new ValueCollection();
            _values.Initialize(_proto.Values, _context, _sim, null, null);
        }

        private ProtoGuild _proto;
        private Context _context;
        private ValueCollection _values;
        private Simulation _sim;

        private Dictionary<string, object> _externalValues;
    }
}
