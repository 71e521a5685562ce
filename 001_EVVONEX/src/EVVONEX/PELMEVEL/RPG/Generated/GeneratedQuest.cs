/*
 * Represents a generated quest that adds no data of its own. It reports format version 0 and a
 * null package ID, and exposes the inherited generated-object fields to scripts under fixed
 * lowercase keys.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RPG.Generated
{
	public class GeneratedQuest : GeneratedSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		public byte VERSION {get{return 0;}}
		string IBFSerializablePackageID.PackageID{get{return null;}}

		/// <summary>
		/// Unknown keys throw ArgumentException carrying the key text, or "&lt;null&gt;" for a null
		/// key.
		/// </summary>
		public object ScriptGet (object key_)
		{
			switch (key_ == null ? null : key_.ToString ())
			{
			case "generated_children": return Children;
			case "generated_parent": return Parent;
			case "generated_root": return Root;
			case "id": return ID;
			case "loot": return Loot;
			case "params": return Params;
			case "potential": return _potential;
			case "proto": return Proto;
			case "rand": return _rand;
			}
			throw new ArgumentException (key_ == null ? "<null>" : key_.ToString ());
		}
		/// <summary>
		/// True for every key ScriptGet knows, whatever that key's current value.
		/// </summary>
		public bool ScriptIsSet (object key_)
		{
			switch (key_ == null ? null : key_.ToString ())
			{ 
			case "generated_children": return true;
			case "generated_parent": return true;
			case "generated_root": return true;
			case "id": return true;
			case "loot": return true;
			case "params": return true;
			case "potential": return true;
			case "proto": return true;
			case "rand": return true;
			}
			return false;
		}
		/// <summary>
		/// Non-throwing lookup over the same keys: an unknown key gives false with a null result.
		/// </summary>
		public bool ScriptTryGet (object key_, out object result_)
		{
			switch (key_ == null ? null : key_.ToString ())
			{
			case "generated_children": result_ = Children; return true;
			case "generated_parent": result_ = Parent; return true;
			case "generated_root": result_ = Root; return true;
			case "id": result_ = ID; return true;
			case "loot": result_ = Loot; return true;
			case "params": result_ = Params; return true;
			case "potential": result_ = _potential; return true;
			case "proto": result_ = Proto; return true;
			case "rand": result_ = _rand; return true;
			}
			result_ = null;
			return false;
		}
	}
}
