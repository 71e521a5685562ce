/*
 * Pairs a getter delegate and a setter delegate into a bindable value with its own WeakEvent and
 * scope. In strict mode, which is the default, Set reads the current value and calls the setter
 * only if ScriptFunctions.EqualTo says the new value differs, then raises OnChange with the
 * previous value. Otherwise every Set writes and raises OnChange without arguments.
 */
using System;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Values
{
	public class GetterSetter<T> : Getter<T>, IValue<T>
	{
		private readonly Action<T> _set;
		protected bool _strictSet;

		public GetterSetter(Func<T> get_, Action<T> set_, string scope_=null, bool strictSet_ = true) : base(get_)
		{
			OnChange = new WeakEvent();
			_set = set_;
			Scope = scope_;
			_strictSet = strictSet_;
		}

		#region dependable
		public WeakEvent OnChange { get; set; }

		public void AddDependency(IBindable value_) {
			value_.OnChange+=OnChange;
		}

		public void RemoveDependency(IBindable value_) {
			value_.OnChange-=OnChange;
		}
		#endregion dependable

		#region ISetter
		public virtual void Set(T value_) {
			if (!_strictSet) {
				_set(value_);
				OnChange.Invoke();
			} else {
				var prev = Get();
				if (!ScriptFunctions.EqualTo(prev,value_)) {
					_set(value_);
					OnChange.Invoke(prev);
				}
			}
		}

		void ISettable.Set(object value_) {
			Set(value_.CastToType<T>());
		}
		#endregion ISetter

	}
}
