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

		private Dictionary<ProtoUX, ProtoUX> _uiChars;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// The text of the string key_; the key itself when there is none.
		/// </summary>
		public static LocalizedString LocString(string key_)
		{
			var text = LoadedData != null ? LoadedData.Strings.GetOrDefault(key_) : null;
			return text ?? new LocalizedString(key_);
		}

		public static LocalizedString LocStringFormat(string key_, params object[] args_)
		{
			return new LocalizedString(string.Format(LocalizedString.LocaleCultureInfo, LocString(key_).Text, args_));
		}

		public static ProtoGuild GetGuildBase()
		{
			return LoadedData.Guilds["guild_base"];
		}

		public static void RegisterSerializableTypes(BFSerializableTypeRegistry registry_)
		{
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
			return ProtoSimObjects.GetOrDefault(id_) as T;
		}

		/// <summary>
		/// The proto sim object with ID id_, for scripts as get_by_id(id); null when there is none.
		/// </summary>
		public ProtoSimObject GetProtoSimObject(int id_)
		{
			return GetByID<ProtoSimObject>(id_);
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			if (key_ != null && key_.ToString() == "get_by_id")
			{
				result_ = ScriptFunction.Create(this, typeof(RPGData).GetMethod("GetProtoSimObject"));
				return true;
			}
			return base.ScriptTryGet(key_, out result_);
		}

		/// <summary>
		/// The look of ux_ for the UI: a copy drawn on the "UI" layer.
		/// </summary>
		public ProtoUX MakeUIChar(ProtoUX ux_)
		{
			if (ux_ == null) return null;
			_uiChars = _uiChars ?? new Dictionary<ProtoUX, ProtoUX>();
			return _uiChars.GetOrCreate(ux_, () =>
			{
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
			return ProtoSimObjects.Values.OfType<ProtoRPGCharacter>().Where(hero =>
				(hero.PromotionStages ?? new List<ProtoPromotionStage>()).Concat(hero.EpicStages ?? new List<ProtoPromotionStage>())
				.Any(stage => stage.RecipeCosts.EvaluateCosts(sim_.Context).Any(cost =>
				{
					var resource = cost.Resource as BaseValue;
					return resource != null && resource.Proto != null && resource.Proto.Name == evo_.Name;
				}))).ToList();
		}

		/// <summary>
		/// The categories of the runes that fit slot_, each once, in rune order.
		/// </summary>
		public List<ProtoUX> GetRuneCategoriesBySlot(RuneSlot slot_, bool craftableOnly_)
		{
			return Runes.Values.Where(r => r.Slot == slot_ && r.Category != null && (!craftableOnly_ || r.Craftable)).Select(r => r.Category).Distinct().ToList();
		}

		public List<ProtoRune> GetProtoRunesBySlot(RuneSlot slot_, ProtoUX category_)
		{
			return Runes.Values.Where(r => r.Slot == slot_ && (category_ == null || r.Category == category_)).ToList();
		}

		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(RPGData), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(RPGData), member_, value_)) base.Deserialize(version_, member_, value_); }
	}

	/// <summary>
	/// Shared value schemas by their ID.
	/// </summary>
	public class ProtoValueCollectionsByID : Dictionary<int, ProtoValueCollection>, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public T GetOrDefaultAs<T>(int id_, T default_ = null) where T : ProtoValueCollection
		{
			ProtoValueCollection value;
			return TryGetValue(id_, out value) ? value as T ?? default_ : default_;
		}

		public static void RegisterTypes(BFSerializableTypeRegistry registry_)
		{
			registry_.RegisterDictionaryType<int, ProtoValueCollection>();
		}

		public void Serialize(IBFMemberSerializer serializer_) { serializer_.SerializeMember("Collections", new Dictionary<int, ProtoValueCollection>(this)); }
		public void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ != "Collections") return;
			foreach (var pair in (Dictionary<int, ProtoValueCollection>)value_) this[pair.Key] = pair.Value;
		}
		public void PreObjectSerialize() {}
		public void PostObjectDeserialize() {}
		public bool MemberDeserializationError(string member_, Exception exception_) { return false; }

		public object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : null; }
		public bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public bool ScriptTryGet(object key_, out object result_)
		{
			ProtoValueCollection value = null;
			var found = key_ != null && TryGetValue(key_.CastToType<int>(), out value);
			result_ = found ? value : null;
			return found;
		}
	}
}
