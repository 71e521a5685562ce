/*
 * Defines a guild tournament: its name, localized titles and descriptions, an icon, a dictionary
 * of position rewards, and four ProtoFunc hooks. Serialize and Deserialize move each non-null
 * field by member name, with base fallback on read. The script methods expose the fields under
 * their schema-path names. The four public helpers at the end invoke the hooks with (context,
 * payload, this) and turn the result into a typed value, giving null or an empty list when a hook
 * is missing.
 */
using System;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Core.Localization;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;

namespace EVVONEX.PELMEVEL.RPG {
    /// <summary>
    /// Unlike ProtoGuild, this type has no _scriptDefault fallback: unknown script keys throw in
    /// ScriptGet and fail in ScriptTryGet.
    /// </summary>
    public class ProtoGuildTournament : ProtoObject, EVVONEX.Core.Serialization.IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID, IScriptInspectable {
        /// <summary>
        /// The only field without a ProtoSchema path; it is carried by the ProtoName attribute and
        /// exposed to scripts as "name".
        /// </summary>
        [ProtoName]
        public String Name;

        [ProtoSchema("@friendly_name", As.Type)]
        public LocalizedString FriendlyName;

        [ProtoSchema("@rewards_title", As.Type)]
        public LocalizedString RewardsTitle;

        [ProtoSchema("@rewards_description", As.Type)]
        public LocalizedString RewardsDescription;
        
        /// <summary>
        /// The schema and script key use "leaderboards", while the field name uses "Leaderboard". A
        /// change must keep the strings in ProtoSchema, Serialize/Deserialize and the script
        /// switches in step.
        /// </summary>
        [ProtoSchema("@leaderboards_reward_subtitle", As.Type)]
        public LocalizedString LeaderboardRewardSubtitle;
        
        [ProtoSchema("@icon", As.Type)]
        public String Icon;

        /// <summary>
        /// Keyed by string, with values of type ProtoGuildPositionReward. The whole dictionary is
        /// serialized and read back as one member.
        /// </summary>
        [ProtoSchema("position_rewards.*", As.Type)]
        public Dictionary<String, ProtoGuildPositionReward> PositionRewards;

        /// <summary>
        /// Each of these four functions is only invoked through the matching helper method at the
        /// end of the class. Each may be null, and its helper handles that case.
        /// </summary>
        [ProtoSchema("get_position_reward", As.Type)]
        public ProtoFunc GetPositionRewardFunc;

        [ProtoSchema("get_reward_rewards", As.Type)]
        public ProtoFunc GetRewardRewardsFunc;

        [ProtoSchema("mail_message_body", As.Type)]
        public ProtoFunc GetMessageBodyFunc;

        [ProtoSchema("mail_message_subject", As.Type)]
        public ProtoFunc GetMessageSubjectFunc;

        #region IBFSerializable

        public byte VERSION {
            get { return 0; }
        }

        string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID {
            get { return null; }
        }

        /// <summary>
        /// Writes base members first, then each non-null field. The names used must match the
        /// Deserialize cases, or those values would be sent to base.Deserialize on read.
        /// </summary>
        public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_) {
            base.Serialize(serializer_);

            if (Name != null) {
                serializer_.SerializeMember("Name", Name, null, false);
            }

            if (FriendlyName != null) {
                serializer_.SerializeMember("FriendlyName", FriendlyName, null, false);
            }

            if (RewardsTitle != null) {
                serializer_.SerializeMember("RewardsTitle", RewardsTitle, null, false);
            }

            if (RewardsDescription != null) {
                serializer_.SerializeMember("RewardsDescription", RewardsDescription, null, false);
            }
            
            if (LeaderboardRewardSubtitle != null) {
                serializer_.SerializeMember("LeaderboardRewardSubtitle", LeaderboardRewardSubtitle, null, false);
            }

            if (Icon != null) {
                serializer_.SerializeMember("Icon", Icon, null, false);
            }

            if (PositionRewards != null) {
                serializer_.SerializeMember("PositionRewards", PositionRewards, null, false);
            }

            if (GetPositionRewardFunc != null) {
                serializer_.SerializeMember("GetPositionRewardFunc", GetPositionRewardFunc, null, false);
            }

            if (GetRewardRewardsFunc != null) {
                serializer_.SerializeMember("GetRewardRewardsFunc", GetRewardRewardsFunc, null, false);
            }

            if (GetMessageBodyFunc != null) {
                serializer_.SerializeMember("GetMessageBodyFunc", GetMessageBodyFunc, null, false);
            }

            if (GetMessageSubjectFunc != null) {
                serializer_.SerializeMember("GetMessageSubjectFunc", GetMessageSubjectFunc, null, false);
            }
        }

        /// <summary>
        /// Direct casts mean a stored value of the wrong type throws InvalidCastException. Unknown
        /// member names go to the base with the version unchanged.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_) {
            switch (member_) {
            case "Name":
                Name = (String)value_;
                break;
            case "FriendlyName":
                FriendlyName = (LocalizedString)value_;
                break;
            case "RewardsTitle":
                RewardsTitle = (LocalizedString)value_;
                break;
            case "RewardsDescription":
                RewardsDescription = (LocalizedString)value_;
                break;
            case "LeaderboardRewardSubtitle":
                LeaderboardRewardSubtitle = (LocalizedString)value_;
                break;
            case "Icon":
                Icon = (String)value_;
                break;
            case "PositionRewards":
                PositionRewards = (Dictionary<String, ProtoGuildPositionReward>)value_;
                break;
            case "GetPositionRewardFunc":
                GetPositionRewardFunc = (ProtoFunc)value_;
                break;
            case "GetRewardRewardsFunc":
                GetRewardRewardsFunc = (ProtoFunc)value_;
                break;
            case "GetMessageBodyFunc":
                GetMessageBodyFunc = (ProtoFunc)value_;
                break;
            case "GetMessageSubjectFunc":
                GetMessageSubjectFunc = (ProtoFunc)value_;
                break;
            default:
                base.Deserialize(version_, member_, value_);
                break;
            }
        }

        #endregion

        #region IScriptObject

        /// <summary>
        /// Script keys follow the schema paths, not the field names, e.g. "mail_message_body"
        /// returns GetMessageBodyFunc and "get_position_reward" returns GetPositionRewardFunc. Any
        /// other key, or null, throws ArgumentException.
        /// </summary>
        public object ScriptGet(object key_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "friendly_name":
                return this.FriendlyName;
            case "get_position_reward":
                return this.GetPositionRewardFunc;
            case "get_reward_rewards":
                return this.GetRewardRewardsFunc;
            case "icon":
                return this.Icon;
            case "leaderboards_reward_subtitle":
                return this.LeaderboardRewardSubtitle;
            case "mail_message_body":
                return this.GetMessageBodyFunc;
            case "mail_message_subject":
                return this.GetMessageSubjectFunc;
            case "name":
                return this.Name;
            case "position_rewards":
                return this.PositionRewards;
            case "rewards_description":
                return this.RewardsDescription;
            case "rewards_title":
                return this.RewardsTitle;
            default:
                throw new System.ArgumentException(key_ == null ? "<null>" : key_.ToString());
            }
        }

        /// <summary>
        /// Reports true for each of the eleven known keys regardless of value, and false otherwise.
        /// </summary>
        public bool ScriptIsSet(object key_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "friendly_name":
                return true;
            case "get_position_reward":
                return true;
            case "get_reward_rewards":
                return true;
            case "icon":
                return true;
            case "leaderboards_reward_subtitle":
                return true;
            case "mail_message_body":
                return true;
            case "mail_message_subject":
                return true;
            case "name":
                return true;
            case "position_rewards":
                return true;
            case "rewards_description":
                return true;
            case "rewards_title":
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Same key table as ScriptGet, but unknown or null keys produce false and a null result
        /// instead of an exception.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "friendly_name":
                result_ = this.FriendlyName;
                return true;
            case "get_position_reward":
                result_ = this.GetPositionRewardFunc;
                return true;
            case "get_reward_rewards":
                result_ = this.GetRewardRewardsFunc;
                return true;
            case "icon":
                result_ = this.Icon;
                return true;
            case "leaderboards_reward_subtitle":
                result_ = this.LeaderboardRewardSubtitle;
                return true;
            case "mail_message_body":
                result_ = this.GetMessageBodyFunc;
                return true;
            case "mail_message_subject":
                result_ = this.GetMessageSubjectFunc;
                return true;
            case "name":
                result_ = this.Name;
                return true;
            case "position_rewards":
                result_ = this.PositionRewards;
                return true;
            case "rewards_description":
                result_ = this.RewardsDescription;
                return true;
            case "rewards_title":
                result_ = this.RewardsTitle;
                return true;
            default:
                result_ = null;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Returns null when no function is configured. Because of the `as` cast, it also returns
        /// null when the function's result is not a ProtoGuildPositionReward.
        /// </summary>
        public ProtoGuildPositionReward GetPositionReward(IScriptInspectable context, Dictionary<String, Object> payload) {
            return GetPositionRewardFunc == null ? null : GetPositionRewardFunc.Invoke(context, payload, this) as ProtoGuildPositionReward;
        }
        
        /// <summary>
        /// With no function configured, this returns a new empty list. With one configured, the
        /// `as` cast yields null if the result is not exactly a List&lt;Dictionary&lt;String,
        /// Object&gt;&gt;, so callers may receive either an empty list or null.
        /// </summary>
        public List<Dictionary<String, Object>> GetRewards(IScriptInspectable context, Dictionary<String, Object> payload) {
            return GetRewardRewardsFunc == null ? new List<Dictionary<String, Object>>() : GetRewardRewardsFunc.Invoke(context, payload, this) as List<Dictionary<String, Object>>;
        }

        /// <summary>
        /// Null when the function is missing or returns null; otherwise the result's ToString, so a
        /// returned 42 becomes "42".
        /// </summary>
        public String GetMailMessageBody(IScriptInspectable context, Dictionary<String, Object> payload) {
            var result = GetMessageBodyFunc == null ? null : GetMessageBodyFunc.Invoke(context, payload, this);
            return result == null ? null : result.ToString();
        }
        
        /// <summary>
        /// Same pattern as the body: null for a missing function or a null result, otherwise the
        /// result's ToString text.
        /// </summary>
        public String GetMailMessageSubject(IScriptInspectable context, Dictionary<String, Object> payload) {
            var result = GetMessageSubjectFunc == null ? null : GetMessageSubjectFunc.Invoke(context, payload, this);
            return result == null ? null : result.ToString();
        }
    }
}
