using System;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// The data tags a proto class is read from, e.g. [ProtoName("int")].
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public class ProtoNameAttribute : Attribute
	{
		public readonly string[] Names;

		public ProtoNameAttribute(params string[] names_)
		{
			Names = names_;
		}
	}
}
