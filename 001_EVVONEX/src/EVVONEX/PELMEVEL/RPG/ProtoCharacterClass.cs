/*
 * Lets scripts read a character-class prototype's members by string key, and passes any key it
 * does not list to the object produced from _scriptDefault. ScriptGet, ScriptIsSet and
 * ScriptTryGet share the same 23-key table. Listed keys are always answered by this object, so
 * they shadow any same-named key of the fallback. Keys are matched on key_?.ToString(), so a null
 * key reaches the default branch of each method.
 */
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoName("character_class")]
	public class ProtoCharacterClass : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		#region IBFSerializable Implementation

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		#endregion

		#region Scripting
		static Dictionary<string, int> btp;
		static Dictionary<string, int> btq;
		static Dictionary<string, int> btr;

		public object ScriptGet(object key_)
		{
			// The script key "events" reads EventHandlers; the other keys are snake_case forms of
			// the member they return, e.g. "dispatch_parent_actions" gives DispatchParentActions.
			switch(key_?.ToString())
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
				// An unknown key does not throw here. It is forwarded to the fallback, and if
				// AsScriptInspectable yields null the result is null; for example,
				// ScriptGet("level") with no fallback returns null.
				default: return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
			}
		}

		public bool ScriptIsSet(object key_)
		{
			switch(key_?.ToString())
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
				// A null _scriptDefault short-circuits to false before AsScriptInspectable is
				// called; otherwise the fallback decides whether the unlisted key is set.
				default: return _scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
			}
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			switch(key_?.ToString())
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
					// The fallback's own ScriptTryGet fills result_ and supplies the return value;
					// without a fallback the method reports false with a null result_.
					IScriptInspectable fallback = _scriptDefault.AsScriptInspectable();
					if(fallback != null) return fallback.ScriptTryGet(key_, out result_);
					result_ = null;
					return false;
			}
		}
		#endregion
	}
}
