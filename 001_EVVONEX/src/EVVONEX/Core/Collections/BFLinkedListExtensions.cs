/*
 * Inserts a value into an ascending BFLinkedList by walking from the head to the first larger
 * element.
 */
using System;

namespace EVVONEX.Core.Collections
{
	public static class BFLinkedListExtensions
	{
		public static BFLinkedList<T>.NodeImpl SortedInsert<T>( this BFLinkedList<T> list_, T value_, params CallbackToken[] tokens_ ) where T:IComparable<T>
		{
			if( list_==null )
			{
				throw new ArgumentNullException (nameof (list_));
			}

			BFLinkedList<T>.NodeImpl n = list_.First;
			
			// Using <= steps past equal values, so the new one lands after them.
			while( n != null && n.Value.CompareTo ( value_ ) <= 0 )
			{
				n = n.Next;
			}
			
			return n!=null ? list_.AddBefore ( n, value_, tokens_ ) : list_.AddLast ( value_, tokens_ );
		}
	}
}
