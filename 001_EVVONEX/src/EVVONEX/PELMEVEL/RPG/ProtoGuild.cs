/*
 * Defines a guild's prototype data: its nationalities, server errors, ranks, and one Requirement
 * per guild action such as create, join, invite, kick and the rename/motd/motto/open-invite
 * changes. Serialize runs the base first and then writes every non-null field under its C# field
 * name. Deserialize reverses this one member at a time and hands unrecognised names to the base.
 * ScriptGet, ScriptIsSet and ScriptTryGet map snake_case script keys to the same fields and to
 * members from the base type. Keys they do not recognise fall through to the inherited
 * _scriptDefault object.
 */
using System;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;

namespace EVVONEX.PELMEVEL.RPG {
    /// <summary>
    /// Guild prototype whose fields are bound to schema paths by ProtoSchema attributes. The script
    /// keys used below match those paths without their leading dot or trailing ".*".
    /// </summary>
    [RecursiveImport(true)]
    [ProtoName("guild")]
    public class ProtoGuild : ProtoSimObject, EVVONEX.Core.Serialization.IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID, IScriptInspectable {
        /// <summary>
        /// Each collection field may stay null when its path is absent. In that case Serialize
        /// omits it, and script lookups return null for it.
        /// </summary>
        [ProtoSchema(".nationalities.*", As.Type)]
        public List<Nationality> Nationalities;

        [ProtoSchema(".server_errors", As.Type)]
        public ProtoServerError ServerErrors;

        [ProtoSchema(".ranks.*", As.Type)]
        public List<ProtoGuildRank> Ranks;

        /// <summary>
        /// Each Requirement may be null. A null requirement is left out of Serialize, but
        /// ScriptIsSet still reports its key as set.
        /// </summary>
        [ProtoSchema(".create_requirement", As.Type)]
        public Requirement CreateRequirement;

        [ProtoSchema(".join_requirement", As.Type)]
        public Requirement JoinRequirement;

        [ProtoSchema(".invite_requirement", As.Type)]
        public Requirement InviteRequirement;

        [ProtoSchema(".kick_requirement", As.Type)]
        public Requirement KickRequirement;

        [ProtoSchema(".change_name_requirement", As.Type)]
        public Requirement ChangeNameRequirement;

        [ProtoSchema(".change_motd_requirement", As.Type)]
        public Requirement ChangeMOTDRequirement;

        [ProtoSchema(".change_motto_requirement", As.Type)]
        public Requirement ChangeMottoRequirement;

        [ProtoSchema(".change_is_open_invite_requirement", As.Type)]
        public Requirement ChangeIsOpenInviteRequirement;

        #region IBFSerializable

        /// <summary>
        /// Fixed at 0. Deserialize does not branch on version_ itself; it only forwards it to the
        /// base for members it doesn't handle.
        /// </summary>
        public byte VERSION {
            get { return 0; }
        }

        /// <summary>
        /// Implemented explicitly, so it is only reachable through the interface; it returns null
        /// for this type.
        /// </summary>
        string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID {
            get { return null; }
        }

        /// <summary>
        /// The base members go first so the base's own fields are written before this class's. The
        /// string names passed here must match the Deserialize cases exactly, or those members will
        /// be routed to base.Deserialize on read.
        /// </summary>
        public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_) {
            base.Serialize(serializer_);

            // Null fields are skipped. After a round trip they remain at their default null,
            // because Deserialize is never called for them.
            if (Nationalities != null) {
                serializer_.SerializeMember("Nationalities", Nationalities, null, false);
            }

            if (ServerErrors != null) {
                serializer_.SerializeMember("ServerErrors", ServerErrors, null, false);
            }

            if (Ranks != null) {
                serializer_.SerializeMember("Ranks", Ranks, null, false);
            }

            if (CreateRequirement != null) {
                serializer_.SerializeMember("CreateRequirement", CreateRequirement, null, false);
            }

            if (JoinRequirement != null) {
                serializer_.SerializeMember("JoinRequirement", JoinRequirement, null, false);
            }

            if (InviteRequirement != null) {
                serializer_.SerializeMember("InviteRequirement", InviteRequirement, null, false);
            }

            if (KickRequirement != null) {
                serializer_.SerializeMember("KickRequirement", KickRequirement, null, false);
            }

            if (ChangeNameRequirement != null) {
                serializer_.SerializeMember("ChangeNameRequirement", ChangeNameRequirement, null, false);
            }

            if (ChangeMOTDRequirement != null) {
                serializer_.SerializeMember("ChangeMOTDRequirement", ChangeMOTDRequirement, null, false);
            }

            if (ChangeMottoRequirement != null) {
                serializer_.SerializeMember("ChangeMottoRequirement", ChangeMottoRequirement, null, false);
            }

            if (ChangeIsOpenInviteRequirement != null) {
                serializer_.SerializeMember("ChangeIsOpenInviteRequirement", ChangeIsOpenInviteRequirement, null, false);
            }
        }

        /// <summary>
        /// Called once per stored member. Each case casts value_ directly, so a value of the wrong
        /// runtime type throws InvalidCastException, while a null value is accepted and stored as
        /// null.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_) {
            switch (member_) {
            case "Nationalities":
                Nationalities = (List<Nationality>)value_;
                break;
            case "ServerErrors":
                ServerErrors= (ProtoServerError)value_;
                break;
            case "Ranks":
                Ranks = (List<ProtoGuildRank>)value_;
                break;
            case "CreateRequirement":
                CreateRequirement = (EVVONEX.PELMEVEL.ProtoData.Requirement)value_;
                break;
            case "JoinRequirement":
                JoinRequirement = (EVVONEX.PELMEVEL.ProtoData.Requirement)value_;
                break;
            case "InviteRequirement":
                InviteRequirement = (EVVONEX.PELMEVEL.ProtoData.Requirement)value_;
                break;
            case "KickRequirement":
                KickRequirement = (EVVONEX.PELMEVEL.ProtoData.Requirement)value_;
                break;
            case "ChangeNameRequirement":
                ChangeNameRequirement = (EVVONEX.PELMEVEL.ProtoData.Requirement)value_;
                break;
            case "ChangeMOTDRequirement":
                ChangeMOTDRequirement = (EVVONEX.PELMEVEL.ProtoData.Requirement)value_;
                break;
            case "ChangeMottoRequirement":
                ChangeMottoRequirement = (EVVONEX.PELMEVEL.ProtoData.Requirement)value_;
                break;
            case "ChangeIsOpenInviteRequirement":
                ChangeIsOpenInviteRequirement = (EVVONEX.PELMEVEL.ProtoData.Requirement)value_;
                break;
            // Names not declared in this class, such as those written by base.Serialize, are
            // passed on with the same version and value.
            default:
                base.Deserialize(version_, member_, value_);
                break;
            }
        }

        #endregion

        #region IScriptObject

        /// <summary>
        /// The key is matched through ToString with C#'s ordinal, case-sensitive string switch, so
        /// "Name" misses "name" and goes to default. A null key becomes a null string, matches no
        /// case, and also reaches default, where the original key_ object is forwarded.
        /// </summary>
        public object ScriptGet(object key_) {
            switch (key_ == null ? null : key_.ToString()) {
            // Keys are listed alphabetically. Many of them (abilities, actions, children, params,
            // tags and others) read members not declared in this class, so they come from the base
            // type.
            case "abilities":
                return this.Abilities;
            case "actions":
                return this.Actions;
            case "change_is_open_invite_requirement":
                return this.ChangeIsOpenInviteRequirement;
            case "change_motd_requirement":
                return this.ChangeMOTDRequirement;
            case "change_motto_requirement":
                return this.ChangeMottoRequirement;
            case "change_name_requirement":
                return this.ChangeNameRequirement;
            case "child_added":
                return this.ChildAdded;
            case "child_removed":
                return this.ChildRemoved;
            case "children":
                return this.Children;
            case "components":
                return this.Components;
            case "create":
                return this.Create;
            case "create_requirement":
                return this.CreateRequirement;
            case "default_action_handler":
                return this.DefaultActionHandler;
            case "dispatch_parent_actions":
                return this.DispatchParentActions;
            // The key differs from the member name here: "events" reads EventHandlers.
            case "events":
                return this.EventHandlers;
            case "invite_requirement":
                return this.InviteRequirement;
            case "join_requirement":
                return this.JoinRequirement;
            case "kick_requirement":
                return this.KickRequirement;
            case "name":
                return this.Name;
            case "named_effects":
                return this.NamedEffects;
            case "nationalities":
                return this.Nationalities;
            case "params":
                return this.Params;
            case "persisted_params":
                return this.PersistedParams;
            case "proto_id":
                return this.ProtoID;
            case "proto_values":
                return this.ProtoValues;
            case "ranks":
                return this.Ranks;
            case "remove":
                return this.Remove;
            case "requirements":
                return this.Requirements;
            case "script_name":
                return this.ScriptName;
            case "server_errors":
                return this.ServerErrors;
            case "tables":
                return this.Tables;
            case "tags":
                return this.Tags;
            case "ux":
                return UX;
            case "values":
                return this.Values;
            // Unknown keys are forwarded to _scriptDefault; with none the result is null, as
            // ScriptIsSet gives false.
            default:
                return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        /// <summary>
        /// A known key returns true whatever its value, so "create_requirement" is reported as set
        /// even while CreateRequirement is null. "Set" here means the key is recognised, not that
        /// it holds a value.
        /// </summary>
        public bool ScriptIsSet(object key_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "abilities":
                return true;
            case "actions":
                return true;
            case "change_is_open_invite_requirement":
                return true;
            case "change_motd_requirement":
                return true;
            case "change_motto_requirement":
                return true;
            case "change_name_requirement":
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
            case "create_requirement":
                return true;
            case "default_action_handler":
                return true;
            case "dispatch_parent_actions":
                return true;
            case "events":
                return true;
            case "invite_requirement":
                return true;
            case "join_requirement":
                return true;
            case "kick_requirement":
                return true;
            case "name":
                return true;
            case "named_effects":
                return true;
            case "nationalities":
                return true;
            case "params":
                return true;
            case "persisted_params":
                return true;
            case "proto_id":
                return true;
            case "proto_values":
                return true;
            case "ranks":
                return true;
            case "remove":
                return true;
            case "requirements":
                return true;
            case "script_name":
                return true;
            case "server_errors":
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
                // Without a _scriptDefault the answer is false. Otherwise the decision is
                // delegated to that object's inspectable view with the original key.
                return _scriptDefault == null ? false : _scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
            }
        }
        
        /// <summary>
        /// Uses the same key table as ScriptGet. The out parameter is assigned on every path, and a
        /// known key returns true even when result_ is null.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "abilities":
                result_ = this.Abilities;
                return true;
            case "actions":
                result_ = this.Actions;
                return true;
            case "change_is_open_invite_requirement":
                result_ = this.ChangeIsOpenInviteRequirement;
                return true;
            case "change_motd_requirement":
                result_ = this.ChangeMOTDRequirement;
                return true;
            case "change_motto_requirement":
                result_ = this.ChangeMottoRequirement;
                return true;
            case "change_name_requirement":
                result_ = this.ChangeNameRequirement;
                return true;
            case "child_added":
                result_ = this.ChildAdded;
                return true;
            case "child_removed":
                result_ = this.ChildRemoved;
                return true;
            case "children":
                result_ = this.Children;
                return true;
            case "components":
                result_ = this.Components;
                return true;
            case "create":
                result_ = this.Create;
                return true;
            case "create_requirement":
                result_ = this.CreateRequirement;
                return true;
            case "default_action_handler":
                result_ = this.DefaultActionHandler;
                return true;
            case "dispatch_parent_actions":
                result_ = this.DispatchParentActions;
                return true;
            case "events":
                result_ = this.EventHandlers;
                return true;
            case "invite_requirement":
                result_ = this.InviteRequirement;
                return true;
            case "join_requirement":
                result_ = this.JoinRequirement;
                return true;
            case "kick_requirement":
                result_ = this.KickRequirement;
                return true;
            case "name":
                result_ = this.Name;
                return true;
            case "named_effects":
                result_ = this.NamedEffects;
                return true;
            case "nationalities":
                result_ = this.Nationalities;
                return true;
            case "params":
                result_ = this.Params;
                return true;
            case "persisted_params":
                result_ = this.PersistedParams;
                return true;
            case "proto_id":
                result_ = this.ProtoID;
                return true;
            case "proto_values":
                result_ = this.ProtoValues;
                return true;
            case "ranks":
                result_ = this.Ranks;
                return true;
            case "remove":
                result_ = this.Remove;
                return true;
            case "requirements":
                result_ = this.Requirements;
                return true;
            case "script_name":
                result_ = this.ScriptName;
                return true;
            case "server_errors":
                result_ = this.ServerErrors;
                return true;
            case "tables":
                result_ = this.Tables;
                return true;
            case "tags":
                result_ = this.Tags;
                return true;
            case "ux":
                result_ = UX;
                return true;
            case "values":
                result_ = this.Values;
                return true;
            // Unknown keys are delegated to _scriptDefault's inspectable view. If that view is
            // null, the method reports failure with a null result instead of throwing.
            default:
                var scriptArray = _scriptDefault.AsScriptInspectable();
                if (scriptArray != null) {
                    return scriptArray.ScriptTryGet(key_, out result_);
                } else {
                    result_ = null;
                    return false;
                }
            }
        }

        #endregion

    }
}
