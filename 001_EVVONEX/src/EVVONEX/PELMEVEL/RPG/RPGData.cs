/*
 * Holds every loaded proto table, the localized strings and the global expressions in one object.
 * The static LoadedData instance is what LocString, LocStringFormat and GetGuildBase read; only
 * LocString copes with it being unset. Saving writes each non-null table under its field name, and
 * loading assigns it back by the same name. Scripts read the same tables under snake_case keys
 * through ScriptTryGet. Sim object protos are found by integer ID through ProtoSimObjects, and the
 * rune and hero queries scan whole tables on each call. ProtoValueCollectionsByID is itself the
 * dictionary of shared value collections and saves its entries as a single member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The game's proto data: every table of protos by name or ID, the strings and the global
	/// expressions. LoadedData is the set in use.
	/// </summary>
	[ProtoName("proto_data")]
	public class RPGData : ProtoDataRoot, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// The names the data is known by in script contexts.
		/// </summary>
		public static readonly string[] ScriptNames = { "proto", "proto_data" };

		/// <summary>
		/// Static and settable, so every caller shares one instance; LocString copes with it being
		/// null, while GetGuildBase dereferences it and throws when it is not set.
		/// </summary>
		public static RPGData LoadedData { get; set; }

		[ProtoSchema(".strings@*", Parse.As.Type)]
		public Dictionary<string, LocalizedString> Strings;
		[ProtoSchema(".expressions@*", Parse.As.Type)]
		public Dictionary<string, Expression> GlobalExpressions;
		[ProtoSchema(".functions", Parse.As.Type)]
		public ProtoValueCollection GlobalFunctions;
		[ProtoSchema(".proto_sim_objects.*", Parse.As.Type)]
		public Dictionary<int, ProtoSimObject> ProtoSimObjects;
		[ProtoSchema(".shared_values.*", Parse.As.Type)]
		public ProtoValueCollectionsByID SharedValueCollections;
		[ProtoSchema(".anonymous_sim_actions.*", Parse.As.Type)]
		public Dictionary<int, ProtoCommand> AnonymousSimActions;
		[ProtoSchema(".rpg_sim_commands.*", Parse.As.Type)]
		public Dictionary<string, ProtoCommand> RPGSimCommands;
		[ProtoSchema(".abilities.*", Parse.As.Type)]
		public Dictionary<string, ProtoAbility> Abilities;
		[ProtoSchema(".characters.*", Parse.As.Type)]
		public Dictionary<string, ProtoCharacter> Characters;
		[ProtoSchema(".runes.*", Parse.As.Type)]
		public Dictionary<string, ProtoRune> Runes;
		[ProtoSchema(".battle_formations.*", Parse.As.Type)]
		public Dictionary<string, ProtoBattleFormation> BattleFormations;
		[ProtoSchema(".dungeons.*", Parse.As.Type)]
		public Dictionary<string, ProtoDungeon> Dungeons;
		[ProtoSchema(".dungeon_rooms.*", Parse.As.Type)]
		public Dictionary<string, ProtoDungeonRoom> DungeonRooms;
		[ProtoSchema(".campaign.*", Parse.As.Type)]
		public ProtoDungeonRegion[] Campaign;
		[ProtoSchema(".leaderboards.*", Parse.As.Type)]
		public Dictionary<string, ProtoLeaderboard> Leaderboards;
		[ProtoSchema(".pvp_tournaments.*", Parse.As.Type)]
		public Dictionary<string, ProtoTournament> PvpTournaments;
		[ProtoSchema(".pvp_guild_tournaments.*", Parse.As.Type)]
		public Dictionary<string, ProtoGuildTournament> PvpGuildTournaments;
		[ProtoSchema(".guilds.*", Parse.As.Type)]
		public Dictionary<string, ProtoGuild> Guilds;
		[ProtoSchema(".scheduled_events.*", Parse.As.Type)]
		public Dictionary<string, ProtoScheduledEvent> ScheduledEvents;
		[ProtoSchema(".sim_object_collections.*", Parse.As.Type)]
		public Dictionary<string, ProtoSimObjectCollection> SimObjectCollections;
		[ProtoSchema(".player_ranks.*", Parse.As.Type)]
		public List<ProtoRank> PlayerRanks;
		[ProtoSchema(".dialogs.*", Parse.As.Type)]
		public Dictionary<string, ProtoDialog> Dialogs;
		[ProtoSchema(".controls.*", Parse.As.Type)]
		public Dictionary<string, ProtoControl> Controls;
		[ProtoSchema(".ux_widgets.*", Parse.As.Type)]
		public Dictionary<string, ProtoUX> UXWidgets;
		[ProtoSchema(".ad_mappings.*", Parse.As.Type)]
		public Dictionary<string, ProtoAdMapping> AdMappings;
		[ProtoSchema("@gem_subscription_repurchase_remainder", Parse.As.Type)]
		public int GemSubscriptionRepurchaseRemainder;

		/// <summary>
		/// Cache of the UI copies made by MakeUIChar, keyed by the original ProtoUX; it is created
		/// on first use and never written by Serialize, so it starts empty again after loading.
		/// </summary>
		private Dictionary<ProtoUX, ProtoUX> _uiChars;

		/// <summary>
		/// Deserialize never reads version_, so every saved version is read the same way.
		/// </summary>
		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// The text of the string key_; the key itself when there is none.
		/// </summary>
		public static LocalizedString LocString(string key_)
		{
			// With no LoadedData, text stays null and the key itself becomes the string, so this
			// works before any data is loaded.
			var text = LoadedData != null ? LoadedData.Strings.GetOrDefault(key_) : null;
			return text ?? new LocalizedString(key_);
		}

		public static LocalizedString LocStringFormat(string key_, params object[] args_)
		{
			// Formats the looked-up text with args_ and wraps the result in a new LocalizedString;
			// for an unknown key the key itself is used as the format text.
			return new LocalizedString(LocString(key_).Format(args_));
		}

		public static ProtoGuild GetGuildBase()
		{
			// There are no null checks: LoadedData must be set, and Guilds must be non-null and
			// hold "guild_base".
			return LoadedData.Guilds["guild_base"];
		}

		public static void RegisterSerializableTypes(BFSerializableTypeRegistry registry_)
		{
			// Registers a factory for ProtoDataRoot and the generic container types used by
			// ProtoSimObjects, AnonymousSimActions, Leaderboards, Campaign and PlayerRanks, plus a
			// string-to-ProtoServerError dictionary.
			registry_.Register(typeof(ProtoDataRoot), () => new ProtoDataRoot());
			registry_.RegisterDictionaryType<string, ProtoServerError>();
			registry_.RegisterDictionaryType<int, ProtoSimObject>();
			registry_.RegisterDictionaryType<int, ProtoCommand>();
			registry_.RegisterDictionaryType<string, ProtoLeaderboard>();
			registry_.RegisterArrayType<ProtoDungeonRegion>();
			registry_.RegisterListType<ProtoRank>();
		}

		/// <summary>
		/// The proto with ID id_ as a T; null when there is none.
		/// </summary>
		public T GetByID<T>(int id_) where T : class
		{
			// The as T cast turns a proto of another type into null instead of throwing, so to the
			// caller a wrong T looks the same as an unknown ID.
			return ProtoSimObjects.GetOrDefault(id_) as T;
		}

		/// <summary>
		/// The proto sim object with ID id_, for scripts as get_by_id(id); null when there is none.
		/// </summary>
		public ProtoSimObject GetProtoSimObject(int id_)
		{
			// ScriptTryGet finds this method by its name through reflection for get_by_id, so
			// renaming it breaks that script key.
			return GetByID<ProtoSimObject>(id_);
		}

		/// <summary>
		/// The look of ux_ for the UI: a copy drawn on the "UI" layer.
		/// </summary>
		public ProtoUX MakeUIChar(ProtoUX ux_)
		{
			// Returns before the cache is touched, since a Dictionary cannot take a null key.
			if (ux_ == null) return null;
			// Made lazily, so an instance that never calls this allocates no cache.
			_uiChars = _uiChars ?? new Dictionary<ProtoUX, ProtoUX>();
			return _uiChars.GetOrCreate(ux_, () =>
			{
				// Layer is set on the object that Copy returns, not on ux_ itself.
				var copy = ux_.Copy();
				copy.Layer = "UI";
				return copy;
			});
		}

		/// <summary>
		/// The heroes whose promotion or epic recipes spend evo_.
		/// </summary>
		public List<ProtoRPGCharacter> GetHeroAscensionListByEvo(ProtoCharacter evo_, RPGSim sim_)
		{
			// Scans every ProtoRPGCharacter among the ProtoSimObjects, and null promotion or epic
			// stage lists count as empty. Each stage's recipe costs are evaluated in sim_.Context,
			// so the result can change with the simulation's state. Example: a hero with two
			// promotion stages and one epic stage is included when one epic cost's resource proto
			// has the same name as evo_.
			return ProtoSimObjects.Values.OfType<ProtoRPGCharacter>().Where(hero =>
				(hero.PromotionStages ?? new List<ProtoPromotionStage>()).Concat(hero.EpicStages ?? new List<ProtoPromotionStage>())
				.Any(stage => stage.RecipeCosts.EvaluateCosts(sim_.Context).Any(cost =>
				{
					var resource = cost.Resource as BaseValue;
					// Matches by proto Name, not by reference; a cost whose resource is not a
					// BaseValue, or has no proto, never matches.
					return resource != null && resource.Proto != null && resource.Proto.Name == evo_.Name;
				}))).ToList();
		}

		/// <summary>
		/// The categories of the runes that fit slot_, each once, in rune order.
		/// </summary>
		public List<ProtoUX> GetRuneCategoriesBySlot(RuneSlot slot_, bool craftableOnly_)
		{
			// Runes with no category are dropped before Distinct, so the list never holds null;
			// when craftableOnly_ is false, craftability is not checked.
			return Runes.Values.Where(r => r.Slot == slot_ && r.Category != null && (!craftableOnly_ || r.Craftable)).Select(r => r.Category).Distinct().ToList();
		}

		public List<ProtoRune> GetProtoRunesBySlot(RuneSlot slot_, ProtoUX category_)
		{
			// A null category_ returns every rune of the slot, including runes without a category;
			// otherwise each rune's category is compared to category_ with ==.
			return Runes.Values.Where(r => r.Slot == slot_ && (category_ == null || r.Category == category_)).ToList();
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			// Base members are written first. Each table is then written only when it is non-null,
			// so a null table saves nothing and loads back as null. The member names here must
			// match the case labels in Deserialize.
			base.Serialize(serializer_);
			if (Strings != null) serializer_.SerializeMember("Strings", Strings);
			if (GlobalExpressions != null) serializer_.SerializeMember("GlobalExpressions", GlobalExpressions);
			if (GlobalFunctions != null) serializer_.SerializeMember("GlobalFunctions", GlobalFunctions);
			if (ProtoSimObjects != null) serializer_.SerializeMember("ProtoSimObjects", ProtoSimObjects);
			if (SharedValueCollections != null) serializer_.SerializeMember("SharedValueCollections", SharedValueCollections);
			if (AnonymousSimActions != null) serializer_.SerializeMember("AnonymousSimActions", AnonymousSimActions);
			if (RPGSimCommands != null) serializer_.SerializeMember("RPGSimCommands", RPGSimCommands);
			if (Abilities != null) serializer_.SerializeMember("Abilities", Abilities);
			if (Characters != null) serializer_.SerializeMember("Characters", Characters);
			if (Runes != null) serializer_.SerializeMember("Runes", Runes);
			if (BattleFormations != null) serializer_.SerializeMember("BattleFormations", BattleFormations);
			if (Dungeons != null) serializer_.SerializeMember("Dungeons", Dungeons);
			if (DungeonRooms != null) serializer_.SerializeMember("DungeonRooms", DungeonRooms);
			if (Campaign != null) serializer_.SerializeMember("Campaign", Campaign);
			if (Leaderboards != null) serializer_.SerializeMember("Leaderboards", Leaderboards);
			if (PvpTournaments != null) serializer_.SerializeMember("PvpTournaments", PvpTournaments);
			if (PvpGuildTournaments != null) serializer_.SerializeMember("PvpGuildTournaments", PvpGuildTournaments);
			if (Guilds != null) serializer_.SerializeMember("Guilds", Guilds);
			if (ScheduledEvents != null) serializer_.SerializeMember("ScheduledEvents", ScheduledEvents);
			if (SimObjectCollections != null) serializer_.SerializeMember("SimObjectCollections", SimObjectCollections);
			if (PlayerRanks != null) serializer_.SerializeMember("PlayerRanks", PlayerRanks);
			if (Dialogs != null) serializer_.SerializeMember("Dialogs", Dialogs);
			if (Controls != null) serializer_.SerializeMember("Controls", Controls);
			if (UXWidgets != null) serializer_.SerializeMember("UXWidgets", UXWidgets);
			if (AdMappings != null) serializer_.SerializeMember("AdMappings", AdMappings);
			serializer_.SerializeMember("GemSubscriptionRepurchaseRemainder", GemSubscriptionRepurchaseRemainder);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			// Each member is cast straight to its field type, so a saved value of another type
			// throws InvalidCastException; names not handled here go to the base class.
			switch (member_)
			{
				case "Strings": Strings = (Dictionary<string, LocalizedString>)value_; break;
				case "GlobalExpressions": GlobalExpressions = (Dictionary<string, Expression>)value_; break;
				case "GlobalFunctions": GlobalFunctions = (ProtoValueCollection)value_; break;
				case "ProtoSimObjects": ProtoSimObjects = (Dictionary<int, ProtoSimObject>)value_; break;
				case "SharedValueCollections": SharedValueCollections = (ProtoValueCollectionsByID)value_; break;
				case "AnonymousSimActions": AnonymousSimActions = (Dictionary<int, ProtoCommand>)value_; break;
				case "RPGSimCommands": RPGSimCommands = (Dictionary<string, ProtoCommand>)value_; break;
				case "Abilities": Abilities = (Dictionary<string, ProtoAbility>)value_; break;
				case "Characters": Characters = (Dictionary<string, ProtoCharacter>)value_; break;
				case "Runes": Runes = (Dictionary<string, ProtoRune>)value_; break;
				case "BattleFormations": BattleFormations = (Dictionary<string, ProtoBattleFormation>)value_; break;
				case "Dungeons": Dungeons = (Dictionary<string, ProtoDungeon>)value_; break;
				case "DungeonRooms": DungeonRooms = (Dictionary<string, ProtoDungeonRoom>)value_; break;
				case "Campaign": Campaign = (ProtoDungeonRegion[])value_; break;
				case "Leaderboards": Leaderboards = (Dictionary<string, ProtoLeaderboard>)value_; break;
				case "PvpTournaments": PvpTournaments = (Dictionary<string, ProtoTournament>)value_; break;
				case "PvpGuildTournaments": PvpGuildTournaments = (Dictionary<string, ProtoGuildTournament>)value_; break;
				case "Guilds": Guilds = (Dictionary<string, ProtoGuild>)value_; break;
				case "ScheduledEvents": ScheduledEvents = (Dictionary<string, ProtoScheduledEvent>)value_; break;
				case "SimObjectCollections": SimObjectCollections = (Dictionary<string, ProtoSimObjectCollection>)value_; break;
				case "PlayerRanks": PlayerRanks = (List<ProtoRank>)value_; break;
				case "Dialogs": Dialogs = (Dictionary<string, ProtoDialog>)value_; break;
				case "Controls": Controls = (Dictionary<string, ProtoControl>)value_; break;
				case "UXWidgets": UXWidgets = (Dictionary<string, ProtoUX>)value_; break;
				case "AdMappings": AdMappings = (Dictionary<string, ProtoAdMapping>)value_; break;
				// Convert.ToInt32 accepts whatever numeric type the serializer boxed; for example,
				// a boxed long 5 becomes 5.
				case "GemSubscriptionRepurchaseRemainder": GemSubscriptionRepurchaseRemainder = Convert.ToInt32(value_); break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			// Keys are compared as strings through ToString and are snake_case, unlike the
			// serialization names; a null key goes to the default branch.
			switch (key_ != null ? key_.ToString() : null)
			{
				case "strings": result_ = Strings; return true;
				case "global_expressions": result_ = GlobalExpressions; return true;
				case "global_functions": result_ = GlobalFunctions; return true;
				case "proto_sim_objects": result_ = ProtoSimObjects; return true;
				case "shared_value_collections": result_ = SharedValueCollections; return true;
				case "anonymous_sim_actions": result_ = AnonymousSimActions; return true;
				case "rpg_sim_commands": result_ = RPGSimCommands; return true;
				case "abilities": result_ = Abilities; return true;
				case "characters": result_ = Characters; return true;
				case "runes": result_ = Runes; return true;
				case "battle_formations": result_ = BattleFormations; return true;
				case "dungeons": result_ = Dungeons; return true;
				case "dungeon_rooms": result_ = DungeonRooms; return true;
				case "campaign": result_ = Campaign; return true;
				case "leaderboards": result_ = Leaderboards; return true;
				case "pvp_tournaments": result_ = PvpTournaments; return true;
				case "pvp_guild_tournaments": result_ = PvpGuildTournaments; return true;
				case "guilds": result_ = Guilds; return true;
				case "scheduled_events": result_ = ScheduledEvents; return true;
				case "sim_object_collections": result_ = SimObjectCollections; return true;
				case "player_ranks": result_ = PlayerRanks; return true;
				case "dialogs": result_ = Dialogs; return true;
				case "controls": result_ = Controls; return true;
				case "ux_widgets": result_ = UXWidgets; return true;
				case "ad_mappings": result_ = AdMappings; return true;
				// A new ScriptFunction bound to this instance is built on every lookup; scripts
				// call it as get_by_id(id) to reach GetProtoSimObject.
				case "get_by_id": result_ = ScriptFunction.Create(this, typeof(RPGData).GetMethod("GetProtoSimObject")); return true;
				case "gem_subscription_repurchase_remainder": result_ = GemSubscriptionRepurchaseRemainder; return true;
				// Keys not matched here fall back to ProtoDataRoot's own script lookup.
				default: return base.ScriptTryGet(key_, out result_);
			}
		}
	}

	/// <summary>
	/// Shared value schemas by their ID.
	/// </summary>
	public class ProtoValueCollectionsByID : Dictionary<int, ProtoValueCollection>, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// Returns default_ both when id_ is absent and when the stored collection is not a T. For
		/// example, with default_ left null, asking for a subtype of an entry stored as a plain
		/// ProtoValueCollection gives null.
		/// </summary>
		public T GetOrDefaultAs<T>(int id_, T default_ = null) where T : ProtoValueCollection
		{
			ProtoValueCollection value;
			return TryGetValue(id_, out value) ? value as T ?? default_ : default_;
		}

		public static void RegisterTypes(BFSerializableTypeRegistry registry_)
		{
			// Registers the plain dictionary type that Serialize writes and Deserialize casts to.
			registry_.RegisterDictionaryType<int, ProtoValueCollection>();
		}

		/// <summary>
		/// Writes a plain Dictionary copy of the entries under "Collections", since this object is
		/// itself the dictionary and has no separate member to save.
		/// </summary>
		public void Serialize(IBFMemberSerializer serializer_) { serializer_.SerializeMember("Collections", new Dictionary<int, ProtoValueCollection>(this)); }
		public void Deserialize(byte version_, string member_, object value_)
		{
			// Other member names are ignored without error, unlike in Dice and SimObject, which
			// throw on them.
			if (member_ != "Collections") return;
			// Entries are merged in through the indexer: existing keys are overwritten, and
			// entries that are not in the saved data stay, since nothing clears the dictionary
			// first.
			foreach (var pair in (Dictionary<int, ProtoValueCollection>)value_) this[pair.Key] = pair.Value;
		}
		public void PreObjectSerialize() {}
		public void PostObjectDeserialize() {}
		public bool MemberDeserializationError(string member_, Exception exception_) { return false; }

		/// <summary>
		/// Returns null for a key that is not found rather than throwing, so a caller cannot tell
		/// an unknown ID from a stored null entry.
		/// </summary>
		public object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : null; }
		public bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public bool ScriptTryGet(object key_, out object result_)
		{
			ProtoValueCollection value = null;
			// A null key finds nothing; any other key goes through CastToType<int> before the
			// lookup.
			var found = key_ != null && TryGetValue(key_.CastToType<int>(), out value);
			result_ = found ? value : null;
			return found;
		}
	}
}
