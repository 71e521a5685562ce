/*
 * Exceptions for failed casts, with a message naming the source value, its runtime type or
 * "<null>", and the target type, which the generic form takes from T.
 */
using System;

namespace EVVONEX.Core.BFScript
{
	public class BFCastException : InvalidCastException
	{
		public BFCastException(object from_, Type to_)
			: base("Unable to cast ({0}){1} to {2}".Fmt(from_ != null ? from_.GetType().DeclarationName(false) : "<null>", from_, to_.DeclarationName(false)))
		{
		}
	}

	public class BFCastException<T> : BFCastException
	{
		public BFCastException(object from_)
			: base(from_, typeof(T))
		{
		}
	}
}
