/*
 * Describes a command, a ProtoAction that adds the RequiresSync and ServerFirst expressions and a
 * Fetch table of Expressions. It also offers script-callable wrappers for the ScriptCanExecute,
 * ScriptMeetActionReqs and ScriptGetCosts methods, found by reflection on the runtime type.
 * Serialize and Deserialize carry the three fields by C# name and hand everything else to the
 * base. The script accessors share one key table of inherited members, fields and wrappers; keys
 * outside it are looked up on the object from _scriptDefault.AsScriptInspectable(). Each wrapper
 * is built lazily: the MethodInfo is cached in a static field and the bound ScriptFunction in an
 * instance field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL;
namespace EVVONEX.PELMEVEL.ProtoData
{
    /// <summary>
    /// As in ProtoCharacterIconBox, the interfaces are listed on this class, so calls through them
    /// reach the `new` members declared here rather than ProtoAction's.
    /// </summary>
    [RecursiveImport(true)]
    public class ProtoCommand : ProtoAction, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        [ProtoSchema("@sync", Parse.As.Type)]
        public Expression RequiresSync;
        
        [ProtoSchema("@server_first", Parse.As.Type)]
        public Expression ServerFirst;
        
        /// <summary>
        /// Filled from the schema path ".fetch@*" into a string-keyed dictionary. It is serialized
        /// as the single member "Fetch" and returned whole for the script key "fetch". It stays
        /// null when nothing sets it, and Serialize then skips it.
        /// </summary>
        [ProtoSchema(".fetch@*", Parse.As.Type)]
        public Dictionary<string, Expression> Fetch;

        /// <summary>
        /// Static, so the MethodInfo found by the first instance to reach the getter, looked up on
        /// that instance's runtime type, is reused by every ProtoCommand instance afterwards,
        /// subclass instances included.
        /// </summary>
        private static MethodInfo _ScriptMethod_ScriptCanExecute_info_;

        /// <summary>
        /// Per-instance wrapper bound to this object; it is created on the first "can_execute"
        /// lookup and returned unchanged for every later one.
        /// </summary>
        private ScriptFunction _ScriptMethod_ScriptCanExecute;

        private static MethodInfo _ScriptMethod_ScriptMeetActionReqs_info_;

        private ScriptFunction _ScriptMethod_ScriptMeetActionReqs;

        private static MethodInfo _ScriptMethod_ScriptGetCosts_info_;

        private ScriptFunction _ScriptMethod_ScriptGetCosts;

        /// <summary>
        /// Two-step lazy setup. First, if the static cache is empty, it looks up ScriptCanExecute
        /// by name on the runtime type with the Func&lt;IScriptInspectable, Expression, bool&gt;
        /// shape. Then, if the instance cache is empty, it binds that method to this object through
        /// ScriptFunction.Create. The default-params array at the bottom is a static field
        /// initialized before any instance exists, so it is set when this first runs.
        /// </summary>
        private ScriptFunction ScriptMethod_ScriptCanExecute
        {
            get
            {
                _ScriptMethod_ScriptCanExecute_info_ = (_ScriptMethod_ScriptCanExecute_info_ ?? EVVONEX.Core.MemberReferenceExtensions.GetMethod<Func<IScriptInspectable, Expression, bool>>(base.GetType(), "ScriptCanExecute", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy));
                this._ScriptMethod_ScriptCanExecute = (this._ScriptMethod_ScriptCanExecute ?? ScriptFunction.Create(this, _ScriptMethod_ScriptCanExecute_info_, _ScriptMethod_ScriptCanExecute_default_params_, false, false));
                return this._ScriptMethod_ScriptCanExecute;
            }
        }

        /// <summary>
        /// Same pattern for ScriptMeetActionReqs, with the same delegate shape as ScriptCanExecute.
        /// </summary>
        private ScriptFunction ScriptMethod_ScriptMeetActionReqs
        {
            get
            {
                _ScriptMethod_ScriptMeetActionReqs_info_ = (_ScriptMethod_ScriptMeetActionReqs_info_ ?? EVVONEX.Core.MemberReferenceExtensions.GetMethod<Func<IScriptInspectable, Expression, bool>>(base.GetType(), "ScriptMeetActionReqs", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy));
                this._ScriptMethod_ScriptMeetActionReqs = (this._ScriptMethod_ScriptMeetActionReqs ?? ScriptFunction.Create(this, _ScriptMethod_ScriptMeetActionReqs_info_, _ScriptMethod_ScriptMeetActionReqs_default_params_, false, false));
                return this._ScriptMethod_ScriptMeetActionReqs;
            }
        }

        /// <summary>
        /// Same pattern for ScriptGetCosts, whose delegate shape returns List&lt;Cost.Data&gt;
        /// instead of bool.
        /// </summary>
        private ScriptFunction ScriptMethod_ScriptGetCosts
        {
            get
            {
                _ScriptMethod_ScriptGetCosts_info_ = (_ScriptMethod_ScriptGetCosts_info_ ?? EVVONEX.Core.MemberReferenceExtensions.GetMethod<Func<IScriptInspectable, Expression, List<Cost.Data>>>(base.GetType(), "ScriptGetCosts", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy));
                this._ScriptMethod_ScriptGetCosts = (this._ScriptMethod_ScriptGetCosts ?? ScriptFunction.Create(this, _ScriptMethod_ScriptGetCosts_info_, _ScriptMethod_ScriptGetCosts_default_params_, false, false));
                return this._ScriptMethod_ScriptGetCosts;
            }
        }


        public ProtoCommand()
        {
        }


        /// <summary>
        /// Always 0; Deserialize forwards version_ to the base without reading it.
        /// </summary>
        public byte VERSION
        {
            get
            {
                return 0;
            }
        }


        /// <summary>
        /// Null, and reachable only through an IBFSerializablePackageID reference.
        /// </summary>
        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Base members are written first, then RequiresSync, ServerFirst and Fetch only when
        /// non-null. The lazily built script wrappers are never written, so they are rebuilt on
        /// first access after loading.
        /// </summary>
        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (this.RequiresSync != null)
            {
                serializer_.SerializeMember("RequiresSync", this.RequiresSync, null, false);
            }
            if (this.ServerFirst != null)
            {
                serializer_.SerializeMember("ServerFirst", this.ServerFirst, null, false);
            }
            if (this.Fetch != null)
            {
                serializer_.SerializeMember("Fetch", this.Fetch, null, false);
            }
        }


        /// <summary>
        /// Restores the three fields by the names Serialize used and passes all other names to
        /// base.Deserialize. A value of another type makes the cast throw InvalidCastException; for
        /// Fetch that means anything that is not a Dictionary&lt;string, Expression&gt; or a
        /// subclass of it.
        /// </summary>
        public new void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "RequiresSync":
                this.RequiresSync = (Expression)value_;
                break;

                case "ServerFirst":
                this.ServerFirst = (Expression)value_;
                break;

                case "Fetch":
                this.Fetch = (Dictionary<string, Expression>)value_;
                break;

                default:
                base.Deserialize(version_, member_, value_);
                break;
            }
        }


        /// <summary>
        /// Walks an if-chain over the key text, and a null key skips the chain entirely. For
        /// "can_execute", "meet_action_reqs" and "get_costs" it returns the bound ScriptFunction,
        /// building it on the first call, so the same object comes back each time. For example,
        /// "sync" returns RequiresSync, while "foo" misses the chain and yields whatever the
        /// default object's ScriptGet("foo") gives.
        /// </summary>
        public new object ScriptGet(object key_)
        {
            string text = (key_ != null) ? key_.ToString() : null;
            if (text != null)
            {
                if (text == "abilities")
                {
                    return this.Abilities;
                }
                if (text == "action_requirement")
                {
                    return this.ActionRequirement;
                }
                if (text == "actions")
                {
                    return this.Actions;
                }
                if (text == "base")
                {
                    return this.Base;
                }
                if (text == "can_execute")
                {
                    return this.ScriptMethod_ScriptCanExecute;
                }
                if (text == "child_added")
                {
                    return this.ChildAdded;
                }
                if (text == "child_removed")
                {
                    return this.ChildRemoved;
                }
                if (text == "children")
                {
                    return this.Children;
                }
                if (text == "components")
                {
                    return this.Components;
                }
                if (text == "costs")
                {
                    // "costs" returns the Costs member as stored, while "get_costs" below returns
                    // the callable wrapper around ScriptGetCosts.
                    return this.Costs;
                }
                if (text == "create")
                {
                    return this.Create;
                }
                if (text == "default_action_handler")
                {
                    return this.DefaultActionHandler;
                }
                if (text == "dispatch")
                {
                    return this.Dispatch;
                }
                if (text == "dispatch_parent_actions")
                {
                    return this.DispatchParentActions;
                }
                // Here "effects" returns Effects and "named_effects" returns NamedEffects, whereas
                // ProtoCharacterIconBox maps "effects" to NamedEffects; "events" below returns
                // EventHandlers.
                if (text == "effects")
                {
                    return this.Effects;
                }
                if (text == "events")
                {
                    return this.EventHandlers;
                }
                if (text == "fetch")
                {
                    return this.Fetch;
                }
                if (text == "get_costs")
                {
                    return this.ScriptMethod_ScriptGetCosts;
                }
                if (text == "meet_action_reqs")
                {
                    return this.ScriptMethod_ScriptMeetActionReqs;
                }
                // The key "multiple_targets" returns AllowMultipleTargets.
                if (text == "multiple_targets")
                {
                    return this.AllowMultipleTargets;
                }
                if (text == "name")
                {
                    return this.Name;
                }
                if (text == "named_effects")
                {
                    return this.NamedEffects;
                }
                if (text == "params")
                {
                    return this.Params;
                }
                if (text == "persisted_params")
                {
                    return this.PersistedParams;
                }
                if (text == "proto_id")
                {
                    return this.ProtoID;
                }
                if (text == "proto_values")
                {
                    return this.ProtoValues;
                }
                if (text == "remove")
                {
                    return this.Remove;
                }
                if (text == "requirements")
                {
                    return this.Requirements;
                }
                if (text == "script_name")
                {
                    return this.ScriptName;
                }
                if (text == "server_first")
                {
                    return this.ServerFirst;
                }
                if (text == "sync")
                {
                    return this.RequiresSync;
                }
                if (text == "tables")
                {
                    return this.Tables;
                }
                if (text == "tags")
                {
                    return this.Tags;
                }
                if (text == "target_requirement")
                {
                    return this.TargetRequirement;
                }
                if (text == "ux")
                {
                    return this.UX;
                }
                if (text == "values")
                {
                    return this.Values;
                }
            }
            // Falls through for a null or unknown key; a null _scriptDefault gives null, as in
            // ScriptIsSet and ScriptTryGet.
            return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
        }


        /// <summary>
        /// Known keys return true whatever their values. Any other key, including a null key, is
        /// true only when _scriptDefault is non-null and its inspectable reports the key as set;
        /// with no default, "foo" gives false.
        /// </summary>
        public new bool ScriptIsSet(object key_)
        {
            string text = (key_ != null) ? key_.ToString() : null;
            if (text != null)
            {
                // This list must match the keys in ScriptGet and ScriptTryGet; a key present there
                // but absent here would make ScriptIsSet report false while ScriptGet still
                // returns a value.
                if (text == "abilities" || text == "action_requirement" || text == "actions" || text == "base" || text == "can_execute" || text == "child_added" || text == "child_removed" || text == "children" || text == "components" || text == "costs" || text == "create" || text == "default_action_handler" || text == "dispatch" || text == "dispatch_parent_actions" || text == "effects" || text == "events" || text == "fetch" || text == "get_costs" || text == "meet_action_reqs" || text == "multiple_targets" || text == "name" || text == "named_effects" || text == "params" || text == "persisted_params" || text == "proto_id" || text == "proto_values" || text == "remove" || text == "requirements" || text == "script_name" || text == "server_first" || text == "sync" || text == "tables" || text == "tags" || text == "target_requirement" || text == "ux" || text == "values")
                {
                    return true;
                }
            }
            return _scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
        }


        /// <summary>
        /// Same chain as ScriptGet, but with an out value; a known key returns true even when the
        /// value it yields is null.
        /// </summary>
        public new bool ScriptTryGet(object key_, out object result_)
        {
            string text = (key_ != null) ? key_.ToString() : null;
            if (text != null)
            {
                if (text == "abilities")
                {
                    result_ = this.Abilities;
                    return true;
                }
                if (text == "action_requirement")
                {
                    result_ = this.ActionRequirement;
                    return true;
                }
                if (text == "actions")
                {
                    result_ = this.Actions;
                    return true;
                }
                if (text == "base")
                {
                    result_ = this.Base;
                    return true;
                }
                if (text == "can_execute")
                {
                    result_ = this.ScriptMethod_ScriptCanExecute;
                    return true;
                }
                if (text == "child_added")
                {
                    result_ = this.ChildAdded;
                    return true;
                }
                if (text == "child_removed")
                {
                    result_ = this.ChildRemoved;
                    return true;
                }
                if (text == "children")
                {
                    result_ = this.Children;
                    return true;
                }
                if (text == "components")
                {
                    result_ = this.Components;
                    return true;
                }
                if (text == "costs")
                {
                    result_ = this.Costs;
                    return true;
                }
                if (text == "create")
                {
                    result_ = this.Create;
                    return true;
                }
                if (text == "default_action_handler")
                {
                    result_ = this.DefaultActionHandler;
                    return true;
                }
                if (text == "dispatch")
                {
                    result_ = this.Dispatch;
                    return true;
                }
                if (text == "dispatch_parent_actions")
                {
                    result_ = this.DispatchParentActions;
                    return true;
                }
                if (text == "effects")
                {
                    result_ = this.Effects;
                    return true;
                }
                if (text == "events")
                {
                    result_ = this.EventHandlers;
                    return true;
                }
                if (text == "fetch")
                {
                    result_ = this.Fetch;
                    return true;
                }
                if (text == "get_costs")
                {
                    result_ = this.ScriptMethod_ScriptGetCosts;
                    return true;
                }
                if (text == "meet_action_reqs")
                {
                    result_ = this.ScriptMethod_ScriptMeetActionReqs;
                    return true;
                }
                if (text == "multiple_targets")
                {
                    result_ = this.AllowMultipleTargets;
                    return true;
                }
                if (text == "name")
                {
                    result_ = this.Name;
                    return true;
                }
                if (text == "named_effects")
                {
                    result_ = this.NamedEffects;
                    return true;
                }
                if (text == "params")
                {
                    result_ = this.Params;
                    return true;
                }
                if (text == "persisted_params")
                {
                    result_ = this.PersistedParams;
                    return true;
                }
                if (text == "proto_id")
                {
                    result_ = this.ProtoID;
                    return true;
                }
                if (text == "proto_values")
                {
                    result_ = this.ProtoValues;
                    return true;
                }
                if (text == "remove")
                {
                    result_ = this.Remove;
                    return true;
                }
                if (text == "requirements")
                {
                    result_ = this.Requirements;
                    return true;
                }
                if (text == "script_name")
                {
                    result_ = this.ScriptName;
                    return true;
                }
                if (text == "server_first")
                {
                    result_ = this.ServerFirst;
                    return true;
                }
                if (text == "sync")
                {
                    result_ = this.RequiresSync;
                    return true;
                }
                if (text == "tables")
                {
                    result_ = this.Tables;
                    return true;
                }
                if (text == "tags")
                {
                    result_ = this.Tags;
                    return true;
                }
                if (text == "target_requirement")
                {
                    result_ = this.TargetRequirement;
                    return true;
                }
                if (text == "ux")
                {
                    result_ = this.UX;
                    return true;
                }
                if (text == "values")
                {
                    result_ = this.Values;
                    return true;
                }
            }
            // On a miss, the default object's ScriptTryGet sets result_ and decides the return
            // value; without one, result_ is null and the call returns false. This tests the
            // inspectable for null, where ScriptIsSet tests _scriptDefault itself.
            IScriptInspectable scriptInspectable = _scriptDefault.AsScriptInspectable();
            if (scriptInspectable != null)
            {
                return scriptInspectable.ScriptTryGet(key_, out result_);
            }
            result_ = null;
            return false;
        }
        /// <summary>
        /// Each array holds one null element, and the same array is passed to ScriptFunction.Create
        /// for every instance's wrapper of that method.
        /// </summary>
        private static object[] _ScriptMethod_ScriptCanExecute_default_params_ = new object[1];
        private static object[] _ScriptMethod_ScriptMeetActionReqs_default_params_ = new object[1];
        private static object[] _ScriptMethod_ScriptGetCosts_default_params_ = new object[1];
    }
}
