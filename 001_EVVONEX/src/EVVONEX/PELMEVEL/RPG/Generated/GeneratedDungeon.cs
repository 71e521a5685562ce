/*
 * Describes a generated dungeon that builds its rooms in order from the dungeon proto and exposes
 * them to scripts as "rooms". LootMap walks the whole generated tree and numbers every loot entry
 * it finds. Rooms are saved as a list member; the base handles every other member.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Generated
{
	/// <summary>
	/// A generated dungeon: its rooms in order, each generated from the dungeon's room protos.
	/// </summary>
	public class GeneratedDungeon : GeneratedSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		public List<GeneratedDungeonRoom> Rooms;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override string ScriptName { get { return "dungeon"; } }

		/// <summary>
		/// Every loot entry of the dungeon's tree (rooms, encounters, enemies), by its number and
		/// the path of the object that holds it.
		/// </summary>
		public Dictionary<string, Dictionary<string, object>> LootMap
		{
			get
			{
				// The map is rebuilt on every read, so changes to loot show up without any
				// caching.
				var map = new Dictionary<string, Dictionary<string, object>>();
				AddLoot(this, map);
				return map;
			}
		}

		static void AddLoot(GeneratedSimObject generated_, Dictionary<string, Dictionary<string, object>> map_)
		{
			for (int i = 0; generated_.Loot != null && i < generated_.Loot.Count; i++)
			{
				// The number is the map's size before each insert, so entries are numbered 0, 1, 2
				// and so on across the whole tree. For a dungeon with two loot entries and one
				// room with one entry, the keys are "0:" and "1:" with the dungeon's
				// GeneratedParentPath, then "2:" with the room's. The numbers make every key
				// unique even when paths repeat.
				map_[map_.Count + ":" + generated_.GeneratedParentPath] = generated_.Loot[i];
			}
			// Children are visited depth-first after the object's own loot, which fixes the
			// numbering order.
			for (int i = 0; generated_.Children != null && i < generated_.Children.Count; i++)
			{
				AddLoot(generated_.Children[i], map_);
			}
		}

		/// <summary>
		/// A room without encounters of its own gets the dungeon's.
		/// </summary>
		protected override void Generate(IScriptInspectable context_)
		{
			// The base generates the dungeon itself before any room is generated with this dungeon
			// as its parent.
			base.Generate(context_);
			var proto = (ProtoDungeon)Proto;
			// A proto with no room list gives an empty Rooms list instead of a null one.
			var rooms = proto.Rooms ?? new List<ProtoDungeonRoom>();
			Rooms = new List<GeneratedDungeonRoom>(rooms.Count);
			for (int i = 0; i < rooms.Count; i++)
			{
				// room_index is the room's position in the proto list, not in Rooms.
				var roomParams = new Dictionary<string, object> { { "room_index", i } };
				if (rooms[i].Encounters == null && proto.Encounters.Count > 0)
				{
					roomParams["encounters"] = proto.Encounters.ToArray();
				}
				// A room proto that does not generate a GeneratedDungeonRoom is skipped, so Rooms
				// can be shorter than the proto list and its positions can differ from room_index.
				var room = rooms[i].Generate(context_, this, roomParams) as GeneratedDungeonRoom;
				if (room != null) Rooms.Add(room);
			}
		}

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Rooms != null) serializer_.SerializeMember("Rooms", Rooms);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Rooms") Rooms = (List<GeneratedDungeonRoom>)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public new object ScriptGet(object key_)
		{
			object result;
			if (ScriptTryGet(key_, out result)) return result;
			throw new ArgumentException(key_ == null ? "<null>" : key_.ToString());
		}

		public new bool ScriptIsSet(object key_)
		{
			// Same precedence as GeneratedCharacter: a "rooms" key, or whatever the base reports
			// as set.
			return key_ != null && key_.ToString() == "rooms" || base.ScriptIsSet(key_);
		}

		public new bool ScriptTryGet(object key_, out object result_)
		{
			if (key_ != null && key_.ToString() == "rooms")
			{
				result_ = Rooms;
				return true;
			}
			return base.ScriptTryGet(key_, out result_);
		}
	}
}
