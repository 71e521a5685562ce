/*
 * Decides whether a tag collection meets three optional lists of tags, and saves those lists
 * through the BF serializer. Only the lists that are set are written, so a list that was never set
 * reads back as null, and Test treats a null list as no condition. The second namespace adds an
 * extension to TagCollection. It adds tags and, when given a token, arranges for exactly the tags
 * that were new to be removed again.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.Sim
{
    /// <summary>
    /// A test of a tag set: every tag of All, at least one of Any (when given), none of None.
    /// </summary>
    public class TagTest : IBFSerializable
    {
        public List<string> All;
        public List<string> Any;
        public List<string> None;

        public bool Test(TagCollection tags_)
        {
            // A null list always passes. An empty All passes and an empty None passes, but an
            // empty Any fails, since Exists finds nothing in it. Example: tags {a, b} with All
            // [a], Any [c, b] and None [d] gives true.
            return (All == null || All.TrueForAll(tags_.Contains))
                && (Any == null || Any.Exists(tags_.Contains))
                && (None == null || !None.Exists(tags_.Contains));
        }

        public byte VERSION { get { return 0; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            if (All != null) serializer_.SerializeMember("All", All);
            if (Any != null) serializer_.SerializeMember("Any", Any);
            if (None != null) serializer_.SerializeMember("None", None);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "All": All = (List<string>)value_; break;
                case "Any": Any = (List<string>)value_; break;
                case "None": None = (List<string>)value_; break;
                // Any member name other than the three lists stops deserialization with an
                // exception.
                default: throw new InvalidOperationException("unexpected member '" + member_ + "'");
            }
        }

        public void PreObjectSerialize() { }
        public void PostObjectDeserialize() { }
        public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
    }
}

namespace EVVONEX.Core
{
    public static class TagCollectionExtensions
    {
        /// <summary>
        /// Adds the tags; when token_ is invoked, the ones this call added are removed again.
        /// </summary>
        public static void Add(this TagCollection tags_, IEnumerable<string> add_, CallbackToken token_)
        {
            var added = new List<string>();
            // Only tags for which tags_.Add returns true are recorded. A tag that was already
            // present is left in place when the token fires.
            foreach (var tag in add_) if (tags_.Add(tag)) added.Add(tag);
            // No callback is registered when there is no token or when nothing new was added.
            if (token_ != null && added.Count > 0) token_.OnInvoke(() => tags_.ExceptWith(added));
        }
    }
}
