/*
 * Class attribute recording a Type, set once at construction and exposed read-only as ControlType.
 */
using System;

namespace EVVONEX.PELMEVEL.ProtoData
{
	[AttributeUsage(
		AttributeTargets.Class)]
	public class ProtoExportAttribute : Attribute
	{
		public ProtoExportAttribute(Type type_)
		{
			ControlType = type_;
		}

		public Type ControlType { get; private set; }
	}
}
