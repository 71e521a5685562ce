using System;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// Tells the data loader whether members inherited from base protos are imported too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
	public class RecursiveImportAttribute : Attribute
	{
		public readonly bool Recursive;

		public RecursiveImportAttribute(bool recursive_ = true)
		{
			Recursive = recursive_;
		}
	}
}
