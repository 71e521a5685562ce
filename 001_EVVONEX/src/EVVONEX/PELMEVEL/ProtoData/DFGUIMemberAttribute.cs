/*
 * Field attribute that carries a member name string supplied when it is applied.
 */
using System;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.ProtoData
{
	[AttributeUsage(
		AttributeTargets.Field)]
	public class DFGUIMemberAttribute : Attribute
	{
		public string MemberName;

		public DFGUIMemberAttribute(string name_)
		{
			MemberName = name_;
		}
	}
}
