/*
 * Stores tag names as a string set that serializes as one array member and hands out list copies
 * of its contents.
 */
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core
{
	/// <summary>
	/// A set of tag names.
	/// </summary>
	public class TagCollection : HashSet<string>, IBFSerializable
	{
		public byte VERSION { get { return 0; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			serializer_.SerializeMember("tags", this.ToArray());
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			// Unions instead of replacing, so tags already present stay. Any other member name is
			// ignored.
			if (member_ == "tags") UnionWith((string[])value_);
		}

		public void PreObjectSerialize() {}
		public void PostObjectDeserialize() {}
		public bool MemberDeserializationError(string member_, System.Exception exception_) { return false; }

		public static void RegisterTypes(BFSerializableTypeRegistry reg_)
		{
			reg_.Register(typeof(TagCollection), () => new TagCollection());
		}

		public List<string> GetTags()
		{
			// Returns a new list on each call, in HashSet enumeration order.
			return this.ToList();
		}
	}
}
