/*
 * Builds a dungeon room from its ProtoDungeonRoom and keeps the generated children in Encounters
 * and SocketObjects. Generate runs the base step, then builds encounters from init params or the
 * proto, and builds socket objects from rows rolled off every socket table, each through that
 * row's proto. Serialize and Deserialize persist the two lists on top of the base members. The
 * three Script methods expose them to scripts beside the inherited fields under fixed lowercase
 * keys.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Generated
{
	public class GeneratedDungeonRoom : GeneratedSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		public List<GeneratedEncounter> Encounters;
		public List<GeneratedSimObject> SocketObjects;

		/// <summary>
		/// One rolled socket-table row waiting to be generated: Type is the table's key, Index is
		/// the row's position within that table's roll, Rand is the sort key that decides which
		/// rows fall under the socket limit, and Params holds the rolled values.
		/// </summary>
		struct SocketData
		{
			public int Index;
			public int Rand;
			public string Type;
			public Dictionary<string,object> Params;
		}

		public byte VERSION {get{return 0;}}
		string IBFSerializablePackageID.PackageID{get{return null;}}

		public GeneratedDungeonRoom ()
		{}

		/// <summary>
		/// A list left null, such as Encounters when generate_encounters is false, is skipped
		/// rather than written empty.
		/// </summary>
		public void Serialize (IBFMemberSerializer serializer_)
		{
			base.Serialize (serializer_);
			if (Encounters != null)
				serializer_.SerializeMember ("Encounters", Encounters, null, false);
			if (SocketObjects != null)
				serializer_.SerializeMember ("SocketObjects", SocketObjects, null, false);
		}

		public void Deserialize (byte version_, string member_, object value_)
		{
			switch (member_)
			{
			case "Encounters": Encounters = (List<GeneratedEncounter>)value_; break;
			case "SocketObjects": SocketObjects = (List<GeneratedSimObject>)value_; break;
			default: base.Deserialize (version_, member_, value_); break;
			}
		}

		/// <summary>
		/// Keys are matched by their string form, so matching is case-sensitive and a null key
		/// matches nothing; unknown keys throw here with the key text, while ScriptTryGet returns
		/// false.
		/// </summary>
		public object ScriptGet (object key_)
		{
			switch (key_ == null ? null : key_.ToString ())
			{
			case "encounters": return Encounters;
			case "generated_children": return Children;
			case "generated_parent": return Parent;
			case "generated_root": return Root;
			case "id": return ID;
			case "loot": return Loot;
			case "params": return Params;
			case "potential": return _potential;
			case "proto": return Proto;
			case "rand": return _rand;
			case "socket_objects": return SocketObjects;
			}
			throw new ArgumentException (key_ == null ? "<null>" : key_.ToString ());
		}
		/// <summary>
		/// True for every known key even when its value is null, such as SocketObjects on a room
		/// whose proto has no socket tables.
		/// </summary>
		public bool ScriptIsSet (object key_)
		{
			switch (key_ == null ? null : key_.ToString ())
			{
			case "encounters": return true;
			case "generated_children": return true;
			case "generated_parent": return true;
			case "generated_root": return true;
			case "id": return true;
			case "loot": return true;
			case "params": return true;
			case "potential": return true;
			case "proto": return true;
			case "rand": return true;
			case "socket_objects": return true;
			}
			return false;
		}
		public bool ScriptTryGet (object key_, out object result_)
		{
			switch (key_ == null ? null : key_.ToString ())
			{
			case "encounters": result_ = Encounters; return true;
			case "generated_children": result_ = Children; return true;
			case "generated_parent": result_ = Parent; return true;
			case "generated_root": result_ = Root; return true;
			case "id": result_ = ID; return true;
			case "loot": result_ = Loot; return true;
			case "params": result_ = Params; return true;
			case "potential": result_ = _potential; return true;
			case "proto": result_ = Proto; return true;
			case "rand": result_ = _rand; return true;
			case "socket_objects": result_ = SocketObjects; return true;
			}
			result_ = null;
			return false;
		}
		
		public override string ScriptName
		{
			get
			{
				return "room";
			}
		}

		protected override void Generate (IScriptInspectable context_)
		{
			base.Generate(context_);
			ProtoDungeonRoom protoRoom = (ProtoDungeonRoom)Proto;
			// Init params win over the proto: an "encounters" array replaces protoRoom.Encounters
			// and "random_encounters" replaces its random table.
			IList<ProtoObject> encounters = (IList<ProtoObject>)InitParams.RemoveOrDefaultAs( "encounters",(ProtoObject[])null ) ?? protoRoom.Encounters;
			RandomTable encountersTable = InitParams.RemoveOrDefaultAs( "random_encounters",protoRoom.RandomEncounters );

			// With generate_encounters false, Encounters is not assigned here.
			if (InitParams.RemoveOrDefaultAs( "generate_encounters", true))
			{
				var encountersData = new List< Dictionary <string,object> >();
				encountersData.AddProtoObjectsAndTables<ProtoEncounter>(encounters,encountersTable,_rand,context_);
				Encounters = new List<GeneratedEncounter> (encountersData.Count);
				for (int i = 0, len = encountersData.Count; i < len; ++i)
				{
					var data = encountersData [i];
					// Each collected dictionary must carry its encounter proto under "proto",
					// which is read back here.
					var proto = (ProtoEncounter)data.ScriptGetAs<ProtoEncounter> ("proto", null);
					// Results that are not GeneratedEncounter are dropped, so Encounters can be
					// shorter than encountersData.
					var gen = proto.Generate (context_,this,data) as GeneratedEncounter;
					if(gen != null)
						Encounters.Add(gen);
				}
			}

			if (protoRoom.SocketTables != null)
			{
				List<SocketData> socketTableData = new List<SocketData> ();

				// load all tables
				foreach (var item in protoRoom.SocketTables)
				{
					// Each table is rolled separately, so two tables can both yield a row with
					// index 0.
					var tableData = item.Value.Roll (_rand, context_, null, null);
					for (int i = 0; tableData != null && i < tableData.Count; ++i)
					{
						// Each row draws its own sort key from _rand; with no _rand every key is
						// 0.
						socketTableData.Add (new SocketData()
						{
							Rand = _rand == null ? 0 : _rand.Int (),
							Type = item.Key,
							Params = tableData [i],
							Index = i,
						});
					}
				}

				// potential grammar doesn't need them sorted
				if(!_potential)
					// sort set to determine order and process cap
					socketTableData.Sort ((a, b) => a.Rand.CompareTo (b.Rand));
				
				// In potential mode the limit is 0, so no socket objects are generated. Otherwise
				// socket_limit from Params caps the count and defaults to all rows; e.g. five rows
				// with socket_limit 2 generate only the two with the lowest Rand.
				int limit = _potential ? 0 : Params.RemoveOrDefaultAs ("socket_limit", socketTableData.Count);
				SocketObjects = new List<GeneratedSimObject> (limit);

				// choose from the first {limit} items sorted by __rand
				for (int i = 0; i < socketTableData.Count && i < limit; ++i)
				{
					SocketData socketData = socketTableData [i];
					var proto = socketData.Params.ScriptGetAs<ProtoSimObject>("proto",null);
					// A row without a usable proto aborts the whole room's generation rather than
					// being skipped.
					if (proto == null)
						throw new InvalidOperationException ("proto does not evaluate to ProtoSimObject");

					// The child learns its source table and row through socket_type and
					// socket_index, merged with the rolled values.
					var generateParams = new Dictionary<string,object> {
						{ "socket_type",socketData.Type},
						{"socket_index",socketData.Index}
					};
					generateParams.Merge (socketData.Params);
					var so = proto.Generate (context_, (GeneratedSimObject)this, generateParams);
					// Null results are skipped, so SocketObjects can hold fewer than limit
					// entries.
					if (so != null)
						SocketObjects.Add (so);
				}
			}
		}
	}
}
