using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace EVVONEX.Core.Weak
{
	/// <summary>
	/// A change event that holds its listeners weakly: a handler's target object, or a chained
	/// event, is not kept alive by being subscribed, and dead entries are dropped on Invoke.
	/// Static handlers and closures (which nothing else would keep alive) are held strongly.
	/// While disabled, invocations are gathered and fire once when the last Disable is disposed.
	/// </summary>
	public class WeakEvent {
		private class Entry {
			public WeakReference Target;
			public MethodInfo Method;
			public Delegate Strong;
			public bool WithArg;

			public bool IsAlive { get { return Strong != null || Target.IsAlive; } }

			public bool Matches(object target_, MethodInfo method_, Delegate strong_) {
				return strong_ != null ? Equals(Strong, strong_) : (Method == method_ && Target != null && ReferenceEquals(Target.Target, target_));
			}
		}

		private class Disabler : IDisposable {
			private WeakEvent _event;
			public Disabler(WeakEvent event_) { _event = event_; }
			public void Dispose() {
				var e = _event;
				_event = null;
				if (e != null && --e._disabled == 0 && e._pending) {
					e._pending = false;
					e.Invoke(e._pendingPrev);
				}
			}
		}

		private readonly List<Entry> _entries = new List<Entry>();
		private int _disabled;
		private bool _pending;
		private object _pendingPrev;

		public void Add(Action action_) { Add((Delegate)action_, false); }
		public void Remove(Action action_) { Remove((Delegate)action_); }
		public void Add<T>(Action<T> action_) { Add((Delegate)action_, true); }
		public void Remove<T>(Action<T> action_) { Remove((Delegate)action_); }

		/// <summary>
		/// Chains another event: invoking this one invokes it too. The chained event is held weakly.
		/// </summary>
		public void Add(WeakEvent event_) {
			if (event_ != null && event_ != this) {
				_entries.Add(new Entry { Target = new WeakReference(event_) });
			}
		}

		public void Remove(WeakEvent event_) {
			Remove(event_, null, null);
		}

		private void Add(Delegate handler_, bool withArg_) {
			if (handler_ == null) {
				return;
			}
			var target = handler_.Target;
			var strong = target == null || target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false);
			_entries.Add(new Entry {
				Target = strong ? null : new WeakReference(target),
				Method = handler_.Method,
				Strong = strong ? handler_ : null,
				WithArg = withArg_
			});
		}

		private void Remove(Delegate handler_) {
			if (handler_ != null) {
				var target = handler_.Target;
				var strong = target == null || target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false);
				Remove(target, handler_.Method, strong ? handler_ : null);
			}
		}

		private void Remove(object target_, MethodInfo method_, Delegate strong_) {
			for (int i = 0; i < _entries.Count; i++) {
				if (_entries[i].Matches(target_, method_, strong_)) {
					_entries.RemoveAt(i);
					return;
				}
			}
		}

		public void Invoke() {
			Invoke(null);
		}

		/// <summary>
		/// Calls every live listener in subscription order; handlers taking an argument get prev_.
		/// A throwing handler stops the call and the exception reaches the caller.
		/// </summary>
		public void Invoke(object prev_) {
			if (_disabled > 0) {
				if (!_pending) {
					_pending = true;
					_pendingPrev = prev_;
				}
				return;
			}
			_entries.RemoveAll(e => !e.IsAlive);
			var entries = _entries.ToArray();
			for (int i = 0; i < entries.Length; i++) {
				var e = entries[i];
				if (e.Strong != null) {
					Call(e.Strong.Target, e.Method, e.WithArg, prev_);
				} else {
					var target = e.Target.Target;
					if (target == null) {
						continue;
					}
					if (e.Method == null) {
						((WeakEvent)target).Invoke(prev_);
					} else {
						Call(target, e.Method, e.WithArg, prev_);
					}
				}
			}
		}

		private static void Call(object target_, MethodInfo method_, bool withArg_, object prev_) {
			object[] args = null;
			if (withArg_) {
				var type = method_.GetParameters()[0].ParameterType;
				args = new object[] { type.IsInstanceOfType(prev_) ? prev_ : (type.IsValueType ? Activator.CreateInstance(type) : null) };
			}
			try {
				method_.Invoke(target_, args);
			} catch (TargetInvocationException ex) {
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
			}
		}

		/// <summary>
		/// Holds back invocations until the returned object is disposed; nested calls are counted.
		/// </summary>
		public IDisposable Disable() {
			_disabled++;
			return new Disabler(this);
		}

		public static WeakEvent operator +(WeakEvent event_, Action action_) {
			event_ = event_ ?? new WeakEvent();
			event_.Add(action_);
			return event_;
		}

		public static WeakEvent operator -(WeakEvent event_, Action action_) {
			if (event_ != null) {
				event_.Remove(action_);
			}
			return event_;
		}

		public static WeakEvent operator +(WeakEvent event_, WeakEvent chained_) {
			event_ = event_ ?? new WeakEvent();
			event_.Add(chained_);
			return event_;
		}

		public static WeakEvent operator -(WeakEvent event_, WeakEvent chained_) {
			if (event_ != null) {
				event_.Remove(chained_);
			}
			return event_;
		}
	}
}
