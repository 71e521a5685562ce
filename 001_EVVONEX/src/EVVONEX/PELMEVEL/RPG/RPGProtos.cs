using System;
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The player's template: the player's values, abilities and handlers.
	/// </summary>
	[ProtoName("player")]
	public class ProtoPlayer : ProtoSimObject
	{
		public override SimObject Instantiate(SimObject parent_, Simulation sim_, Dictionary<string, object> params_, TimeSpan? lifetime_ = null)
		{
			return new Player(this, sim_, params_);
		}
	}

	/// <summary>
	/// An offer that rewards the buyer each day for Duration days.
	/// </summary>
	[ProtoName("purchase_incentive")]
	public class ProtoPurchaseIncentive : ProtoSimObject, IBFSerializable
	{
		[ProtoSchema("@duration", Parse.As.Type)]
		public int Duration;

		public override SimObject Instantiate(SimObject parent_, Simulation sim_, Dictionary<string, object> params_, TimeSpan? lifetime_ = null)
		{
			return new PurchaseIncentive(this, parent_, params_);
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("Duration", Duration);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Duration") Duration = Convert.ToInt32(value_);
			else base.Deserialize(version_, member_, value_);
		}
	}

	/// <summary>
	/// A VIP level; Rank 0 is no VIP.
	/// </summary>
	[ProtoName("vip_rank")]
	public class ProtoVIPRank : ProtoSimObject, IBFSerializable
	{
		[ProtoSchema("@rank", Parse.As.Type)]
		public int Rank;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("Rank", Rank);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Rank") Rank = Convert.ToInt32(value_);
			else base.Deserialize(version_, member_, value_);
		}
	}

	/// <summary>
	/// Where the members of a team stand, by team size.
	/// </summary>
	[ProtoName("battle_formation")]
	public class ProtoBattleFormation : ProtoSimObject, IBFSerializable
	{
		[ProtoSchema(".*", Parse.As.Type)]
		public List<ProtoFormation> Formations;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Formations != null) serializer_.SerializeMember("Formations", Formations);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Formations") Formations = (List<ProtoFormation>)value_;
			else base.Deserialize(version_, member_, value_);
		}
	}

	/// <summary>
	/// A PvP tournament and its divisions.
	/// </summary>
	[ProtoName("tournament")]
	public class ProtoTournament : ProtoSimObject, IBFSerializable
	{
		[ProtoSchema(".divisions.*", Parse.As.Type)]
		public List<ProtoDivision> Divisions = new List<ProtoDivision>();

		/// <summary>
		/// Hooks the league widget calls with a league number: its group (which has the icon) and its numeral.
		/// </summary>
		[ProtoSchema("get_group", Parse.As.Type)]
		public ProtoFunc GetGroupFunc;

		[ProtoSchema("get_league_numeral", Parse.As.Type)]
		public ProtoFunc GetLeagueNumeralFunc;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("Divisions", Divisions);
			if (GetGroupFunc != null) serializer_.SerializeMember("GetGroupFunc", GetGroupFunc);
			if (GetLeagueNumeralFunc != null) serializer_.SerializeMember("GetLeagueNumeralFunc", GetLeagueNumeralFunc);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Divisions") Divisions = (List<ProtoDivision>)value_;
			else if (member_ == "GetGroupFunc") GetGroupFunc = (ProtoFunc)value_;
			else if (member_ == "GetLeagueNumeralFunc") GetLeagueNumeralFunc = (ProtoFunc)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_?.ToString())
			{
				case "get_group": result_ = GetGroupFunc?.CreateValueInstance(EVVONEX.Core.BFScript.ScriptFunctions.Context, null, null); return true;
				case "get_league_numeral": result_ = GetLeagueNumeralFunc?.CreateValueInstance(EVVONEX.Core.BFScript.ScriptFunctions.Context, null, null); return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}
	}

	/// <summary>
	/// A division of a tournament: its ranks by the trophies they take, lowest first.
	/// </summary>
	[ProtoName("division")]
	public class ProtoDivision : ProtoSimObject, IBFSerializable
	{
		[ProtoSchema(".ranks.*", Parse.As.Type)]
		public List<ProtoDivisionRank> Ranks = new List<ProtoDivisionRank>();

		/// <summary>
		/// The highest rank trophies_ reach; the first rank when none is reached.
		/// </summary>
		public ProtoDivisionRank GetRankForTrophies(int trophies_)
		{
			ProtoDivisionRank result = Ranks.Count > 0 ? Ranks[0] : null;
			foreach (var rank in Ranks)
			{
				if (trophies_ >= (int)rank.Trophies) result = rank;
			}
			return result;
		}

		/// <summary>
		/// The first rank trophies_ do not reach yet; null at the top.
		/// </summary>
		public ProtoDivisionRank GetNextRankForTrophies(int trophies_)
		{
			return Ranks.Find(rank => trophies_ < (int)rank.Trophies);
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("Ranks", Ranks);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Ranks") Ranks = (List<ProtoDivisionRank>)value_;
			else base.Deserialize(version_, member_, value_);
		}
	}

	/// <summary>
	/// What a mail from the game gives.
	/// </summary>
	[ProtoName("mail_reward")]
	public class ProtoMailReward : ProtoSimObject
	{
		public enum RewardType
		{
			LargeTokens
		}
	}

	[ProtoName("bonus")]
	public class ProtoBonus : ProtoSimObject
	{
	}

	[ProtoName("consumable_reminder")]
	public class ProtoConsumableReminder : ProtoSimObject
	{
	}

	[ProtoName("exclusive_popup")]
	public class ProtoExlusivePopup : ProtoSimObject
	{
	}

	/// <summary>
	/// A nationality a guild can give itself.
	/// </summary>
	[ProtoName("nationality")]
	public class Nationality : ProtoObject, IBFSerializable
	{
		[ProtoSchema("@name", Parse.As.Type)]
		public string Name;

		[ProtoSchema("@friendly_name", Parse.As.Type)]
		public LocalizedString FriendlyName;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Name != null) serializer_.SerializeMember("Name", Name);
			if (FriendlyName != null) serializer_.SerializeMember("FriendlyName", FriendlyName);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Name": Name = (string)value_; break;
				case "FriendlyName": FriendlyName = (LocalizedString)value_; break;
			}
		}

		public override object ScriptGet(object key_)
		{
			switch (key_?.ToString())
			{
				case "name": return Name;
				case "friendly_name": return FriendlyName;
				default: return base.ScriptGet(key_);
			}
		}
	}

	/// <summary>
	/// Objects that hold abilities by index.
	/// </summary>
	public interface IndexedAbilities
	{
		int NumAbilities { get; }
		Ability GetAbility(int index_);
	}

	/// <summary>
	/// Objects that hold characters by index.
	/// </summary>
	public interface IndexedCharacters
	{
	}
}
