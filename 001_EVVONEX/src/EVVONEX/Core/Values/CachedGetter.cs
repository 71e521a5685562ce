/*
 * A Getter that calls its function once and returns the stored result until SetDirty makes the
 * next Get recompute.
 */
using System;

using EVVONEX.Core.Weak;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Core.Values
{
	public class CachedGetter<T> : Getter<T> {
		private T _value;
		private bool _dirty = true;

		public CachedGetter(Func<T> get_) : base(get_) {
		}

		public void SetDirty() {
			_dirty = true;
		}

		#region IGettable
		public override T Get() {
			if (_dirty) {
				_value = base.Get();
				_dirty = false;
			}

			return _value;
		}
		#endregion IGettable


	}
}
