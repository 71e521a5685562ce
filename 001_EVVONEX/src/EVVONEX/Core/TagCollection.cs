using System.Collections.Generic;

namespace EVVONEX.Core
{
	/// <summary>
	/// A set of tag names.
	/// </summary>
	public class TagCollection : HashSet<string>
	{}
}
