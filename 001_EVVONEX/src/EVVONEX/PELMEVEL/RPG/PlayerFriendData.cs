/*
 * Turns one server social entry into a flat friend record and saves that record member by member.
 * CreateFromDictionary reads the server keys, supplies defaults for absent ones, and resolves the
 * title ID to a proto from RPGData.LoadedData. Serialize and Deserialize use their own member
 * names and store the title as its ID, so loaded data must be present for either path to fill
 * TitleProto.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG.Generated;

namespace EVVONEX.PELMEVEL.RPG
{
    /// <summary>
    /// What the player knows of another player: the server's "social" entry for that player
    /// ({"bfid", "user":{"name","rank"}, "last_login" ms, "trophies", "roster_power", "gid",
    /// "social_character", "title_id", "suggested"}).
    /// </summary>
    public class PlayerFriendData : IBFSerializable
    {
        public long BFID;
        public string Name;
        public int Rank;
        public DateTime LastLogin;
        public int TrophiesWon;
        public int RosterPower;
        /// <summary>
        /// CreateFromDictionary also uses -1 when "gid" is absent, so both construction paths start
        /// from the same value.
        /// </summary>
        public long GuildId = -1;
        public GeneratedCharacter SocialCharacter;
        public ProtoSimObject TitleProto;
        public bool IsSuggested;

        public static PlayerFriendData CreateFromDictionary(Dictionary<string, object> data_)
        {
            // A null entry gives no record at all.
            if (data_ == null) return null;
            var user = data_.GetOrDefaultAs<Dictionary<string, object>>("user");
            // A title ID of 0, the value when "title_id" is absent, means no title and skips the
            // lookup.
            int titleID = data_.GetOrDefaultAs<int>("title_id");
            return new PlayerFriendData
            {
                BFID = data_.GetOrDefaultAs<long>("bfid", -1L),
                Name = user.GetOrDefaultAs<string>("name"),
                Rank = user.GetOrDefaultAs<int>("rank", 1),
                LastLogin = Core.Time.TimeUtils.FromMillisecondsSinceUnixEpoch(data_.GetOrDefaultAs<long>("last_login")),
                TrophiesWon = data_.GetOrDefaultAs<int>("trophies"),
                RosterPower = data_.GetOrDefaultAs<int>("roster_power"),
                GuildId = data_.GetOrDefaultAs<long>("gid", -1L),
                SocialCharacter = GeneratedCharacter.FromDictionary(data_.GetOrDefaultAs<Dictionary<string, object>>("social_character")),
                TitleProto = titleID != 0 ? RPGData.LoadedData.GetByID<ProtoSimObject>(titleID) : null,
                IsSuggested = data_.GetOrDefaultAs<bool>("suggested"),
            };
        }

        #region IBFSerializable

        public byte VERSION { get { return 0; } }

        /// <summary>The title is written as its proto ID and looked up again on load.</summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            serializer_.SerializeMember("BFID", BFID);
            // Name, SocialCharacter, the title and IsSuggested are skipped when they are null or
            // false. On load, these members then keep their initial null, no title or false.
            if (Name != null) serializer_.SerializeMember("Name", Name);
            serializer_.SerializeMember("Rank", Rank);
            serializer_.SerializeMember("LastLogin", LastLogin);
            serializer_.SerializeMember("TrophiesWon", TrophiesWon);
            serializer_.SerializeMember("RosterPower", RosterPower);
            serializer_.SerializeMember("GuildId", GuildId);
            if (SocialCharacter != null) serializer_.SerializeMember("SocialCharacter", SocialCharacter);
            if (TitleProto != null) serializer_.SerializeMember("TitleID", TitleProto.ProtoID);
            if (IsSuggested) serializer_.SerializeMember("IsSuggested", IsSuggested);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            // Unknown member names fall through with no effect, so a record saved with extra
            // members still loads.
            switch (member_)
            {
                case "BFID": BFID = Convert.ToInt64(value_); break;
                case "Name": Name = (string)value_; break;
                case "Rank": Rank = Convert.ToInt32(value_); break;
                case "LastLogin": LastLogin = (DateTime)value_; break;
                case "TrophiesWon": TrophiesWon = Convert.ToInt32(value_); break;
                case "RosterPower": RosterPower = Convert.ToInt32(value_); break;
                case "GuildId": GuildId = Convert.ToInt64(value_); break;
                case "SocialCharacter": SocialCharacter = (GeneratedCharacter)value_; break;
                // Only the ID was saved, so the proto is fetched again from the loaded data.
                case "TitleID": TitleProto = RPGData.LoadedData.GetByID<ProtoSimObject>(Convert.ToInt32(value_)); break;
                case "IsSuggested": IsSuggested = (bool)value_; break;
            }
        }

        public void PreObjectSerialize() { }
        public void PostObjectDeserialize() { }
        public bool MemberDeserializationError(string member_, Exception exception_) { return false; }

        #endregion
    }
}
