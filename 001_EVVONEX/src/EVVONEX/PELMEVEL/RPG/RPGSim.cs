using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The player's simulation: the player, the server and game days, the battle log, and the
	/// generation of dungeons from their protos.
	/// </summary>
	public class RPGSim : Simulation, IBFSerializable
	{
		public PlayerFriendList PlayerFriendList;
		public PlayerIgnoreList IgnoreList;
		/// <summary>
		/// The player's own dungeon (defenders, chest), created by the data.
		/// </summary>
		public SimObject RPGDungeon;
		public BFLinkedList<BattleResult> BattleLog = new BFLinkedList<BattleResult>();

		/// <summary>
		/// Time of day (UTC) at which a server day and a game day begin.
		/// </summary>
		public TimeSpan ServerDayOffset;
		public TimeSpan GameDayOffset;
		/// <summary>
		/// The player's local time minus UTC.
		/// </summary>
		public TimeSpan TimeZoneOffset;

		public readonly VarValue<int> BindableServerDay = new VarValue<int>();
		public readonly VarValue<int> BindableGameDay = new VarValue<int>();

		public RPGSim()
		{
		}

		/// <summary>
		/// A new game at now_ on protoData_: the player made from the data's player proto, the
		/// player's dungeon from its "my_dungeon" and the day commands queued.
		/// </summary>
		public static RPGSim Create(RPGData protoData_, DateTime now_)
		{
			var sim = new RPGSim { ProtoData = protoData_ };
			sim.Update(now_);
			protoData_.ProtoSimObjects.Values.OfType<ProtoPlayer>().First().Instantiate(null, sim, null);
			// The player's own dungeon (its rooms with their defenders, the chest) as the data lays it out.
			sim.RPGDungeon = protoData_.Dungeons["my_dungeon"].Instantiate(null, sim, null);
			sim.StartDays();
			return sim;
		}

		public int CurrentServerDay { get { return BindableServerDay.Get(); } }
		public int CurrentGameDay { get { return BindableGameDay.Get(); } }

		/// <summary>
		/// Number of the server day time_ falls in; days start at ServerDayOffset.
		/// </summary>
		public int ServerDay(DateTime time_)
		{
			return (int)((time_.Ticks - ServerDayOffset.Ticks) / TimeSpan.TicksPerDay);
		}

		public int GameDay(DateTime time_)
		{
			return (int)((time_.Ticks - GameDayOffset.Ticks) / TimeSpan.TicksPerDay);
		}

		public TimeSpan ServerDayRemaining
		{
			get { return new DateTime((ServerDay(Now) + 1) * TimeSpan.TicksPerDay + ServerDayOffset.Ticks) - Now; }
		}

		public TimeSpan GameDayRemaining
		{
			get { return new DateTime((GameDay(Now) + 1) * TimeSpan.TicksPerDay + GameDayOffset.Ticks) - Now; }
		}

		/// <summary>
		/// Sets both day counters to the days Now falls in and queues the first new-day commands.
		/// </summary>
		public void StartDays()
		{
			BindableServerDay.Set(ServerDay(Now));
			BindableGameDay.Set(GameDay(Now));
			NewServerDayCommand.ConditionallyReschedule(this, Now);
			NewGameDayCommand.ConditionallyReschedule(this, Now);
		}

		/// <summary>
		/// Starts the events of the server's schedule (read by SchedulerData) that are not over and not yet running, each
		/// in its window.
		/// </summary>
		public void StartScheduledEvents(List<object> schedule_)
		{
			Dictionary<string, SchedulerEntry> entries;
			if (!SchedulerData.TryParse(schedule_, out entries, null)) return;
			foreach (var entry in entries.Values)
			{
				if (entry.EndTime <= Now || SimObjects.OfType<ScheduledEvent>().Any(e => e.SchedulerInstanceID == entry.InstanceID)) continue;
				entry.ProtoEvent.Instantiate(null, this, new Dictionary<string, object> { { "start_time", entry.StartTime }, { "scheduler_instance_id", entry.InstanceID } },
					entry.EndTime - entry.StartTime);
			}
		}

		/// <summary>
		/// Generates dungeon_ for team_ with this sim's context; the selected consumables and the
		/// team go in as params.
		/// </summary>
		public GeneratedDungeon GenerateDungeon(ProtoDungeon dungeon_, GeneratedCharacter[] team_, Dictionary<string, object> params_, List<string> selectedConsumables_ = null)
		{
			var p = params_ != null ? new Dictionary<string, object>(params_) : new Dictionary<string, object>();
			if (team_ != null) p["team"] = new List<GeneratedCharacter>(team_);
			if (selectedConsumables_ != null) p["selected_consumables"] = selectedConsumables_;
			return (GeneratedDungeon)dungeon_.Generate(Context, null, p);
		}

		public static void RegisterRPGSimTypes(BFSerializableTypeRegistry reg_)
		{
			reg_.RegisterListType<PVPDungeonInfo>();
		}

		#region IBFSerializable
		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (RPGDungeon != null) serializer_.SerializeMember("RPGDungeon", RPGDungeon);
			if (BattleLog.Count > 0) serializer_.SerializeMember("BattleLog", BattleLog);
			serializer_.SerializeMember("ServerDayOffset", ServerDayOffset);
			serializer_.SerializeMember("GameDayOffset", GameDayOffset);
			serializer_.SerializeMember("TimeZoneOffset", TimeZoneOffset);
			serializer_.SerializeMember("ServerDay", CurrentServerDay);
			serializer_.SerializeMember("GameDay", CurrentGameDay);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "RPGDungeon": RPGDungeon = (SimObject)value_; break;
				case "BattleLog": BattleLog = (BFLinkedList<BattleResult>)value_; break;
				case "ServerDayOffset": ServerDayOffset = (TimeSpan)value_; break;
				case "GameDayOffset": GameDayOffset = (TimeSpan)value_; break;
				case "TimeZoneOffset": TimeZoneOffset = (TimeSpan)value_; break;
				case "ServerDay": BindableServerDay.Set(Convert.ToInt32(value_)); break;
				case "GameDay": BindableGameDay.Set(Convert.ToInt32(value_)); break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
		#endregion

		/// <summary>
		/// The outcome of one battle, kept in the battle log for replays.
		/// </summary>
		public class BattleResult : IBFSerializable
		{
			public DateTime Time;
			public string DungeonName;
			public bool Won;
			public DungeonStats Stats;
			public ReplayData Replay;

			public byte VERSION { get { return 0; } }

			public static void RegisterTypes(BFSerializableTypeRegistry reg_)
			{
				reg_.RegisterDictionaryType<GeneratedCharacter, CharacterStats>();
			}

			public void Serialize(IBFMemberSerializer serializer_)
			{
				serializer_.SerializeMember("Time", Time);
				if (DungeonName != null) serializer_.SerializeMember("DungeonName", DungeonName);
				if (Won) serializer_.SerializeMember("Won", Won);
				if (Stats != null) serializer_.SerializeMember("Stats", Stats);
				if (Replay != null) serializer_.SerializeMember("Replay", Replay);
			}

			public void Deserialize(byte version_, string member_, object value_)
			{
				switch (member_)
				{
					case "Time": Time = (DateTime)value_; break;
					case "DungeonName": DungeonName = (string)value_; break;
					case "Won": Won = (bool)value_; break;
					case "Stats": Stats = (DungeonStats)value_; break;
					case "Replay": Replay = (ReplayData)value_; break;
				}
			}

			public void PreObjectSerialize() { }
			public void PostObjectDeserialize() { }
			public bool MemberDeserializationError(string member_, Exception exception_) { return false; }

			/// <summary>
			/// How one character left the battle.
			/// </summary>
			public class CharacterStats : IBFSerializable
			{
				public bool Died;

				public byte VERSION { get { return 0; } }

				public void Serialize(IBFMemberSerializer serializer_)
				{
					if (Died) serializer_.SerializeMember("Died", Died);
				}

				public void Deserialize(byte version_, string member_, object value_)
				{
					if (member_ == "Died") Died = (bool)value_;
				}

				public void PreObjectSerialize() { }
				public void PostObjectDeserialize() { }
				public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
			}

			/// <summary>
			/// Rooms reached and characters' stats of a dungeon run, read from the dungeon.
			/// </summary>
			public class DungeonStats : IBFSerializable
			{
				public int RoomsCompleted;
				public bool Completed;
				public List<RoomStats> Rooms = new List<RoomStats>();
				public Dictionary<GeneratedCharacter, CharacterStats> Characters = new Dictionary<GeneratedCharacter, CharacterStats>();

				public DungeonStats()
				{
				}

				public DungeonStats(Dungeon dungeon_)
				{
					Completed = dungeon_.Completed;
					RoomsCompleted = Math.Max(0, dungeon_.RoomIndex);
					var rooms = dungeon_.ProtoRoomList;
					for (int i = 0; rooms != null && i < rooms.Count && i <= dungeon_.RoomIndex; i++)
					{
						Rooms.Add(new RoomStats { Index = i, Completed = i < dungeon_.RoomIndex });
					}
					foreach (var character in dungeon_.ScriptGetOrDefault<IList<Character>>("characters", new Character[0]))
					{
						var generated = character.Generated as GeneratedCharacter;
						if (generated != null) Characters[generated] = new CharacterStats { Died = character.IsDead };
					}
				}

				public byte VERSION { get { return 0; } }

				public void Serialize(IBFMemberSerializer serializer_)
				{
					serializer_.SerializeMember("RoomsCompleted", RoomsCompleted);
					if (Completed) serializer_.SerializeMember("Completed", Completed);
					serializer_.SerializeMember("Rooms", Rooms);
					if (Characters.Count > 0) serializer_.SerializeMember("Characters", Characters);
				}

				public void Deserialize(byte version_, string member_, object value_)
				{
					switch (member_)
					{
						case "RoomsCompleted": RoomsCompleted = Convert.ToInt32(value_); break;
						case "Completed": Completed = (bool)value_; break;
						case "Rooms": Rooms = (List<RoomStats>)value_; break;
						case "Characters": Characters = (Dictionary<GeneratedCharacter, CharacterStats>)value_; break;
					}
				}

				public void PreObjectSerialize() { }
				public void PostObjectDeserialize() { }
				public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
			}

			public class RoomStats : IBFSerializable
			{
				public int Index;
				public bool Completed;

				public byte VERSION { get { return 0; } }

				public void Serialize(IBFMemberSerializer serializer_)
				{
					serializer_.SerializeMember("Index", Index);
					if (Completed) serializer_.SerializeMember("Completed", Completed);
				}

				public void Deserialize(byte version_, string member_, object value_)
				{
					switch (member_)
					{
						case "Index": Index = Convert.ToInt32(value_); break;
						case "Completed": Completed = (bool)value_; break;
					}
				}

				public void PreObjectSerialize() { }
				public void PostObjectDeserialize() { }
				public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
			}
		}

		/// <summary>
		/// An opponent's dungeon offered for a PvP raid.
		/// </summary>
		public class PVPDungeonInfo : IBFSerializable, IScriptInspectable
		{
			public long BFID;
			public string Name;
			public int Rank;
			public List<PVPDungeonRoomInfo> Rooms = new List<PVPDungeonRoomInfo>();

			public byte VERSION { get { return 0; } }

			public void Serialize(IBFMemberSerializer serializer_)
			{
				serializer_.SerializeMember("BFID", BFID);
				if (Name != null) serializer_.SerializeMember("Name", Name);
				serializer_.SerializeMember("Rank", Rank);
				serializer_.SerializeMember("Rooms", Rooms);
			}

			public void Deserialize(byte version_, string member_, object value_)
			{
				switch (member_)
				{
					case "BFID": BFID = Convert.ToInt64(value_); break;
					case "Name": Name = (string)value_; break;
					case "Rank": Rank = Convert.ToInt32(value_); break;
					case "Rooms": Rooms = (List<PVPDungeonRoomInfo>)value_; break;
				}
			}

			// Scripts read the raided opponent (a raid's select callback): "name", "rank", "rooms".
			public object ScriptGet(object key_) { object result; if (!ScriptTryGet(key_, out result)) throw new ArgumentException(key_?.ToString() ?? "<null>"); return result; }
			public bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
			public bool ScriptTryGet(object key_, out object result_)
			{
				switch (key_?.ToString())
				{
					case "name": result_ = Name; return true;
					case "rank": result_ = Rank; return true;
					case "rooms": result_ = Rooms; return true;
				}
				result_ = null;
				return false;
			}

			public void PreObjectSerialize() { }
			public void PostObjectDeserialize() { }
			public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
		}

		public class PVPDungeonRoomInfo : IBFSerializable, IScriptInspectable
		{
			List<GeneratedCharacter> _defenders;
			List<Dictionary<string, object>> _defenderData;

			/// <summary>
			/// Kept in the server's form (GeneratedCharacter.ToDictionary) and made on first read, when the data
			/// holding their protos is loaded (an opponent in the proto data is read before RPGData.LoadedData is set).
			/// </summary>
			public List<GeneratedCharacter> Defenders
			{
				get { return _defenders ?? (_defenders = (_defenderData ?? new List<Dictionary<string, object>>()).Select(GeneratedCharacter.FromDictionary).Where(d => d != null).ToList()); }
				set { _defenders = value; }
			}

			public byte VERSION { get { return 0; } }

			public void Serialize(IBFMemberSerializer serializer_)
			{
				serializer_.SerializeMember("Defenders", _defenders != null ? _defenders.Select(d => d.ToDictionary()).ToList() : _defenderData ?? new List<Dictionary<string, object>>());
			}

			public void Deserialize(byte version_, string member_, object value_)
			{
				if (member_ == "Defenders") { _defenderData = value_.CastToType<List<Dictionary<string, object>>>(); _defenders = null; }
			}

			public object ScriptGet(object key_) { object result; if (!ScriptTryGet(key_, out result)) throw new ArgumentException(key_?.ToString() ?? "<null>"); return result; }
			public bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
			public bool ScriptTryGet(object key_, out object result_)
			{
				result_ = key_?.ToString() == "defenders" ? Defenders : null;
				return result_ != null;
			}

			public void PreObjectSerialize() { }
			public void PostObjectDeserialize() { }
			public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
		}

		/// <summary>
		/// The commands of a battle, enough to play it again.
		/// </summary>
		public class ReplayData : IBFSerializable
		{
			public string Key;
			public List<UserCommand> Commands = new List<UserCommand>();

			public byte VERSION { get { return 0; } }

			public void Serialize(IBFMemberSerializer serializer_)
			{
				if (Key != null) serializer_.SerializeMember("Key", Key);
				serializer_.SerializeMember("Commands", Commands);
			}

			public void Deserialize(byte version_, string member_, object value_)
			{
				switch (member_)
				{
					case "Key": Key = (string)value_; break;
					case "Commands": Commands = (List<UserCommand>)value_; break;
				}
			}

			public void PreObjectSerialize() { }
			public void PostObjectDeserialize() { }
			public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
		}
	}
}
