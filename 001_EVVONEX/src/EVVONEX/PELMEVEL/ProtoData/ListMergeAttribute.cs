/*
 * Merges one list member into another through MemberReference pairs. Subclasses pick a mode in
 * Merge, while the helpers skip a null source list and, when the destination list is missing,
 * create one from the destination's type and store it before adding items.
 */
using System;
using System.Collections;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public abstract class ListMergeAttribute : Attribute
	{
		public abstract void Merge(MemberReference dst_, MemberReference src_);

		protected ListMergeAttribute()
		{}

		protected void Append(MemberReference dst_,
			MemberReference src_)
		{
			IList srcList = src_.GetAs<IList>();
			if(srcList != null)
			{
				IList dstList = dst_.GetAs<IList>();
				if(dstList == null)
					dst_.SetValue(dstList = (IList) Activator.CreateInstance(dst_.Type));
				foreach(object value in src_.GetAs<IList>())
					dstList.Add(value);
			}
		}

		protected void Prepend(MemberReference dst_,
			MemberReference src_)
		{
			IList srcList = src_.GetAs<IList>();
			if(srcList != null)
			{
				IList dstList = dst_.GetAs<IList>();
				if(dstList == null)
					dst_.SetValue(dstList = (IList) Activator.CreateInstance(dst_.Type));
				// Inserting from the end keeps the source order at the front: dst [c] with src
				// [a,b] becomes [b,c], then [a,b,c].
				for(int i = srcList.Count - 1; i >= 0; --i)
					dstList.Insert(0, srcList[i]);
			}
		}

		protected void Replace(MemberReference dst_, MemberReference src_)
		{}
	}
}
