using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The local player in the simulation: account, heroes (RPGCharacter children), runes,
	/// eligible rewards, paid transactions and the time of the next daily reset. Most of the
	/// player's state is in its values, which scripts read by name.
	/// </summary>
	public class Player : SimObject, IBFSerializable, IBFSerializablePackageID
	{
		public long BFID;
		public string Name;
		public Dictionary<int, Rune> Runes = new Dictionary<int, Rune>();
		public Dictionary<int, EligibleReward> EligibleRewards = new Dictionary<int, EligibleReward>();
		/// <summary>
		/// Purchases already spent on a cost, so one purchase never pays twice.
		/// </summary>
		public List<string> CompletedIAPTransactions = new List<string>();
		/// <summary>
		/// Store-verified purchases: transaction ID to product ID.
		/// </summary>
		public Dictionary<string, string> VerifiedIAPTransactions = new Dictionary<string, string>();
		public DateTime NextDailyResetTime;

		public Player()
		{
		}

		public Player(ProtoPlayer proto_, Simulation sim_, Dictionary<string, object> params_ = null) : base(null, proto_, null, sim_, params_)
		{
			sim_.Player = this;
		}

		public static void RegisterTypes(BFSerializableTypeRegistry reg_)
		{
			reg_.RegisterDictionaryType<int, Rune>();
			reg_.RegisterDictionaryType<int, EligibleReward>();
		}

		public override string ScriptName { get { return "player"; } }

		public bool HasName { get { return !string.IsNullOrEmpty(Name); } }

		/// <summary>
		/// The rank entry of the 1-based "rank" value.
		/// </summary>
		public ProtoRank Rank
		{
			get
			{
				var ranks = Sim.ProtoData.PlayerRanks;
				return ranks[Math.Min(ranks.Count - 1, Math.Max(0, this.ScriptGetOrDefault<int>("rank", 1) - 1))];
			}
		}

		public ProtoVIPRank VIPRank { get { return this.ScriptGetOrDefault<ProtoVIPRank>("vip_rank", null); } }

		public bool HasVIPRank()
		{
			return VIPRank != null && VIPRank.Rank > 0;
		}

		public ProtoSimObject ActiveTitle { get { return this.ScriptGetOrDefault<ProtoSimObject>("active_title", null); } }

		public int TotalFriendCapacity { get { return this.ScriptGetOrDefault<int>("total_friend_capacity", 0); } }

		/// <summary>
		/// The current PvP season's tournament, trophies and division; null outside a season.
		/// </summary>
		public TournamentStatus Tournament
		{
			get
			{
				var season = this.ScriptGetOrDefault<object>("pvp_season", null);
				if (season == null) return null;
				return new TournamentStatus
				{
					Name = season.ScriptGetOrDefault<string>("tournament", null),
					Trophies = season.ScriptGetOrDefault<FixedPointNumber>("trophies", FixedPointNumber.Zero),
					Division = season.ScriptGetOrDefault<int>("division", 0),
				};
			}
		}

		public class TournamentStatus
		{
			public string Name;
			public FixedPointNumber Trophies;
			public int Division;
		}

		/// <summary>
		/// The heroes, by the ProtoID of their ProtoRPGCharacter.
		/// </summary>
		public Dictionary<int, RPGCharacter> RPGCharacters
		{
			get { return Children.OfType<RPGCharacter>().ToDictionary(c => c.Proto.ProtoID); }
		}

		public RPGCharacter GetCharacter(ProtoRPGCharacter proto_)
		{
			return proto_ != null ? RPGCharacters.GetOrDefault(proto_.ProtoID) : null;
		}

		public bool HasUpgradeableCharacter()
		{
			return Children.OfType<RPGCharacter>().Any(c => c.ScriptGetOrDefault<bool>("can_upgrade", false));
		}

		/// <summary>
		/// The dungeons that drop the hero's tokens.
		/// </summary>
		public List<ProtoDungeon> GetCharacterTokenDungeons(ProtoRPGCharacter proto_)
		{
			return proto_.TokenDungeons ?? new List<ProtoDungeon>();
		}

		/// <summary>
		/// The named requirement or flag of the player: a Requirement value is evaluated with
		/// params_, anything else is read as a bool.
		/// </summary>
		public bool EvaluateRequirement(string name_, Dictionary<string, object> params_ = null)
		{
			var value = this.ScriptGetOrDefault<object>(name_, null);
			var requirement = value as Requirement;
			if (requirement != null) return requirement.EvaluateWith(Context, params_);
			return value.CastOrDefault<bool>(false);
		}

		public bool IsEligableForGuildButton()
		{
			return EvaluateRequirement("can_join_guild");
		}

		#region Runes

		/// <summary>
		/// The rune's wearer; null when no hero wears it.
		/// </summary>
		public RPGCharacter GetRpgCharacterFromRune(GeneratedRune rune_)
		{
			return Children.OfType<RPGCharacter>().FirstOrDefault(c => c.Runes != null && c.Runes.Any(r => r != null && r.Id == rune_.Id));
		}

		public bool IsRuneEquipped(GeneratedRune rune_)
		{
			return GetRpgCharacterFromRune(rune_) != null;
		}

		/// <summary>
		/// The runes for slot_ (and category_, when given) that the hero with that proto ID can
		/// wear: its own and those no other hero wears.
		/// </summary>
		public List<Rune> GetRunes(RuneSlot slot_, ProtoUX category_, int rpgCharacterProtoID_)
		{
			return Runes.Values.Where(r => r.Proto != null && r.Proto.Slot == slot_ && (category_ == null || r.Proto.Category == category_))
				.Where(r => { var wearer = GetRpgCharacterFromRune(r); return wearer == null || wearer.Proto.ProtoID == rpgCharacterProtoID_; })
				.ToList();
		}

		public bool HasMaterialsForRune(ProtoRune proto_)
		{
			return proto_.CraftCosts.EvaluateAll(Context);
		}

		#endregion

		#region Rewards and resets

		public void AddEligibleReward(EligibleReward reward_)
		{
			reward_.ID = EligibleRewards.Count > 0 ? EligibleRewards.Keys.Max() + 1 : 1;
			EligibleRewards[reward_.ID] = reward_;
		}

		public bool EligableForAnyDailyReward
		{
			get { return EligibleRewards.Values.OfType<DailyReward>().Any(r => r.IsEligible(Sim)); }
		}

		/// <summary>
		/// When daily things next reset; the next game day when never set.
		/// </summary>
		public DateTime GetNextDailyResetTime()
		{
			var rpgSim = Sim as RPGSim;
			return NextDailyResetTime != default(DateTime) || rpgSim == null ? NextDailyResetTime : rpgSim.Now + rpgSim.GameDayRemaining;
		}

		public void UpdateNextDailyResetTime(DateTime time_)
		{
			NextDailyResetTime = time_;
		}

		#endregion

		public override void PostDeserialize()
		{
			base.PostDeserialize();
			foreach (var rune in Runes.Values) rune.PostDeserialize(Sim);
		}

		#region IBFSerializable
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("BFID", BFID);
			if (Name != null) serializer_.SerializeMember("Name", Name);
			if (Runes.Count > 0) serializer_.SerializeMember("Runes", Runes);
			if (EligibleRewards.Count > 0) serializer_.SerializeMember("EligibleRewards", EligibleRewards);
			if (CompletedIAPTransactions.Count > 0) serializer_.SerializeMember("CompletedIAPTransactions", CompletedIAPTransactions);
			if (VerifiedIAPTransactions.Count > 0) serializer_.SerializeMember("VerifiedIAPTransactions", VerifiedIAPTransactions);
			serializer_.SerializeMember("NextDailyResetTime", NextDailyResetTime);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "BFID": BFID = Convert.ToInt64(value_); break;
				case "Name": Name = (string)value_; break;
				case "Runes": Runes = (Dictionary<int, Rune>)value_; break;
				case "EligibleRewards": EligibleRewards = (Dictionary<int, EligibleReward>)value_; break;
				case "CompletedIAPTransactions": CompletedIAPTransactions = (List<string>)value_; break;
				case "VerifiedIAPTransactions": VerifiedIAPTransactions = (Dictionary<string, string>)value_; break;
				case "NextDailyResetTime": NextDailyResetTime = (DateTime)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
		#endregion
	}
}
