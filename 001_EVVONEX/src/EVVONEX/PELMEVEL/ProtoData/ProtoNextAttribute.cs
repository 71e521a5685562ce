/*
 * Data-free marker allowed once on a field or property.
 */
using System;

namespace EVVONEX.PELMEVEL.ProtoData
{
	[AttributeUsage(
		AttributeTargets.Field |
		AttributeTargets.Property,
		AllowMultiple = false)]
	public class ProtoNextAttribute : Attribute
	{}
}
