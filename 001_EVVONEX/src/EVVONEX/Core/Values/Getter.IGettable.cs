/*
 * Get calls the stored function on every read. ToString falls back to the runtime type's name when
 * that result is null.
 */
using System;

using EVVONEX.Core.Weak;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Core.Values
{
	public partial class Getter<T> : IGettable<T> {
		#region IGettable
		public virtual T Get() {
			return _get();
		}

		public static implicit operator T(Getter<T> value_) {
			return value_.Get();
		}

		public override string ToString()
		{
			var value = Get();
			return value!=null?value.ToString():base.GetType().Name;
		}
		#endregion IGettable


	}
}
