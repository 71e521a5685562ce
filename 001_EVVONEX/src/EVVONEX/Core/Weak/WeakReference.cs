using System;

namespace EVVONEX.Core.Weak
{
	/// <summary>
	/// A typed weak reference; Target is null once the object has been collected.
	/// </summary>
	public class WeakReference<T> where T : class {
		private readonly WeakReference _ref;

		private WeakReference(T target_) {
			_ref = new WeakReference(target_);
		}

		public static WeakReference<T> Create(T target_) {
			return new WeakReference<T>(target_);
		}

		public bool IsAlive { get { return _ref.IsAlive; } }

		public T Target { get { return _ref.Target as T; } }
	}
}
