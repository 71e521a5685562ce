/*
 * Exposes an achievement prototype to scripts and reads its display text and progress from script
 * entries. ScriptGet, ScriptIsSet and ScriptTryGet map the same 23 string keys to inherited
 * members and send every other key to _scriptDefault, so adding a key means adding it to all three
 * switches. The achievement getters each invoke a named entry in Values, passing the UX context
 * and this object, and cast the result to the requested type.
 */
using System;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Hammer;

namespace EVVONEX.PELMEVEL.ProtoData
{
    [ProtoName( "achievement" )]
    [RecursiveImport( true )]
    public class ProtoAchievement : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        #region Serialization

        public byte VERSION { get { return 0; } }

        /// <summary>
        /// Implemented explicitly, so PackageID is reachable only through an
        /// IBFSerializablePackageID reference; it is always null.
        /// </summary>
        string IBFSerializablePackageID.PackageID { get { return null; } }

        #endregion

        #region Overloads

        /// <summary>
        /// Keys are compared by their ToString text, so a non-string key whose text is "name"
        /// matches the same case; a null key goes straight to the default branch.
        /// </summary>
        public object ScriptGet( object key_ )
        {
            switch ( key_ != null ? key_.ToString() : null )
            {
                case "abilities": return Abilities;
                case "actions": return Actions;
                case "child_added": return ChildAdded;
                case "child_removed": return ChildRemoved;
                case "children": return Children;
                case "components": return Components;
                case "create": return Create;
                case "default_action_handler": return DefaultActionHandler;
                case "dispatch_parent_actions": return DispatchParentActions;
                // The script key "events" maps to the EventHandlers member.
                case "events": return EventHandlers;
                case "name": return Name;
                case "named_effects": return NamedEffects;
                case "params": return Params;
                case "persisted_params": return PersistedParams;
                case "proto_id": return ProtoID;
                case "proto_values": return ProtoValues;
                case "remove": return Remove;
                case "requirements": return Requirements;
                case "script_name": return ScriptName;
                case "tables": return Tables;
                case "tags": return Tags;
                case "ux": return UX;
                case "values": return Values;
                // Unknown keys go to _scriptDefault; with none the result is null, as in ScriptIsSet
                // and ScriptTryGet.
                default: return _scriptDefault.AsScriptInspectable()?.ScriptGet( key_ );
            }
        }

        /// <summary>
        /// Every listed key reports true even when its member currently holds null, so this tells
        /// whether a key is known here, not whether it has a value.
        /// </summary>
        public bool ScriptIsSet( object key_ )
        {
            switch ( key_ != null ? key_.ToString() : null )
            {
                case "abilities": return true;
                case "actions": return true;
                case "child_added": return true;
                case "child_removed": return true;
                case "children": return true;
                case "components": return true;
                case "create": return true;
                case "default_action_handler": return true;
                case "dispatch_parent_actions": return true;
                case "events": return true;
                case "name": return true;
                case "named_effects": return true;
                case "params": return true;
                case "persisted_params": return true;
                case "proto_id": return true;
                case "proto_values": return true;
                case "remove": return true;
                case "requirements": return true;
                case "script_name": return true;
                case "tables": return true;
                case "tags": return true;
                case "ux": return true;
                case "values": return true;
                // An unlisted key counts as set only when _scriptDefault exists and its
                // inspectable view reports that key as set.
                default: return _scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet( key_ );
            }
        }

        /// <summary>
        /// Listed keys always return true with the member's current value in result_; unlisted keys
        /// defer to _scriptDefault's ScriptTryGet, including its success flag.
        /// </summary>
        public bool ScriptTryGet( object key_, out object result_ )
        {
            switch ( key_ != null ? key_.ToString() : null )
            {
                case "abilities": result_ = Abilities; return true;
                case "actions": result_ = Actions; return true;
                case "child_added": result_ = ChildAdded; return true;
                case "child_removed": result_ = ChildRemoved; return true;
                case "children": result_ = Children; return true;
                case "components": result_ = Components; return true;
                case "create": result_ = Create; return true;
                case "default_action_handler": result_ = DefaultActionHandler; return true;
                case "dispatch_parent_actions": result_ = DispatchParentActions; return true;
                case "events": result_ = EventHandlers; return true;
                case "name": result_ = Name; return true;
                case "named_effects": result_ = NamedEffects; return true;
                case "params": result_ = Params; return true;
                case "persisted_params": result_ = PersistedParams; return true;
                case "proto_id": result_ = ProtoID; return true;
                case "proto_values": result_ = ProtoValues; return true;
                case "remove": result_ = Remove; return true;
                case "requirements": result_ = Requirements; return true;
                case "script_name": result_ = ScriptName; return true;
                case "tables": result_ = Tables; return true;
                case "tags": result_ = Tags; return true;
                case "ux": result_ = UX; return true;
                case "values": result_ = Values; return true;
                default:
                    IScriptInspectable defaultInspectable = _scriptDefault.AsScriptInspectable();
                    if ( defaultInspectable != null ) return defaultInspectable.ScriptTryGet( key_, out result_ );
                    // With no default inspectable, result_ is still assigned null before returning
                    // false, as C# requires for an out parameter on every return path.
                    result_ = null;
                    return false;
            }
        }

        #endregion
        #region Achievements

        /// <summary>
        /// Invokes the "title_string" entry of Values, passing the UX context and this achievement;
        /// each getter below follows the same pattern with its own key, so renaming a key in the
        /// script data must be matched here.
        /// </summary>
        public String GetTitleString()
        {
            return Values.ScriptInvoke<String>( "title_string", Hammer.Hammer.UX.Context, this );
        }

        public String GetObjectiveString()
        {
            return Values.ScriptInvoke<String>( "objective_string", Hammer.Hammer.UX.Context, this );
        }

        public String GetDisplayImageString()
        {
            return Values.ScriptInvoke<String>( "display_image", Hammer.Hammer.UX.Context, this );
        }

        public ProtoObject GetDisplayImageProto()
        {
            return Values.ScriptInvoke<ProtoObject>( "display_proto", Hammer.Hammer.UX.Context, this );
        }

        public String GetProgressString()
        {
            return Values.ScriptInvoke<String>( "progress_string", Hammer.Hammer.UX.Context, this );
        }

        /// <summary>
        /// The value is whatever float the "progress_percentage" entry produces; no range is
        /// enforced here, so a script returning 150 yields 150.
        /// </summary>
        public float GetProgressPercentage()
        {
            return Values.ScriptInvoke<float>( "progress_percentage", Hammer.Hammer.UX.Context, this );
        }

        #endregion
    }
}
