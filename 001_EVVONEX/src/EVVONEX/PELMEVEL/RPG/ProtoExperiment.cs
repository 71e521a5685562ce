/*
 * Defines an experiment prototype: a value collection that adds a key, a group list and an effect
 * for the session start. Serialize writes the base members first and then Key, StartSession and
 * Groups when they are set, and Deserialize routes those three names back and passes all others to
 * the base. The script accessors expose a fixed key table mixing these fields with inherited ones
 * and fall back to the Values collection for any other key.
 */
namespace EVVONEX.PELMEVEL.RPG
{
    using EVVONEX.PELMEVEL.Sim;
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Serialization;
    using EVVONEX.Core.Values;
    using EVVONEX.PELMEVEL.ProtoData;
    using EVVONEX.PELMEVEL.RPG.Generated;

    [RecursiveImport(true)]
    public class ProtoExperiment : ProtoValueCollection, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        [ProtoSchema("@key")]
        public string      Key;
        [ProtoSchema("@groups")]
        public string      GroupsString;
        [ProtoSchema(".start_session"     )]
        public ProtoEffect StartSession;

        /// <summary>
        /// Carries no schema attribute, unlike GroupsString; it is the form Serialize writes and
        /// the script key 'groups' returns.
        /// </summary>
        public string[]    Groups;

        #region Serialization

        public byte        VERSION   { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void        Serialize       (IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // Each field is written only when non-null, so absent fields keep their null default
            // after reading back.
            if (this.Key != null) serializer_.SerializeMember(nameof(this.Key), this.Key);
            if (this.StartSession != null) serializer_.SerializeMember(nameof(this.StartSession), this.StartSession);
            if (this.Groups != null) serializer_.SerializeMember(nameof(this.Groups), this.Groups);
        }
        public void        Deserialize     (byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(this.Key         ): this.Key          = (string)value_; break;
                case nameof(this.StartSession): this.StartSession = (ProtoEffect)value_; break;
                // The stored value must be a string array; any other type throws
                // InvalidCastException here.
                case nameof(this.Groups      ): this.Groups       = (string[])value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public object      ScriptGet       (object key_)
        {
            switch (key_?.ToString())
            {
                case ("groups"          ): return this.Groups;
                case ("icon"            ): return this.Icon;
                case ("key"             ): return this.Key;
                case ("params"          ): return this.Params;
                // Script keys do not always match member names: 'sharedfetch' returns
                // SharedKeyFetch and 'sharedparams' returns SharedKeyParams.
                case ("sharedfetch"     ): return this.SharedKeyFetch;
                case ("sharedkey"       ): return this.SharedKey;
                case ("sharedlifetime"  ): return this.SharedLifetime;
                case ("sharedparams"    ): return this.SharedKeyParams;
                case ("start_session"   ): return this.StartSession;
                case ("tags"            ): return this.Tags;
                case ("value"           ): return this.Value;
                case ("values"          ): return this.Values;
                // Unknown keys are looked up in the Values collection, not in _scriptDefault as
                // ProtoEncounter does; the result is null if Values gives no inspectable view.
                default                  : return this.Values.AsScriptInspectable()?.ScriptGet(key_);
            }
        }
        public bool        ScriptIsSet     (object key_)
        {
            switch (key_?.ToString())
            {
                case ("groups"          ): return true;
                case ("icon"            ): return true;
                case ("key"             ): return true;
                case ("params"          ): return true;
                case ("sharedfetch"     ): return true;
                case ("sharedkey"       ): return true;
                case ("sharedlifetime"  ): return true;
                case ("sharedparams"    ): return true;
                case ("start_session"   ): return true;
                case ("tags"            ): return true;
                case ("value"           ): return true;
                case ("values"          ): return true;
                // False when Values is null; listed keys stay true even when their values are
                // null.
                default                  : return this.Values != null && this.Values.AsScriptInspectable().ScriptIsSet(key_);
            }
        }
        public bool        ScriptTryGet    (object key_, out object result_)
        {
            IScriptInspectable script;
            switch (key_?.ToString())
            {
                case ("groups"          ): result_ = this.Groups; return true;
                case ("icon"            ): result_ = this.Icon; return true;
                case ("key"             ): result_ = this.Key; return true;
                case ("params"          ): result_ = this.Params; return true;
                case ("sharedfetch"     ): result_ = this.SharedKeyFetch; return true;
                case ("sharedkey"       ): result_ = this.SharedKey; return true;
                case ("sharedlifetime"  ): result_ = this.SharedLifetime; return true;
                case ("sharedparams"    ): result_ = this.SharedKeyParams; return true;
                case ("start_session"   ): result_ = this.StartSession; return true;
                case ("tags"            ): result_ = this.Tags; return true;
                case ("value"           ): result_ = this.Value; return true;
                case ("values"          ): result_ = this.Values; return true;
                // Same fallback as ScriptGet; without an inspectable view the lookup fails with a
                // null result.
                default                  : script = this.Values.AsScriptInspectable();
                                           if (script != null)
                                           { return script.ScriptTryGet(key_, out result_); }
                                           else { result_ = null; return false; }
            }
        }

        #endregion Serialization
    }
}
