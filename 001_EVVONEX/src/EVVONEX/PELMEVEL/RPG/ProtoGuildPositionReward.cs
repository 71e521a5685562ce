/*
 * Holds the reward for one placing in a guild tournament: its sort order, two localized strings
 * and a RandomTable of rewards. Serialize and Deserialize move these fields by member name,
 * leaving out nulls and a zero SortOrder. The three script methods expose the fields under
 * snake_case keys, and GetPositionString gives a null-safe text form.
 */
using System;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RPG {
    /// <summary>
    /// These objects are the values of ProtoGuildTournament.PositionRewards and may be the result
    /// of its GetPositionReward.
    /// </summary>
    public class ProtoGuildPositionReward : ProtoObject, EVVONEX.Core.Serialization.IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID, EVVONEX.Core.BFScript.IScriptInspectable {
        [ProtoSchema("@sort_order", As.Type)]
        public Int32 SortOrder;

        [ProtoSchema("@position_string", As.Type)]
        public LocalizedString PositionString;

        [ProtoSchema("@friendly_name", As.Type)]
        public LocalizedString FriendlyName;

        [ProtoSchema(".rewards", As.Type)]
        public RandomTable Rewards;

        #region IBFSerializable

        public byte VERSION {
            get { return 0; }
        }

        string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID {
            get { return null; }
        }

        public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_) {
            base.Serialize(serializer_);

            // A zero SortOrder is not written. On read the absent member leaves the field at the
            // int default of 0, so the value still round-trips, e.g. 0 in, nothing stored, 0 out.
            if (SortOrder != 0) {
                serializer_.SerializeMember("SortOrder", SortOrder, null, false);
            }

            if (PositionString != null) {
                serializer_.SerializeMember("PositionString", PositionString, null, false);
            }

            if (FriendlyName != null) {
                serializer_.SerializeMember("FriendlyName", FriendlyName, null, false);
            }

            if (Rewards != null) {
                serializer_.SerializeMember("Rewards", Rewards, null, false);
            }
        }

        public void Deserialize(byte version_, string member_, object value_) {
            switch(member_) {
            case "SortOrder":
                // Convert.ToInt32 accepts other boxed numeric types, so a stored long 3 becomes 3.
                // A value outside Int32 range throws OverflowException, and a null value yields 0.
                SortOrder = Convert.ToInt32(value_);
                break;
            case "PositionString":
                PositionString = (LocalizedString)value_;
                break;
            case "FriendlyName":
                FriendlyName= (LocalizedString)value_;
                break;
            case "Rewards":
                Rewards = (RandomTable)value_;
                break;
            default:
                base.Deserialize(version_, member_, value_);
                break;
            }
        }

        #endregion

        #region IScriptObject

        /// <summary>
        /// Unlike ProtoGuild, there is no fallback here: an unknown or null key throws
        /// ArgumentException whose message is the key text or "&lt;null&gt;". Callers probing for
        /// optional keys should use ScriptTryGet.
        /// </summary>
        public object ScriptGet(object key_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "friendly_name":
                return this.FriendlyName;
            case "position_string":
                return this.PositionString;
            case "rewards":
                return this.Rewards;
            case "sort_order":
                // The int is returned boxed as object.
                return this.SortOrder;
            default:
                throw new System.ArgumentException(key_ == null ? "<null>" : key_.ToString());
            }
        }

        /// <summary>
        /// True for all four known keys even when the field is null or zero; false for anything
        /// else, including a null key.
        /// </summary>
        public bool ScriptIsSet(object key_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "friendly_name":
                return true;
            case "position_string":
                return true;
            case "rewards":
                return true;
            case "sort_order":
                return true;
            default:
                return false;
            }
        }
        
        public bool ScriptTryGet(object key_, out object result_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "friendly_name":
                result_ = this.FriendlyName;
                return true;
            case "position_string":
                result_ = this.PositionString;
                return true;
            case "rewards":
                result_ = this.Rewards;
                return true;
            case "sort_order":
                result_ = this.SortOrder;
                return true;
            default:
                result_ = null;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Returns String.Empty instead of null when no position string is configured; otherwise it
        /// returns the LocalizedString's ToString result.
        /// </summary>
        public string GetPositionString() {
            return PositionString != null ? PositionString.ToString() : String.Empty;
        }
    }
}
