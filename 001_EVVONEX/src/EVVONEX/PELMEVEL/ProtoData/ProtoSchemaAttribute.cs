using System;
using EVVONEX.PELMEVEL.ProtoData.Parse;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// Where the data loader finds a member: "@attr" an attribute, ".child" a child element,
	/// "tag" a tag, with "*" matching any name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ProtoSchemaAttribute : Attribute
	{
		public readonly string Path;
		public As ParseAs;
		/// <summary>
		/// The types a child may be read as; empty for the member's own type.
		/// </summary>
		public readonly Type[] Types;
		/// <summary>
		/// False keeps the member out of a recursive import from a base proto.
		/// </summary>
		public bool Import = true;

		public ProtoSchemaAttribute(string path_) : this(path_, As.Type)
		{}

		public ProtoSchemaAttribute(string path_, As parseAs_)
		{
			Path = path_;
			ParseAs = parseAs_;
			Types = new Type[0];
		}

		public ProtoSchemaAttribute(string path_, params Type[] types_) : this(path_, As.Type)
		{
			Types = types_;
		}
	}
}
