/*
 * Builds an encounter from its ProtoEncounter. Generate rolls the proto's "enemies" table, orders
 * the rows by a random key and generates a character for each. It then rolls the "chest" table and
 * generates a chest character whose params carry is_encounter_chest. ScriptChest wraps the Chest
 * field for scripts: the constructor gives it a getter only, and Generate swaps in a getter-setter
 * that replaces and reparents a chest set through it. Serialize and Deserialize persist Enemies
 * and Chest on top of the base members, and the Script methods expose them with the inherited
 * fields.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Generated
{
	public class GeneratedEncounter : GeneratedSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// Only sets the initial capacity of the enemy list; a roll returning more rows still adds
		/// every one.
		/// </summary>
		const int MAX_ENEMIES = 5;

		public List<GeneratedCharacter> Enemies;

		public GeneratedCharacter Chest;
		/// <summary>
		/// Script-facing view of Chest that reads the field on each access, so later assignments
		/// show through.
		/// </summary>
		public IGettable<GeneratedCharacter> ScriptChest;

		public byte VERSION {get{return 0;}}
		string IBFSerializablePackageID.PackageID{get{return null;}}

		const string CHEST = "is_encounter_chest";

		public GeneratedEncounter()
		{
			// Until Generate replaces it, scripts can read the chest through this wrapper but not
			// set it.
			ScriptChest = new Getter<GeneratedCharacter>(delegate{		return Chest;});
		}

		/// <summary>
		/// ScriptChest is not written; Enemies and Chest are each written only when non-null.
		/// </summary>
		public void Serialize (IBFMemberSerializer serializer_)
		{
			base.Serialize (serializer_);
			if (Enemies != null)
				serializer_.SerializeMember ("Enemies", Enemies, null, false);
			if (Chest != null)
				serializer_.SerializeMember ("Chest", Chest, null, false);
		}

		public void Deserialize (byte version_, string member_, object value_)
		{
			switch (member_)
			{
			case "Enemies": Enemies = (List<GeneratedCharacter>)value_; break;
			case "Chest": Chest = (GeneratedCharacter)value_; break;
			default: base.Deserialize (version_, member_, value_); break;
			}
		}

		public object ScriptGet (object key_)
		{
			switch (key_ == null ? null : key_.ToString ())
			{
			// Scripts receive the ScriptChest wrapper rather than the character itself.
			case "chest": return ScriptChest;
			case "enemies": return Enemies;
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
		public bool ScriptIsSet (object key_)
		{
			switch (key_ == null ? null : key_.ToString ())
			{
			case "chest": return true;
			case "enemies": return true;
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
		public bool ScriptTryGet (object key_, out object result_)
		{
			switch (key_ == null ? null : key_.ToString ())
			{
			case "chest": result_ = ScriptChest; return true;
			case "enemies": result_ = Enemies; return true;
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

		public override string ScriptName
		{
			get
			{
				return "encounter";
			}
		}

		protected override void Generate (IScriptInspectable context_)
		{
			// Installed before base.Generate, so it is in place during the base step. Setting a
			// chest removes the current one first, and adopts the new one as a child only if it
			// has no parent yet.
			ScriptChest = new GetterSetter<GeneratedCharacter> (
				delegate{return Chest;},
				delegate( GeneratedCharacter c ){
					if(Chest != null)
						Chest.Remove();
					Chest = c;
					if(Chest != null && Chest.Parent == null)
						AddChild(Chest);
				},
				context_.ScriptGetOrDefault<string>("value_scope", null),
				true);
			
			base.Generate (context_);

			ProtoEncounter protoEnc = (ProtoEncounter)Proto;
			List< EnemyData > unsortedEnemies = new List<EnemyData>(MAX_ENEMIES);
			RandomItem randEnemies = protoEnc.Tables.GetOrDefault ("enemies");
			if (randEnemies != null)
			{
				// Each rolled row is paired with a random sort key (0 without _rand) and the proto
				// read from its "proto" entry.
				List< Dictionary< string,object > > enemiesData = randEnemies.Roll (_rand,context_,null,null);
				for (int count = enemiesData == null ? 0 : enemiesData.Count, i = 0;i<count;++i)
				{
					var enemyData = enemiesData [i];
					var proto = (ProtoCharacter)enemyData.ScriptGetAs<ProtoCharacter>("proto",null);
					unsortedEnemies.Add (new EnemyData (enemyData,_rand == null ? 0 : _rand.Int (),proto));
				}
			}

			// unsorted enemies need to be sorted so that they spawn in a stable order
			unsortedEnemies.Sort (delegate (EnemyData a, EnemyData b){return a.RandValue.CompareTo (b.RandValue);});
			// Sorted rows generate in order with the row as params; results that are not
			// GeneratedCharacter are dropped.
			Enemies = new List< GeneratedCharacter > (unsortedEnemies.Count);
			for (int i = 0;i<unsortedEnemies.Count;++i)
			{
				EnemyData enemyData = unsortedEnemies[i];
				GeneratedCharacter generatedCharacter = enemyData.Proto.Generate (context_,this,enemyData.Data) as GeneratedCharacter;
				if (generatedCharacter != null)
					Enemies.Add (generatedCharacter);
			}

			// randomly generate a chest proto
			RandomItem randChest = protoEnc.Tables.GetOrDefault ("chest");
			if (randChest != null)
			{
				List< Dictionary< string,object > > chestData = randChest.Roll (_rand,context_,null,null);
				if (chestData != null)
				{
					// Every chest row is merged over a dictionary setting is_encounter_chest to
					// true.
					var chestParams = NamedValues.Create(CHEST, true);
					// With a _rand at most the first row is used; without one every row is
					// generated and Chest ends up holding the last. E.g. three rows give one
					// Generate call with _rand and three without.
					for (int count = _rand == null ? chestData.Count : Math.Min (1, chestData.Count), i = 0;i<count;++i)
					{
						var chestEntryData = chestParams.Merged(chestData [i]);
						var proto = (ProtoCharacter)chestEntryData.ScriptGetAs<ProtoCharacter>("proto",null);
						if (proto == null)
						{
							// The message names the encounter's parent path and the raw proto
							// value, or "<missing>" or "<null>".
							throw new InvalidOperationException (string.Format (
								"Failed getting 'proto' from chestParams: " +
								"encounter={0} " +
								"proto={1}",
								GeneratedParentPath,
								chestEntryData.ContainsKey("proto") ? chestEntryData["proto"] == null?"<null>":chestEntryData["proto"].ToString() : "<missing>"));
						}
						// Assigned straight to the field, so the ScriptChest setter's
						// remove-and-reparent steps do not run here.
						Chest = proto.Generate (context_,this,chestEntryData) as GeneratedCharacter;
					}
				}
			}

			Enemies = Enemies ?? new List<GeneratedCharacter> (0);
		}

		/// <summary>
		/// Pairs a rolled enemy row with its sort key and proto, so rows can be sorted before any
		/// character is generated.
		/// </summary>
		struct EnemyData
		{
			public Dictionary< string,object > Data;
			public int RandValue;
			public ProtoCharacter Proto;

			public EnemyData(Dictionary< string,object > data_,int _rand, ProtoCharacter proto_)
			{
				Data = data_;
				RandValue = _rand;
				Proto = proto_;
			}
		}
	}
}
