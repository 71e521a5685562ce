using System.Collections.Generic;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Core.Values
{
	public interface IModifiedValue : IBindable {
		ModifierList Modifiers { get; }
	}

	/// <summary>
	/// A base value passed through its modifiers, then kept within the optional bounds. A change
	/// of the base, a bound or a modifier fires OnChange.
	/// </summary>
	public class ModifiedValue<T> : Bindable<T>, IModifiedValue, IScopedValue where T:struct {
		private readonly IBindable<T> _base;
		private readonly IBindable<T> _min;
		private readonly IBindable<T> _max;

		public ModifierList Modifiers { get; private set; }
		public string Scope { get; set; }

		public ModifiedValue(IBindable<T> base_, IBindable<T> min_ = null, IBindable<T> max_ = null) {
			_base = base_;
			_min = min_;
			_max = max_;
			Modifiers = new ModifierList();
			AddDependency(_base);
			AddDependency(_min);
			AddDependency(_max);
			AddDependency(Modifiers);
		}

		public ModifiedValue(T value_, string scope_ = null) : this((IBindable<T>)new VarValue<T>(value_, scope_), null, null) {
			Scope = scope_;
		}

		public T BaseValue { get { return _base.Get(); } }

		public override T Get() {
			var value = Modifiers.Count > 0 ? Modifiers.Apply(_base.Get()).CastToType<T>() : _base.Get();
			if (_max != null && Comparer<T>.Default.Compare(value, _max.Get()) > 0) value = _max.Get();
			if (_min != null && Comparer<T>.Default.Compare(value, _min.Get()) < 0) value = _min.Get();
			return value;
		}
	}
}
