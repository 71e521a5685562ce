/*
 * Describes one guild rank: a server index, a localized display name and a localized icon. It
 * serializes non-null or non-zero fields by member name, reads them back by the same names with
 * base fallback, and lets scripts read the three fields by snake_case key. ProtoGuild holds these
 * in its Ranks list.
 */
using System;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RPG {
    public class ProtoGuildRank : ProtoObject, EVVONEX.Core.Serialization.IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID, EVVONEX.Core.BFScript.IScriptInspectable {
        [ProtoSchema("@server_index", As.Type)]
        public Int32 ServerIndex;

        [ProtoSchema("@display_name", As.Type)]
        public LocalizedString DisplayName;

        [ProtoSchema("@icon", As.Type)]
        public LocalizedString Icon;

        #region IBFSerializable

        public byte VERSION {
            get { return 0; }
        }

        string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID {
            get { return null; }
        }

        public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_) {
            base.Serialize(serializer_);

            // Zero is not written, and the missing member reads back as the int default 0. Index 0
            // therefore round-trips the same as any other value.
            if (ServerIndex != 0) {
                serializer_.SerializeMember("ServerIndex", ServerIndex, null, false);
            }

            if (DisplayName != null) {
                serializer_.SerializeMember("DisplayName", DisplayName, null, false);
            }

            if (Icon != null) {
                serializer_.SerializeMember("Icon", Icon, null, false);
            }
        }

        public void Deserialize(byte version_, string member_, object value_) {
            switch(member_) {
            case "ServerIndex":
                // Converts rather than casts, so any boxed numeric type within Int32 range is
                // accepted, e.g. a stored short 2 becomes 2.
                ServerIndex = Convert.ToInt32(value_);
                break;
            case "DisplayName":
                DisplayName = (LocalizedString)value_;
                break;
            case "Icon":
                Icon= (LocalizedString)value_;
                break;
            default:
                base.Deserialize(version_, member_, value_);
                break;
            }
        }

        #endregion

        #region IScriptObject

        /// <summary>
        /// Throws ArgumentException for any key other than the three listed, including null, with
        /// the key text or "&lt;null&gt;" as the message.
        /// </summary>
        public object ScriptGet(object key_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "display_name":
                return this.DisplayName;
            case "icon":
                return this.Icon;
            case "server_index":
                // The int comes back boxed.
                return this.ServerIndex;
            default:
                throw new System.ArgumentException(key_ == null ? "<null>" : key_.ToString());
            }
        }

        /// <summary>
        /// Recognition only: all three keys report true even if DisplayName or Icon is null.
        /// </summary>
        public bool ScriptIsSet(object key_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "display_name":
                return true;
            case "icon":
                return true;
            case "server_index":
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Non-throwing form of ScriptGet. It returns false with a null result for unknown or null
        /// keys.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_) {
            switch (key_ == null ? null : key_.ToString()) {
            case "display_name":
                result_ = this.DisplayName;
                return true;
            case "icon":
                result_ = this.Icon;
                return true;
            case "server_index":
                result_ = this.ServerIndex;
                return true;
            default:
                result_ = null;
                return false;
            }
        }

        #endregion
    }
}
