/*
 * Wraps one guild's raw key/value dictionary and exposes typed, read-only views of it: plain
 * fields such as name and id, member, roster and pending-invite lookups, leaderboard ranks, and
 * values computed by guild scripts. Nothing is cached or copied, so every property and method
 * reads the wrapped dictionary again on each call. Lookups on the "members" and "invites"
 * sub-dictionaries return null when that sub-dictionary or entry is absent, and callers are
 * expected to check for it. The invite and kick permission check combines roster ranks, the
 * open-invite flag and pending invites.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Guilds
{
    /// <summary>
    /// The wrapped dictionary is held by reference, so changes made to it elsewhere show up in
    /// these properties on the next read.
    /// </summary>
    public class GuildData 
    {
        private Dictionary<string, Object> _guildDictionary;
        
        public GuildData(Dictionary<string, Object> guildDictionary)
        {
            _guildDictionary = guildDictionary;
        }

        public Dictionary<string, Object> ExternalValues { get { return _guildDictionary; } }
        /// <summary>
        /// The trailing ?? string.Empty means these text properties never return null to callers,
        /// even if the stored value is null.
        /// </summary>
        public string Name { get { return _guildDictionary.GetOrDefaultAs<string>("name", string.Empty) ?? string.Empty; } }
        public string Motto { get { return _guildDictionary.GetOrDefaultAs<string>("motto", string.Empty) ?? string.Empty; } }
        public string MOTD { get { return _guildDictionary.GetOrDefaultAs<string>("motd", string.Empty) ?? string.Empty; } }
        public string Nation { get { return _guildDictionary.GetOrDefaultAs<string>("cc", string.Empty) ?? string.Empty; } }
        public bool IsOpenInvite { get { return _guildDictionary.GetOrDefaultAs<bool>("open"); } }
        /// <summary>
        /// The roster count takes precedence over the stored "size" field. For example, a "members"
        /// dictionary with 3 keys gives 3 even if "size" holds 5. The "size" field is read only
        /// when there is no "members" dictionary.
        /// </summary>
        public int Size
        {
            get
            {
                // GetRosterKeys builds a new list on every call just to count it.
                var count = GetRosterKeys();
                if (count != null)
                {
                    return count.Count;
                }

                return _guildDictionary.GetOrDefaultAs<int>("size", 0);
            }
        }
        public long GuildId { get { return _guildDictionary.GetOrDefaultAs<long>("gid", -1L); } }

        /// <summary>
        /// These three values come from guild scripts run against the raw dictionary with the UX
        /// context, so they are recomputed on every access.
        /// </summary>
        public int Crowns { get { return EVVONEX.PELMEVEL.RPG.RPGData.GetGuildBase().Values.ScriptInvoke<int>("guild_summary_crowns", Hammer.Hammer.UX.Context, _guildDictionary); } }
        public bool Full { get { return EVVONEX.PELMEVEL.RPG.RPGData.GetGuildBase().Values.ScriptInvoke<bool>("guild_is_full", Hammer.Hammer.UX.Context, _guildDictionary); } }
        public int Capacity { get { return EVVONEX.PELMEVEL.RPG.RPGData.GetGuildBase().Values.ScriptInvoke<int>("guild_capacity", Hammer.Hammer.UX.Context, _guildDictionary); } }
        
        /// <summary>
        /// Light view over a single member's entry from the "members" sub-dictionary.
        /// </summary>
        public class RosterEntry
        {
            private Dictionary<string, object> _rosterEntryDictionary;
            public Dictionary<string, Object> RosterEntryDictionary { get { return _rosterEntryDictionary; } }

            public int Rank { get { return _rosterEntryDictionary.GetOrDefaultAs<int>("rank"); } }
            public int Crowns { get { return EVVONEX.PELMEVEL.RPG.RPGData.GetGuildBase().Values.ScriptInvoke<int>("guild_roster_entry_crowns", Hammer.Hammer.UX.Context, _rosterEntryDictionary); } }

            public RosterEntry(Dictionary<string, Object> rosterEntryDictionary)
            {
                _rosterEntryDictionary = rosterEntryDictionary;
            }
        }

        public class PendingInviteEntry
        {
            private Dictionary<string, object> _pendingInviteEntryDictionary;

            /// <summary>
            /// Set from the invites dictionary key passed in by the caller, not read from the entry
            /// itself.
            /// </summary>
            public long InvitedBFID { get; private set; }

            public long InvitedByBFID { get { return _pendingInviteEntryDictionary.GetOrDefaultAs<long>("fromBfid"); } }

            /// <summary>
            /// "sent" is read as milliseconds since the Unix epoch. A missing value is converted
            /// the same way as any other number.
            /// </summary>
            public DateTime InviteDate { get { return Core.Time.TimeUtils.FromMillisecondsSinceUnixEpoch(_pendingInviteEntryDictionary.GetOrDefaultAs<long>("sent")); } }

            public PendingInviteEntry(long invitedBFID, Dictionary<string, Object> pendingInviteEntryDictionary)
            {
                InvitedBFID = invitedBFID;
                _pendingInviteEntryDictionary = pendingInviteEntryDictionary;
            }
        }

        /// <summary>
        /// Plain result holder. Leaderboard stays null when the name is not among the loaded
        /// leaderboards.
        /// </summary>
        public class LeaderboardRanking
        {
            public int Rank;
            public int Value;
            public EVVONEX.PELMEVEL.RPG.ProtoLeaderboard Leaderboard;
        }

        public static string FormatGuildNameOrDefault(string guildName, long guildId)
        {
            // Null or empty names fall back to the localized "guild_default_name" text, formatted
            // with the guild id.
            return string.IsNullOrEmpty(guildName) ? PELMEVEL.RPG.RPGData.LocStringFormat("guild_default_name", guildId).ToString() : guildName;
        }

        public string GetDisplayName()
        {
            return FormatGuildNameOrDefault(Name, GuildId);
        }

        public bool HasMember(long bfid)
        {
            var members = _guildDictionary.GetOrDefaultAs<Dictionary<long, object>>("members");
            if (members == null) return false;

            return members.ContainsKey(bfid);
        }
        
        /// <summary>
        /// An id that parses as a number is looked up directly in the roster. Any other text is
        /// treated as a player name and matched through the "social" entries.
        /// </summary>
        public bool HasMember(string playerId)
        {
            long bfid;
            if (long.TryParse(playerId, out bfid))
            {
                return HasMember(bfid);
            }
            else
            {
                var socials = _guildDictionary.GetOrDefaultAs<Dictionary<long, object>>("social");
                if (socials == null) return false;

                // The name match ignores case, and the method returns on the first matching social
                // entry. Whether that entry's key is in "members" then decides the result, without
                // checking later entries.
                foreach (var social in socials)
                {
                    var dict = social.Value.CastOrDefault<Dictionary<string, object>>();
                    var user = dict.GetOrDefaultAs<Dictionary<string, object>>("user");
                    if (string.Compare(user.GetOrDefaultAs<string>("name"), playerId, true) == 0)
                        return HasMember(social.Key);
                }

            }
            return false;
        }

        /// <summary>
        /// Returns null both when there is no roster and when the id is not in it.
        /// </summary>
        public RosterEntry GetRosterEntryByBFID(long bfid)
        {
            var members = _guildDictionary.GetOrDefaultAs<Dictionary<long, object>>("members");
            if (members == null) return null;

            var entryDict = members.GetOrDefaultAs<Dictionary<string, object>>(bfid);
            if (entryDict == null) return null;

            return new RosterEntry(entryDict);
        }

        /// <summary>
        /// Returns a fresh copy of the member ids, so callers may sort or modify it. Returns null,
        /// not an empty list, when "members" is absent.
        /// </summary>
        public List<long> GetRosterKeys()
        {
            var members = _guildDictionary.GetOrDefaultAs<Dictionary<long, object>>("members");
            if (members == null) return null;

            return new List<long>(members.Keys);
        }

        /// <summary>
        /// -1 marks "not in roster", and GuildManager.GuildRankFromInt maps that value to a rank.
        /// </summary>
        public int GetPlayerRank(long bfid)
        {
            var entry = GetRosterEntryByBFID(bfid);
            if (entry == null) return -1;
            return entry.Rank;
        }

        public List<long> GetPendingInviteKeys()
        {
            var pendingInvites = _guildDictionary.GetOrDefaultAs<Dictionary<long, object>>("invites");
            if (pendingInvites == null) return null;

            return new List<long>(pendingInvites.Keys);
        }

        public PendingInviteEntry GetPendingInviteEntryByBFID(long bfid)
        {
            var pendingInvites = _guildDictionary.GetOrDefaultAs<Dictionary<long, object>>("invites");
            if (pendingInvites == null) return null;

            var entryDict = pendingInvites.GetOrDefaultAs<Dictionary<string, object>>(bfid);
            if (entryDict == null) return null;

            return new PendingInviteEntry(bfid, entryDict);
        }

        private EVVONEX.PELMEVEL.RPG.ProtoLeaderboard GetProtoLeaderboard(string name)
        {
            var leaderboards = EVVONEX.PELMEVEL.RPG.RPGData.LoadedData.Leaderboards;
            EVVONEX.PELMEVEL.RPG.ProtoLeaderboard proto = null;
            if (leaderboards.TryGetValue(name, out proto))
            {
                return proto;
            }

            return null;
        }

        /// <summary>
        /// Only checks that the "ranks" key is present. GetLeaderboardRanking can still return null
        /// for a given leaderboard name.
        /// </summary>
        public bool HasRankingInfo()
        {
            return _guildDictionary.ContainsKey("ranks");
        }

        /// <summary>
        /// Both a missing "ranks" section and a missing entry for this leaderboard yield null.
        /// Missing "rank" or "value" fields inside an entry are passed through as whatever the
        /// lookup returns for them.
        /// </summary>
        public LeaderboardRanking GetLeaderboardRanking(string leaderboardName)
        {
            var ranks = _guildDictionary.GetOrDefaultAs<Dictionary<string, object>>("ranks");
            if (ranks == null) return null;

            var rank = ranks.GetOrDefaultAs<Dictionary<string, object>>(leaderboardName);
            if (rank == null) return null;

            return new LeaderboardRanking {
                Rank = rank.GetOrDefaultAs<int>("rank"),
                Value = rank.GetOrDefaultAs<int>("value"),
                Leaderboard = GetProtoLeaderboard(leaderboardName),
            };
        }
        
        /// <summary>
        /// Returns true if either path allows an action. An invite is possible when the guild is
        /// open, the other player is outside the roster and has no pending invite. A kick is
        /// possible when the local player is an officer or leader who outranks the other player, or
        /// the other player is a non-member.
        /// </summary>
        public bool GetCanInviteOrKickFromGuild(long localBfid, long otherBfid)
        {
            bool result = false;
            var localRank = GuildManager.GuildRankFromInt(GetPlayerRank(localBfid));
            var otherRank = GuildManager.GuildRankFromInt(GetPlayerRank(otherBfid));
            bool canInvite = IsOpenInvite && otherRank == GuildManager.GuildRank.NonMember && GetPendingInviteEntryByBFID(otherBfid) == null;
            bool canKick = localRank.IsOfficerOrLeader() && (otherRank == GuildManager.GuildRank.NonMember || localRank.HasAuthorityOver(otherRank));
            
            result = canInvite || canKick;
            return result;
        }
    }
}
