/*
 * Attribute whose Merge reads a ListMerge mode from another member on the destination's target
 * object, named by the constructor argument, and then appends, prepends or replaces; any other
 * mode value does nothing.
 */
using System;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.ProtoData
{
	[AttributeUsage(
		AttributeTargets.Field |
		AttributeTargets.Property,
		AllowMultiple = false)]
	public class ListMergeMemberAttribute : ListMergeAttribute
	{
		private string _member;

		public ListMergeMemberAttribute(string member_) { _member = member_; }

		public override void Merge(MemberReference dst_, MemberReference src_)
		{
			ListMerge mode = MemberReference.Create(dst_.Target, _member, new object[0])
				.GetAs<ListMerge>();
			switch(mode)
			{
				case ListMerge.Append:
					Append(dst_, src_);
					break;
				case ListMerge.Prepend:
					Prepend(dst_, src_);
					break;
				case ListMerge.Replace:
					Replace(dst_, src_);
					break;
			}
		}
	}
}
