/*
 * Describes a generated character that also carries a ProtoRPGCharacter. That proto can come from
 * a server dictionary, from the generation params or from a save, and it is always stored by its
 * ProtoID and resolved again against the loaded data. It is also exposed to scripts as
 * "proto_rpg_character", ahead of the keys the base answers.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RPG.Generated
{
	/// <summary>
	/// A generated fighter: its character proto and params, and for a hero the hero it comes from.
	/// </summary>
	public class GeneratedCharacter : GeneratedSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		public ProtoRPGCharacter ProtoRPGCharacter;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override string ScriptName { get { return "char"; } }

		/// <summary>
		/// From the server's form ("proto_id", "params", "loot", "proto_rpg_character_id"); null
		/// when the proto is not in the loaded data.
		/// </summary>
		public static GeneratedCharacter FromDictionary(Dictionary<string, object> data_)
		{
			var result = new GeneratedCharacter();
			// A null dictionary, or one the base cannot initialise from, gives null instead of a
			// half-built character.
			if (data_ == null || !result.TryInitFromDictionary(data_)) return null;
			// A missing id reads as 0. An id that is not loaded, or that names a proto of another
			// type, leaves ProtoRPGCharacter null without failing.
			result.ProtoRPGCharacter = RPGData.LoadedData.ProtoSimObjects.GetOrDefault(data_.GetOrDefaultAs("proto_rpg_character_id", 0)) as ProtoRPGCharacter;
			return result;
		}

		public override Dictionary<string, object> ToDictionary()
		{
			var result = base.ToDictionary();
			// The key is written only when a proto is set, matching what FromDictionary reads.
			if (ProtoRPGCharacter != null) result["proto_rpg_character_id"] = ProtoRPGCharacter.ProtoID;
			return result;
		}

		protected override void Generate(IScriptInspectable context_)
		{
			// A proto that is already set, for example one read by FromDictionary, is kept; only a
			// missing one is taken from the params, before base.Generate runs.
			ProtoRPGCharacter = ProtoRPGCharacter ?? Params.GetOrDefaultAs<ProtoRPGCharacter>("proto_rpg_character");
			base.Generate(context_);
		}

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			// Only the ProtoID is saved, so a load can restore the proto only when the loaded data
			// holds that id.
			if (ProtoRPGCharacter != null) serializer_.SerializeMember("ProtoRPGCharacter", ProtoRPGCharacter.ProtoID);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "ProtoRPGCharacter") ProtoRPGCharacter = RPGData.LoadedData.ProtoSimObjects.GetOrDefault(Convert.ToInt32(value_)) as ProtoRPGCharacter;
			else base.Deserialize(version_, member_, value_);
		}

		public new object ScriptGet(object key_)
		{
			object result;
			if (ScriptTryGet(key_, out result)) return result;
			// An unknown key throws ArgumentException carrying the key's text, or "<null>" for a
			// null key.
			throw new ArgumentException(key_ == null ? "<null>" : key_.ToString());
		}

		public new bool ScriptIsSet(object key_)
		{
			// && binds tighter than ||, so this reads (key is "proto_rpg_character") ||
			// base.ScriptIsSet(key_).
			return key_ != null && key_.ToString() == "proto_rpg_character" || base.ScriptIsSet(key_);
		}

		public new bool ScriptTryGet(object key_, out object result_)
		{
			if (key_ != null && key_.ToString() == "proto_rpg_character")
			{
				// The key counts as found even when no proto is set, so scripts can get null here.
				result_ = ProtoRPGCharacter;
				return true;
			}
			return base.ScriptTryGet(key_, out result_);
		}
	}
}
