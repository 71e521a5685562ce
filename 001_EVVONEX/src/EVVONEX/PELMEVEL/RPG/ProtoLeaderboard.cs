/*
 * Holds the settings for one leaderboard and exposes them three ways: from schema-tagged fields,
 * as named members to the serializer, and as keys to script. Serialize writes the base members
 * first and then each of its own fields that is set, using the same member names Deserialize reads
 * back. Deserialize passes any name it does not recognise to the base class. The three script
 * methods share one key table, whose keys follow the schema names (for example "button_text" reads
 * RewardsButtonText), plus the computed "can_show_rewards".
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.Localization;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RPG
{
    [RecursiveImport(true)]
    public class ProtoLeaderboard : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        [ProtoName]
        public string Name;

        [ProtoSchema("@category", Parse.As.Type)]
        public string Category;

        [ProtoSchema("icon", Parse.As.Type)]
        public string Icon;

        [ProtoSchema("title", Parse.As.Type)]
        public LocalizedString Title;

        [ProtoSchema("short_title", Parse.As.Type)]
        public LocalizedString ShortTitle;

        [ProtoSchema("description", Parse.As.Type)]
        public LocalizedString Description;

        [ProtoSchema("no_data_text", Parse.As.Type)]
        public LocalizedString NoDataText;

        [ProtoSchema("button_text", Parse.As.Type)]
        public LocalizedString RewardsButtonText;

        [ProtoSchema("@sort_priority", Parse.As.Type)]
        public int SortPriority;

        [ProtoSchema(".payout", Parse.As.Type)]
        public ProtoGuildTournament Payout;

        [ProtoSchema("effects.*", Parse.As.Type)]
        [RecursiveImport(true)]
        public Dictionary<string, ProtoEffect> Effects;

        /// <summary>
        /// True only when Payout and its PositionRewards are both non-null. It is computed each
        /// time and never serialized, so it follows whatever Payout holds after loading.
        /// </summary>
        public bool CanShowRewards => Payout != null && Payout.PositionRewards != null;

        /// <summary>
        /// Deserialize receives a version but does not branch on it. It only forwards the version
        /// to the base class for members it does not handle.
        /// </summary>
        public byte VERSION => 0;

        string IBFSerializablePackageID.PackageID => null;

        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Base members are written before this class's own members. Deserialize falls back to
            // the base for unknown names, so the two sets of names must not overlap.
            base.Serialize(serializer_);

            // Each null field is skipped. On reading back, Deserialize is never called for that
            // name, so the field keeps its initial null.
            if (Name != null)
            {
                serializer_.SerializeMember("Name", Name);
            }

            if (Category != null)
            {
                serializer_.SerializeMember("Category", Category);
            }

            if (Icon != null)
            {
                serializer_.SerializeMember("Icon", Icon);
            }

            if (Title != null)
            {
                serializer_.SerializeMember("Title", Title);
            }

            if (ShortTitle != null)
            {
                serializer_.SerializeMember("ShortTitle", ShortTitle);
            }

            if (Description != null)
            {
                serializer_.SerializeMember("Description", Description);
            }

            if (NoDataText != null)
            {
                serializer_.SerializeMember("NoDataText", NoDataText);
            }

            if (RewardsButtonText != null)
            {
                serializer_.SerializeMember("RewardsButtonText", RewardsButtonText);
            }

            // A zero priority is omitted. Reading back then leaves the int at its default of 0, so
            // the round trip is unchanged. A value such as 5 is written.
            if (SortPriority != default(int))
            {
                serializer_.SerializeMember("SortPriority", SortPriority);
            }

            if (Payout != null)
            {
                serializer_.SerializeMember("Payout", Payout);
            }

            if (Effects != null)
            {
                serializer_.SerializeMember("Effects", Effects);
            }

        }

        /// <summary>
        /// Called once per stored member name. Each direct cast throws InvalidCastException if the
        /// stored value has a different runtime type.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch(member_)
            {
                case "Name":
                    Name = (string)value_;
                break;
                case "Category":
                    Category = (string)value_;
                break;
                case "Icon":
                    Icon = (string)value_;
                break;
                case "Title":
                    Title = (LocalizedString)value_;
                break;
                case "ShortTitle":
                    ShortTitle = (LocalizedString)value_;
                break;
                case "Description":
                    Description = (LocalizedString)value_;
                break;
                case "NoDataText":
                    NoDataText = (LocalizedString)value_;
                break;
                case "RewardsButtonText":
                    RewardsButtonText = (LocalizedString)value_;
                break;
                case "SortPriority":
                    // Convert.ToInt32 takes any convertible value, not only an int. For example, a
                    // stored long 5 or the string "5" both become 5. A value outside the int range
                    // throws OverflowException.
                    SortPriority = System.Convert.ToInt32(value_);
                break;
                case "Payout":
                    Payout = (ProtoGuildTournament)value_;
                break;
                case "Effects":
                    Effects = (Dictionary<string, ProtoEffect>)value_;
                break;
                default:
                    base.Deserialize(version_, member_, value_);
                break;
            }
        }

        /// <summary>
        /// The key is matched by its string form. An unknown key throws ArgumentException carrying
        /// that text, and a null key throws with "&lt;null&gt;".
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch(key_?.ToString())
            {
                case "button_text":
                    return RewardsButtonText;
                case "can_show_rewards":
                    return CanShowRewards;
                case "category":
                    return Category;
                case "description":
                    return Description;
                case "effects":
                    return Effects;
                case "icon":
                    return Icon;
                case "name":
                    return Name;
                case "no_data_text":
                    return NoDataText;
                case "payout":
                    return Payout;
                case "short_title":
                    return ShortTitle;
                case "sort_priority":
                    return SortPriority;
                case "title":
                    return Title;
                default:
                    throw new System.ArgumentException(key_?.ToString() ?? "<null>");
            }
        }

        /// <summary>
        /// Reports only whether the key is known, not whether its value is non-null. For example,
        /// "title" returns true even while Title is null.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch(key_?.ToString())
            {
                case "button_text":
                    return true;
                case "can_show_rewards":
                    return true;
                case "category":
                    return true;
                case "description":
                    return true;
                case "effects":
                    return true;
                case "icon":
                    return true;
                case "name":
                    return true;
                case "no_data_text":
                    return true;
                case "payout":
                    return true;
                case "short_title":
                    return true;
                case "sort_priority":
                    return true;
                case "title":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the same key table as ScriptGet. For an unknown or null key it sets result_ to null
        /// and returns false instead of throwing.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch(key_?.ToString())
            {
                case "button_text":
                    result_ = RewardsButtonText;
                    return true;
                case "can_show_rewards":
                    result_ = CanShowRewards;
                    return true;
                case "category":
                    result_ = Category;
                    return true;
                case "description":
                    result_ = Description;
                    return true;
                case "effects":
                    result_ = Effects;
                    return true;
                case "icon":
                    result_ = Icon;
                    return true;
                case "name":
                    result_ = Name;
                    return true;
                case "no_data_text":
                    result_ = NoDataText;
                    return true;
                case "payout":
                    result_ = Payout;
                    return true;
                case "short_title":
                    result_ = ShortTitle;
                    return true;
                case "sort_priority":
                    result_ = SortPriority;
                    return true;
                case "title":
                    result_ = Title;
                    return true;
                default:
                    result_ = null;
                    return false;
            }
        }
    }
}
