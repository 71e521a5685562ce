/*
 * Describes an encounter prototype: a sim object definition that adds one enemy battle formation
 * to what its base class carries. Serialize and Deserialize exchange that formation with the
 * member serializer by member name and hand every other member to the base class. ScriptGet,
 * ScriptIsSet and ScriptTryGet share one fixed table of snake_case keys and send any other key on
 * to _scriptDefault. Generate supplies the generated runtime type for this prototype.
 */
namespace EVVONEX.PELMEVEL.RPG
{
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Serialization;
    using EVVONEX.Core.Values;
    using EVVONEX.PELMEVEL.ProtoData;

    [ProtoName("encounter")]
    [RecursiveImport(true)]
    public class ProtoEncounter : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Filled from the '.enemy_formation' schema path and returned for the script key
        /// 'enemy_formation'; it may stay null, and then nothing is written for it.
        /// </summary>
        [ProtoSchema(".enemy_formation")]
        public ProtoBattleFormation EnemyFormation;

        #region Serialization

        /// <summary>
        /// Format version for this class's members; Deserialize here does not branch on the version
        /// it receives and only forwards it to the base class.
        /// </summary>
        public byte        VERSION   { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void        Serialize       (IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // Skipped when null, so a missing formation is absent from the output and the field
            // stays null after reading back. The key comes from nameof, so renaming the field
            // changes the stored name, and data stored under the old name would no longer match
            // this case.
            if (this.EnemyFormation != null) serializer_.SerializeMember(nameof(this.EnemyFormation), this.EnemyFormation);
        }
        /// <summary>
        /// Routes one stored member by the name Serialize gave it.
        /// </summary>
        public void        Deserialize     (byte version_, string member_, object value_)
        {
            switch (member_)
            {
                // The cast throws InvalidCastException if the stored value is not a
                // ProtoBattleFormation; a null value clears the field.
                case nameof(this.EnemyFormation): this.EnemyFormation = (ProtoBattleFormation)value_; break;
                // Names not handled here, including every inherited member, go to the base class.
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        /// <summary>
        /// The key is turned into text with ToString, so non-string keys work when their text
        /// matches, and matching is exact and case-sensitive: 'enemy_formation' returns
        /// EnemyFormation while 'Enemy_Formation' falls to the default branch.
        /// </summary>
        public object      ScriptGet       (object key_)
        {
            // A null key gives a null string, which matches no case and goes to the default
            // branch.
            switch (key_?.ToString())
            {
                case ("abilities"            ): return this.Abilities;
                case ("actions"              ): return this.Actions;
                case ("child_added"          ): return this.ChildAdded;
                case ("child_removed"        ): return this.ChildRemoved;
                case ("children"             ): return this.Children;
                case ("components"           ): return this.Components;
                case ("create"               ): return this.Create;
                case ("default_action_handler"): return this.DefaultActionHandler;
                case ("dispatch_parent_actions"): return this.DispatchParentActions;
                case ("enemy_formation"      ): return this.EnemyFormation;
                case ("events"               ): return this.EventHandlers;
                case ("name"                 ): return this.Name;
                case ("named_effects"        ): return this.NamedEffects;
                case ("params"               ): return this.Params;
                case ("persisted_params"     ): return this.PersistedParams;
                case ("proto_id"             ): return this.ProtoID;
                case ("proto_values"         ): return this.ProtoValues;
                case ("remove"               ): return this.Remove;
                case ("requirements"         ): return this.Requirements;
                case ("script_name"          ): return this.ScriptName;
                case ("tables"               ): return this.Tables;
                case ("tags"                 ): return this.Tags;
                case ("ux"                   ): return this.UX;
                case ("values"               ): return this.Values;
                // Unlisted keys go to the inspectable view of _scriptDefault; if that view is null
                // the result is null rather than an error.
                default                       : return this._scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
            }
        }
        /// <summary>
        /// Returns true for every listed key even when the member's value is null, so it tells
        /// whether the key is known, not whether a value is present.
        /// </summary>
        public bool        ScriptIsSet     (object key_)
        {
            switch (key_?.ToString())
            {
                case ("abilities"            ): return true;
                case ("actions"              ): return true;
                case ("child_added"          ): return true;
                case ("child_removed"        ): return true;
                case ("children"             ): return true;
                case ("components"           ): return true;
                case ("create"               ): return true;
                case ("default_action_handler"): return true;
                case ("dispatch_parent_actions"): return true;
                case ("enemy_formation"      ): return true;
                case ("events"               ): return true;
                case ("name"                 ): return true;
                case ("named_effects"        ): return true;
                case ("params"               ): return true;
                case ("persisted_params"     ): return true;
                case ("proto_id"             ): return true;
                case ("proto_values"         ): return true;
                case ("remove"               ): return true;
                case ("requirements"         ): return true;
                case ("script_name"          ): return true;
                case ("tables"               ): return true;
                case ("tags"                 ): return true;
                case ("ux"                   ): return true;
                case ("values"               ): return true;
                // For other keys the answer is false when _scriptDefault is null and otherwise
                // comes from the default object.
                default                       : return this._scriptDefault != null && this._scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
            }
        }
        /// <summary>
        /// Same key table as ScriptGet; listed keys succeed even with a null value, and unknown
        /// keys report failure through the return value.
        /// </summary>
        public bool        ScriptTryGet    (object key_, out object result_)
        {
            IScriptInspectable script;
            switch (key_?.ToString())
            {
                case ("abilities"            ): result_ = this.Abilities; return true;
                case ("actions"              ): result_ = this.Actions; return true;
                case ("child_added"          ): result_ = this.ChildAdded; return true;
                case ("child_removed"        ): result_ = this.ChildRemoved; return true;
                case ("children"             ): result_ = this.Children; return true;
                case ("components"           ): result_ = this.Components; return true;
                case ("create"               ): result_ = this.Create; return true;
                case ("default_action_handler"): result_ = this.DefaultActionHandler; return true;
                case ("dispatch_parent_actions"): result_ = this.DispatchParentActions; return true;
                case ("enemy_formation"      ): result_ = this.EnemyFormation; return true;
                case ("events"               ): result_ = this.EventHandlers; return true;
                case ("name"                 ): result_ = this.Name; return true;
                case ("named_effects"        ): result_ = this.NamedEffects; return true;
                case ("params"               ): result_ = this.Params; return true;
                case ("persisted_params"     ): result_ = this.PersistedParams; return true;
                case ("proto_id"             ): result_ = this.ProtoID; return true;
                case ("proto_values"         ): result_ = this.ProtoValues; return true;
                case ("remove"               ): result_ = this.Remove; return true;
                case ("requirements"         ): result_ = this.Requirements; return true;
                case ("script_name"          ): result_ = this.ScriptName; return true;
                case ("tables"               ): result_ = this.Tables; return true;
                case ("tags"                 ): result_ = this.Tags; return true;
                case ("ux"                   ): result_ = this.UX; return true;
                case ("values"               ): result_ = this.Values; return true;
                // With no inspectable default the lookup fails with a null result instead of
                // throwing.
                default                       : script = this._scriptDefault.AsScriptInspectable();
                                                if (script != null)
                                                { return script.ScriptTryGet(key_, out result_); }
                                                else { result_ = null; return false; }
            }
        }

        #endregion Serialization

        /// <summary>
        /// A fresh GeneratedEncounter on every call, so no generated instance is shared between
        /// callers.
        /// </summary>
        protected override Generated.GeneratedSimObject Generate()
        {
            return new Generated.GeneratedEncounter();
        }
    }
}
