/*
 * Wraps a script Expression evaluated against a context, which bindable dependencies notify of
 * changes. Uncached instances evaluate on every Get. Cached ones keep the last result until
 * OnDependencyChanged marks it dirty or, in strict mode, swaps in a new value.
 * DynamicDependencies.Update runs when the object is built and after each cached re-evaluation.
 * Script code reads the value through ScriptTryGet, which answers a few reserved keys itself and
 * forwards the rest to the current value.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Values
{
	/// <summary>
	/// BFScriptValue&lt;T&gt; for a value of any type: computed from a script expression, on every
	/// read or cached until a dependency reports a change.
	/// </summary>
	public class BFScriptValue : BaseValue, IBindable, IGettable, IScopedValue, IScriptInspectable {
		private readonly IScriptInspectable _context;
		private readonly Expression _expression;
		private readonly Expression _dependenciesExp;
		private readonly bool _cached;
		private readonly bool _strictOnChange;
		private object _value;
		private bool _dirty = true;
		private List<EVVONEX.Core.Weak.WeakReference<IBindable>> _dependencies;

		public BFScriptValue(Expression expresion_, IScriptInspectable context_, bool cached_=true, bool strictOnChange_=false, Expression dependenciesExp_=null) {
			_expression = expresion_;
			_context = context_;
			_cached = cached_;
			_strictOnChange = strictOnChange_;
			_dependenciesExp = dependenciesExp_;
			OnChange = new WeakEvent();
			DynamicDependencies.Update(this, _context, ref _dependencies, _dependenciesExp);
			// Evaluates at once so that strict mode's first comparison has a real baseline instead
			// of the initial null.
			if (_strictOnChange && _cached) Get();
		}

		public string Scope { get; set; }
		public WeakEvent OnChange { get; set; }

		public object Get() {
			// Uncached reads skip both the stored value and the dependency update.
			if (!_cached) return _expression.Evaluate(_context);
			if (_dirty) {
				_value = _expression.Evaluate(_context);
				DynamicDependencies.Update(this, _context, ref _dependencies, _dependenciesExp);
				_dirty = false;
			}
			return _value;
		}

		public void AddDependency(IBindable value_) {
			value_.OnChange += OnDependencyChanged;
		}

		public void RemoveDependency(IBindable value_) {
			value_.OnChange -= OnDependencyChanged;
		}

		/// <summary>
		/// As in BFScriptValue&lt;T&gt;: uncached notifies, strict re-evaluates and fires only on a
		/// difference, otherwise the value goes dirty and notifies.
		/// </summary>
		private void OnDependencyChanged() {
			if (!_cached) {
				OnChange.Invoke();
			} else if (_strictOnChange) {
				var newValue = _expression.Evaluate(_context);
				// Fires with the old value only when the result really differs. Equal results stay
				// silent and leave _value untouched.
				if (ScriptFunctions.NotEqualTo(_value, newValue)) {
					var prev = _value;
					_value = newValue;
					OnChange.Invoke(prev);
				}
			} else {
				_dirty = true;
				OnChange.Invoke();
			}
		}

		public object ScriptGet(object key_) {
			object result;
			if (!ScriptTryGet(key_, out result)) throw new System.ArgumentException(key_ != null ? key_.ToString() : "<null>");
			return result;
		}

		public bool ScriptIsSet(object key_) {
			object result;
			return ScriptTryGet(key_, out result);
		}

		public bool ScriptTryGet(object key_, out object result_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": result_ = Collection; return true;
				case "proto": result_ = Proto; return true;
				// Reserved keys shadow any member of the same name on the wrapped value.
				case "value": result_ = Get(); return true;
			}
			// A null key matches no case and is forwarded too. A value that is not
			// script-inspectable yields false.
			var valueInspectable = Get().AsScriptInspectable();
			result_ = null;
			return valueInspectable != null && valueInspectable.ScriptTryGet(key_, out result_);
		}
	}
}
