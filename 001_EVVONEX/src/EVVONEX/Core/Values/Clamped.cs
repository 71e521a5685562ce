using System.Collections.Generic;

using EVVONEX.Core.Math;

namespace EVVONEX.Core.Values
{
	/// <summary>
	/// Value kept within optional bounds; a missing bound leaves that side open. A change of a
	/// bound also fires OnChange, as the clamped value may move with it.
	/// </summary>
	public abstract class Clamped<T> : BindableValue<T> where T:struct {
		protected T _value;
		protected IBindable<T> _min;
		protected IBindable<T> _max;
		protected GetterSetter<FixedPointNumber> _percent;

		protected Clamped(T value_, IBindable<T> min_, IBindable<T> max_) {
			Min = min_;
			Max = max_;
			_value = Clamp(value_);
			_percent = new GetterSetter<FixedPointNumber>(() => Percent, p => Percent = p);
		}

		protected abstract T MinValue { get; }
		protected abstract T MaxValue { get; }
		public abstract FixedPointNumber Percent { get; set; }

		public T Value { get { return Get(); } }

		public IBindable<T> Min {
			get { return _min; }
			set { RemoveDependency(_min); _min = value; AddDependency(_min); }
		}

		public IBindable<T> Max {
			get { return _max; }
			set { RemoveDependency(_max); _max = value; AddDependency(_max); }
		}

		public override T Get() {
			return Clamp(_value);
		}

		public override void Set(T value_) {
			SetValue(value_, true);
		}

		/// <summary>
		/// With clamp_ false the value is stored as given; reads still clamp it.
		/// </summary>
		public void SetValue(T value_, bool clamp_) {
			if (clamp_) {
				value_ = Clamp(value_);
			}
			if (!_value.Equals(value_)) {
				var prev_ = _value;
				_value = value_;
				OnChange.Invoke(prev_);
			}
		}

		private T Clamp(T value_) {
			if (_max!=null && Comparer<T>.Default.Compare(value_, _max.Get()) > 0) {
				value_ = _max.Get();
			}
			if (_min!=null && Comparer<T>.Default.Compare(value_, _min.Get()) < 0) {
				value_ = _min.Get();
			}
			return value_;
		}
	}
}
