/*
 * Base for struct-typed bindable values. It owns a WeakEvent and chains dependencies by adding
 * this event to theirs, so a dependency's change is relayed to this value's listeners.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Values
{
	public abstract class Bindable<T> : BaseValue, IBindable<T> where T:struct {
		public virtual WeakEvent OnChange { get; set; }

		public Bindable() : base() {
			OnChange = new WeakEvent();
		}

		#region dependable
		public virtual void AddDependency(IBindable value_) {
			if (value_!=null) {
				value_.OnChange+=OnChange;
			}
		}

		public virtual void RemoveDependency(IBindable value_) {
			if (value_!=null) {
				value_.OnChange-=OnChange;
			}
		}
		#endregion dependable

		#region IGettable
		public abstract T Get();

		object IGettable.Get() {
			return Get();
		}
		#endregion IGettable


		#region casting
		/// <summary>
		/// Implicit conversion and ToString both go through the subclass's Get.
		/// </summary>
		public static implicit operator T(Bindable<T> value_) {
			return value_.Get();
		}

		public override string ToString()
		{
			return Get().ToString();
		}
		#endregion casting
	}
}
