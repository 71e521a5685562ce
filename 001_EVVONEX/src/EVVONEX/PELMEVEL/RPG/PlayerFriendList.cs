/*
 * Keeps the client's view of friends keyed by player ID, the pending outgoing invites and
 * per-friend cooldown data, and saves all four collections as members. SetFriends replaces the
 * friend set from a new list and then prunes invites to anyone who is now a real friend.
 * AddPendingInvite is the only method that grows the invite lists, and it keeps them free of
 * duplicates. It stores names lower-cased with ToLowerInvariant, and every name lookup lower-cases
 * its input the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RPG
{
    /// <summary>
    /// The player's friends (real and suggested), the invites sent and not yet answered (by id and
    /// by name, names without regard to case), and each friend's cooldown after being used.
    /// </summary>
    public class PlayerFriendList : IBFSerializable
    {
        /// <summary>
        /// The data kept per friend beyond the server record; here, only when its cooldown ends.
        /// </summary>
        public class FriendMeta : IBFSerializable
        {
            public DateTime CooldownEnd;

            public byte VERSION { get { return 0; } }
            public void Serialize(IBFMemberSerializer serializer_) { serializer_.SerializeMember("CooldownEnd", CooldownEnd); }
            public void Deserialize(byte version_, string member_, object value_) { if (member_ == "CooldownEnd") CooldownEnd = (DateTime)value_; }
            public void PreObjectSerialize() { }
            public void PostObjectDeserialize() { }
            public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
        }

        public Dictionary<long, PlayerFriendData> Friends = new Dictionary<long, PlayerFriendData>();
        /// <summary>
        /// Keyed by the same player IDs as Friends. SetFriends leaves it untouched, so cooldowns
        /// survive a refresh of the friend list.
        /// </summary>
        public Dictionary<long, FriendMeta> Meta = new Dictionary<long, FriendMeta>();
        public List<long> PendingInviteIDs = new List<long>();
        public List<string> PendingInviteNames = new List<string>();

        /// <summary>
        /// Builds a new list on each read, in the dictionary's enumeration order.
        /// </summary>
        public List<PlayerFriendData> AllFriends { get { return Friends.Values.ToList(); } }

        /// <summary>Friends the player has, not suggested ones.</summary>
        public int RealFriendCount { get { return Friends.Values.Count(f => !f.IsSuggested); } }

        /// <summary>Replaces the friends; an invite to someone now a real friend is no longer pending.</summary>
        public void SetFriends(IEnumerable<PlayerFriendData> friends_)
        {
            // Null entries are dropped. Two entries with the same BFID make ToDictionary throw an
            // ArgumentException before the assignment, leaving Friends unchanged.
            Friends = friends_.Where(f => f != null).ToDictionary(f => f.BFID);
            // Only real friends clear invites; a suggested player with a pending invite keeps it.
            foreach (var friend in Friends.Values.Where(f => !f.IsSuggested))
            {
                PendingInviteIDs.Remove(friend.BFID);
                // Lower-cased to match how names are stored, so a friend named "Ana" removes the
                // stored "ana".
                if (friend.Name != null) PendingInviteNames.Remove(friend.Name.ToLowerInvariant());
            }
        }

        public bool IsFriend(long bfid_, bool includeSuggested_)
        {
            PlayerFriendData friend;
            // A suggested entry counts only when includeSuggested_ is true.
            return Friends.TryGetValue(bfid_, out friend) && (includeSuggested_ || !friend.IsSuggested);
        }

        public bool IsFriend(string name_, bool includeSuggested_)
        {
            // Compares with OrdinalIgnoreCase, so "ANA" matches a friend named "ana".
            return Friends.Values.Any(f => (includeSuggested_ || !f.IsSuggested) && string.Equals(f.Name, name_, StringComparison.OrdinalIgnoreCase));
        }

        public bool HasPendingInvite(long bfid_) { return PendingInviteIDs.Contains(bfid_); }

        /// <summary>
        /// A null name never counts as pending.
        /// </summary>
        public bool HasPendingInvite(string name_) { return name_ != null && PendingInviteNames.Contains(name_.ToLowerInvariant()); }

        public void AddPendingInvite(long bfid_)
        {
            // Skips IDs already present, so each ID appears at most once.
            if (!PendingInviteIDs.Contains(bfid_)) PendingInviteIDs.Add(bfid_);
        }

        public void AddPendingInvite(string name_)
        {
            if (!HasPendingInvite(name_)) PendingInviteNames.Add(name_.ToLowerInvariant());
        }

        /// <summary>DateTime.MinValue when the friend has never been used.</summary>
        public DateTime CooldownEndTime(long bfid_)
        {
            FriendMeta meta;
            return Meta.TryGetValue(bfid_, out meta) ? meta.CooldownEnd : DateTime.MinValue;
        }

        /// <summary>
        /// The cooldown must end strictly after now_; one that ends exactly at now_ no longer
        /// counts.
        /// </summary>
        public bool IsFriendOnCooldown(long bfid_, DateTime now_) { return CooldownEndTime(bfid_) > now_; }

        #region IBFSerializable

        public byte VERSION { get { return 0; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            serializer_.SerializeMember("Friends", Friends);
            serializer_.SerializeMember("Meta", Meta);
            serializer_.SerializeMember("PendingInviteIDs", PendingInviteIDs);
            serializer_.SerializeMember("PendingInviteNames", PendingInviteNames);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                // Each collection is replaced wholesale by the saved one.
                case "Friends": Friends = (Dictionary<long, PlayerFriendData>)value_; break;
                case "Meta": Meta = (Dictionary<long, FriendMeta>)value_; break;
                case "PendingInviteIDs": PendingInviteIDs = (List<long>)value_; break;
                case "PendingInviteNames": PendingInviteNames = (List<string>)value_; break;
            }
        }

        public void PreObjectSerialize() { }
        public void PostObjectDeserialize() { }
        public bool MemberDeserializationError(string member_, Exception exception_) { return false; }

        #endregion
    }
}
