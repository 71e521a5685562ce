using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core
{
	/// <summary>
	/// A set of tag names.
	/// </summary>
	public class TagCollection : HashSet<string>
	{
		public static void RegisterTypes(BFSerializableTypeRegistry reg_)
		{
			reg_.Register(typeof(TagCollection), () => new TagCollection());
		}

		public List<string> GetTags()
		{
			return this.ToList();
		}
	}
}
