/*
 * Holds one rolled rune and converts it between its in-memory form, which holds proto references,
 * and a flat dictionary of integer IDs and numbers. ToDictionary and FromDictionary are the only
 * conversion path. The copy constructor, Serialize and Deserialize all go through them, so every
 * proto is looked up again by ID in RPGData.LoadedData on each copy or load, and that data must
 * already be loaded. A key that is missing or null reads as 0. CreateRune hands the rune to a new
 * Rune for the given simulation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A rolled rune: its proto and rarity, the modifiers it rolled with their variances, and its
	/// stars and level. The protos are kept by ID in the saved and the server's form.
	/// </summary>
	public class GeneratedRune : IBFSerializable
	{
		public int Id;
		public ProtoRune Proto;
		public RuneRarity Rarity;
		public ProtoSimObject PrimaryModifier;
		public ProtoSimObject SecondaryModifier0;
		public ProtoSimObject SecondaryModifier1;
		public ProtoSimObject Passive;
		public int PrimaryVariance;
		public int SecondaryVariance0;
		public int SecondaryVariance1;
		public int PassiveVariance;
		public int Stars;
		public int Level;
		/// <summary>
		/// Kept as one byte here; the dictionary form holds it as an int.
		/// </summary>
		public byte Origin;

		public GeneratedRune()
		{
		}

		public GeneratedRune(GeneratedRune other_)
		{
			// Copies through the dictionary form, so the copy gets its protos by a fresh ID lookup
			// rather than by sharing fields directly.
			FromDictionary(other_.ToDictionary());
		}

		/// <summary>
		/// Why the rune is not valid; null when it is.
		/// </summary>
		public string InvalidMessage
		{
			get
			{
				// Checked in this order, so a rune missing both its proto and its rarity reports
				// only the proto. The secondary modifiers and the passive are optional and are
				// never checked.
				if (Proto == null) return "rune " + Id + " has no proto";
				if (Rarity == null) return "rune " + Id + " has no rarity";
				if (PrimaryModifier == null) return "rune " + Id + " has no primary modifier";
				return null;
			}
		}

		public bool IsValid { get { return InvalidMessage == null; } }

		public Rune CreateRune(Simulation sim_)
		{
			return new Rune(sim_, this);
		}

		public Dictionary<string, object> ToDictionary()
		{
			return new Dictionary<string, object>
			{
				{ "id", Id }, { "proto_id", IdOf(Proto) }, { "rarity_id", IdOf(Rarity) },
				{ "primary_modifier_id", IdOf(PrimaryModifier) }, { "secondary_modifier0_id", IdOf(SecondaryModifier0) },
				{ "secondary_modifier1_id", IdOf(SecondaryModifier1) }, { "passive_id", IdOf(Passive) },
				{ "primary_variance", PrimaryVariance }, { "secondary_variance0", SecondaryVariance0 },
				{ "secondary_variance1", SecondaryVariance1 }, { "passive_variance", PassiveVariance },
				{ "stars", Stars }, { "level", Level }, { "origin", (int)Origin },
			};
		}

		public void FromDictionary(IDictionary data_)
		{
			Id = Int(data_, "id");
			// The as cast gives null when the ID resolves to a proto of another type, and
			// InvalidMessage then reports the rune as having no proto.
			Proto = ProtoOf(data_, "proto_id") as ProtoRune;
			Rarity = ProtoOf(data_, "rarity_id") as RuneRarity;
			PrimaryModifier = ProtoOf(data_, "primary_modifier_id");
			SecondaryModifier0 = ProtoOf(data_, "secondary_modifier0_id");
			SecondaryModifier1 = ProtoOf(data_, "secondary_modifier1_id");
			Passive = ProtoOf(data_, "passive_id");
			PrimaryVariance = Int(data_, "primary_variance");
			SecondaryVariance0 = Int(data_, "secondary_variance0");
			SecondaryVariance1 = Int(data_, "secondary_variance1");
			PassiveVariance = Int(data_, "passive_variance");
			Stars = Int(data_, "stars");
			Level = Int(data_, "level");
			// The cast keeps the low 8 bits, so a stored 258 becomes 2.
			Origin = (byte)Int(data_, "origin");
		}

		static int IdOf(ProtoSimObject proto_)
		{
			// A null proto is written as ID 0, and FromDictionary looks that 0 up again.
			return proto_ != null ? proto_.ProtoID : 0;
		}

		static int Int(IDictionary data_, string key_)
		{
			// Convert.ToInt32 accepts a boxed long or a numeric string, so a stored 7L or "7" both
			// give 7.
			return data_.Contains(key_) && data_[key_] != null ? Convert.ToInt32(data_[key_]) : 0;
		}

		static ProtoSimObject ProtoOf(IDictionary data_, string key_)
		{
			return RPGData.LoadedData.ProtoSimObjects.GetOrDefault(Int(data_, key_));
		}

		#region IBFSerializable
		public byte VERSION { get { return 0; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			// The whole rune travels as one member, "Data", holding the dictionary from
			// ToDictionary.
			serializer_.SerializeMember("Data", ToDictionary());
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			// Any other member name is ignored.
			if (member_ == "Data") FromDictionary((IDictionary)value_);
		}

		public void PreObjectSerialize() { }
		public void PostObjectDeserialize() { }
		public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
		#endregion
	}
}
