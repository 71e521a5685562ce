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

		public ProtoSchemaAttribute(string path_) : this(path_, As.Type)
		{}

		public ProtoSchemaAttribute(string path_, As parseAs_)
		{
			Path = path_;
			ParseAs = parseAs_;
		}
	}
}
