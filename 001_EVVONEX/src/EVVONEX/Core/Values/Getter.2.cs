using System;

using EVVONEX.Core.Weak;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Core.Values
{
	/// <summary>
	/// Value read through a delegate on every call.
	/// </summary>
	public class Getter<T> : IGettable<T> {
		private Func<T> _get;

		public Getter(Func<T> get_) {
			_get = get_;
		}

		#region IScoped
		public virtual string Scope { get; set; }
		#endregion IScoped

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
			// A null result prints the runtime type name instead.
			return value!=null?value.ToString():base.GetType().Name;
		}

		object IGettable.Get() {
			return Get();
		}
		#endregion IGettable


	}
}
