/*
 * Maps each ignored player ID to the name given when ignoring began and the time it began, and
 * saves the whole map as one member. Each IgnoreInfo saves its name only when the name is set.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RPG
{
    /// <summary>The players this player ignores (their chat and invites are hidden), by id.</summary>
    public class PlayerIgnoreList : IBFSerializable
    {
        public class IgnoreInfo : IBFSerializable
        {
            public string Name;
            public DateTime Since;

            public byte VERSION { get { return 0; } }

            public void Serialize(IBFMemberSerializer serializer_)
            {
                if (Name != null) serializer_.SerializeMember("Name", Name);
                serializer_.SerializeMember("Since", Since);
            }

            public void Deserialize(byte version_, string member_, object value_)
            {
                if (member_ == "Name") Name = (string)value_;
                else if (member_ == "Since") Since = (DateTime)value_;
            }

            public void PreObjectSerialize() { }
            public void PostObjectDeserialize() { }
            public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
        }

        public Dictionary<long, IgnoreInfo> Ignored = new Dictionary<long, IgnoreInfo>();

        public void Add(long bfid_, string name_, DateTime since_)
        {
            // Overwrites any existing entry, so ignoring the same player twice keeps only the
            // latest name and time.
            Ignored[bfid_] = new IgnoreInfo { Name = name_, Since = since_ };
        }

        /// <summary>
        /// Returns false when the ID was not in the list, and leaves the list unchanged.
        /// </summary>
        public bool Remove(long bfid_) { return Ignored.Remove(bfid_); }

        public byte VERSION { get { return 0; } }

        public void Serialize(IBFMemberSerializer serializer_) { serializer_.SerializeMember("Ignored", Ignored); }

        public void Deserialize(byte version_, string member_, object value_)
        {
            if (member_ == "Ignored") Ignored = (Dictionary<long, IgnoreInfo>)value_;
        }

        public void PreObjectSerialize() { }
        public void PostObjectDeserialize() { }
        public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
    }
}
