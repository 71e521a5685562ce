/*
 * Data-free marker allowed once on a field.
 */
using System;

namespace EVVONEX.PELMEVEL.ProtoData
{
	[AttributeUsage(
		AttributeTargets.Field,
		AllowMultiple = false)]
	public class XMLNameAttribute : Attribute
	{}
}
