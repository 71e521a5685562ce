/*
 * Defines three proto types for the campaign map: a region that holds dungeons per mode, a dungeon
 * that holds rooms, fallback encounters and two expressions, and a room that holds fixed or
 * randomly rolled encounters and socket tables. Each type fills its fields from proto data by the
 * schema paths on them. Each writes only the members that are set, after the base members, and
 * passes unknown member names to the base. Generating a dungeon or a room produces a
 * GeneratedDungeon or GeneratedDungeonRoom.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Generated;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A dungeon's template: its rooms in order, the encounters rooms without their own use, and
	/// when it is shown and open.
	/// </summary>
	[ProtoName("dungeon")]
	public class ProtoDungeon : ProtoSimObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema(".rooms.*", Parse.As.Type)]
		public List<ProtoDungeonRoom> Rooms;

		[ProtoSchema(".encounters.*", Parse.As.Type)]
		public List<ProtoEncounter> Encounters = new List<ProtoEncounter>();

		[ProtoSchema("@hidden", Parse.As.Type)]
		public Expression Hidden;

		[ProtoSchema("@unlocked", Parse.As.Type)]
		public Expression Unlocked;

		public LocalizedString FriendlyName { get { return UX != null ? UX.FriendlyName : null; } }

		protected override GeneratedSimObject Generate()
		{
			return new GeneratedDungeon();
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Rooms != null) serializer_.SerializeMember("Rooms", Rooms);
			serializer_.SerializeMember("Encounters", Encounters);
			if (Hidden != null) serializer_.SerializeMember("Hidden", Hidden);
			if (Unlocked != null) serializer_.SerializeMember("Unlocked", Unlocked);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Rooms": Rooms = (List<ProtoDungeonRoom>)value_; break;
				case "Encounters": Encounters = (List<ProtoEncounter>)value_; break;
				case "Hidden": Hidden = (Expression)value_; break;
				case "Unlocked": Unlocked = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
	}

	/// <summary>
	/// A room's template: fixed encounters, or a table to roll them from, and tables of objects
	/// to put in its sockets.
	/// </summary>
	[ProtoName("room")]
	public class ProtoDungeonRoom : ProtoSimObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema(".encounters.*", Parse.As.Type)]
		public List<ProtoObject> Encounters;

		[ProtoSchema(".random_encounters", Parse.As.Type)]
		public RandomTable RandomEncounters;

		[ProtoSchema(".sockets.*", Parse.As.Type)]
		public Dictionary<string, RandomTable> SocketTables;

		protected override GeneratedSimObject Generate()
		{
			return new GeneratedDungeonRoom();
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Encounters != null) serializer_.SerializeMember("Encounters", Encounters);
			if (RandomEncounters != null) serializer_.SerializeMember("RandomEncounters", RandomEncounters);
			if (SocketTables != null) serializer_.SerializeMember("SocketTables", SocketTables);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Encounters": Encounters = (List<ProtoObject>)value_; break;
				case "RandomEncounters": RandomEncounters = (RandomTable)value_; break;
				case "SocketTables": SocketTables = (Dictionary<string, RandomTable>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
	}

	/// <summary>
	/// A region of the campaign: its dungeons by mode (e.g. normal, hard).
	/// </summary>
	[ProtoName("region")]
	public class ProtoDungeonRegion : ProtoSimObject, IBFSerializable, IBFSerializablePackageID
	{
		/// <summary>
		/// One entry under .modes. Every child element becomes a dungeon, kept in order.
		/// </summary>
		[ProtoName("mode")]
		public class Mode : ProtoObject, IBFSerializable
		{
			[ProtoSchema(".*", Parse.As.Type)]
			public List<ProtoDungeon> Dungeons = new List<ProtoDungeon>();

			public override void Serialize(IBFMemberSerializer serializer_)
			{
				// Dungeons is the only member a mode writes or reads.
				serializer_.SerializeMember("Dungeons", Dungeons);
			}

			public override void Deserialize(byte version_, string member_, object value_)
			{
				if (member_ == "Dungeons") Dungeons = (List<ProtoDungeon>)value_;
			}
		}

		[ProtoSchema(".modes.*", Parse.As.Type)]
		public Dictionary<string, Mode> Modes;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Modes != null) serializer_.SerializeMember("Modes", Modes);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			// Every name other than Modes goes to the base.
			if (member_ == "Modes") Modes = (Dictionary<string, Mode>)value_;
			else base.Deserialize(version_, member_, value_);
		}
	}
}
