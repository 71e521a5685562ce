/*
 * Exposes a prototype element's properties to the scripting layer through a fixed table of 23
 * string keys, such as "abilities", "name" and "values". ScriptGet, ScriptIsSet and ScriptTryGet
 * switch over the same keys in the same order and map each key to the same property, so adding or
 * renaming a key means editing all three switches. A key that none of the switches knows is passed
 * on to whatever _scriptDefault yields through AsScriptInspectable, which lets a default object
 * supply further keys. VERSION and the explicit PackageID fill in the serialization interfaces
 * with constant values.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoName("element")]
	public class ProtoElement : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
        /// <summary>
        /// Has an empty body, so construction adds nothing beyond what the base class sets up.
        /// </summary>
        public ProtoElement()
        {

        }

        /// <summary>
        /// Always returns 0, so every instance reports the same version whatever its contents.
        /// </summary>
        public byte VERSION
        {
            get { return 0; }
        }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IBFSerializablePackageID
        /// reference, and it returns null on every call.
        /// </summary>
        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        #region IScriptInspectable

        /// <summary>
        /// Turns the key into a string with ToString and matches it exactly and case-sensitively,
        /// so a boxed "Name" does not match "name". A null key is never passed to ToString; it
        /// matches no case and goes straight to the default object.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "abilities":
                    return this.Abilities;
                case "actions":
                    return this.Actions;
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
                case "default_action_handler":
                    return this.DefaultActionHandler;
                case "dispatch_parent_actions":
                    return this.DispatchParentActions;
                // The script key "events" reads the EventHandlers property, so the key and the
                // member name differ here, unlike most other entries.
                case "events":
                    return this.EventHandlers;
                case "name":
                    return this.Name;
                case "named_effects":
                    return this.NamedEffects;
                case "params":
                    return this.Params;
                case "persisted_params":
                    return this.PersistedParams;
                case "proto_id":
                    return this.ProtoID;
                case "proto_values":
                    return this.ProtoValues;
                case "remove":
                    return this.Remove;
                case "requirements":
                    return this.Requirements;
                case "script_name":
                    return this.ScriptName;
                case "tables":
                    return this.Tables;
                case "tags":
                    return this.Tags;
                case "ux":
                    return this.UX;
                case "values":
                    return this.Values;
            }
            // As in ScriptIsSet and ScriptTryGet, an unknown key with no default object returns
            // null.
            return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
        }

        /// <summary>
        /// Returns true for every listed key without looking at the property, so a key counts as
        /// set even when its value is null or empty.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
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
                case "events":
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
            }
            // For unknown keys, checks _scriptDefault for null before calling AsScriptInspectable
            // on it, so an element with no default object answers false. For example, "foo" with
            // no default gives false, while "tags" gives true in all cases.
            return _scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
        }

        /// <summary>
        /// Resolves keys like ScriptGet but also reports whether the key was recognized. Every
        /// listed key returns true even when the stored value is null, so callers can tell "known
        /// but empty" apart from "unknown".
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "abilities":
                    result_ = this.Abilities;
                    return true;
                case "actions":
                    result_ = this.Actions;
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
                case "default_action_handler":
                    result_ = this.DefaultActionHandler;
                    return true;
                case "dispatch_parent_actions":
                    result_ = this.DispatchParentActions;
                    return true;
                case "events":
                    result_ = this.EventHandlers;
                    return true;
                case "name":
                    result_ = this.Name;
                    return true;
                case "named_effects":
                    result_ = this.NamedEffects;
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
                case "remove":
                    result_ = this.Remove;
                    return true;
                case "requirements":
                    result_ = this.Requirements;
                    return true;
                case "script_name":
                    result_ = this.ScriptName;
                    return true;
                case "tables":
                    result_ = this.Tables;
                    return true;
                case "tags":
                    result_ = this.Tags;
                    return true;
                case "ux":
                    result_ = this.UX;
                    return true;
                case "values":
                    result_ = this.Values;
                    return true;
            }
            // Unknown keys are handed to the default object, which then sets both result_ and the
            // return value.
            var scriptInspectable = _scriptDefault.AsScriptInspectable();
            if (scriptInspectable != null) return scriptInspectable.ScriptTryGet(key_, out result_);
            // The out parameter must be assigned on every path, so it is cleared to null before
            // false is returned when there is no default to ask.
            result_ = null;
            return false;
        }
        #endregion // IScriptInspectable
	}
}
