/*
 * Wraps a script Expression as a bindable value of struct type T, evaluated against the context it
 * was built with. In cached mode the result is kept until a dependency change marks it dirty.
 * Strict mode re-evaluates on each change and raises OnChange with the previous value only when
 * the result differs. Uncached mode evaluates on every Get. Dependencies come from BaseValue.Init
 * through the AddDependency override, and from DynamicDependencies, which is refreshed after each
 * cached recomputation.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Values
{
	public class BFScriptValue<T> : Bindable<T>, IScopedValue, IScriptInspectable where T:struct {
		private readonly IScriptInspectable _context;
		private readonly Expression _expression;
		private readonly Expression _dependenciesExp;

		private T _value;
		private bool _cached;
		private bool _dirty;
		private bool _strictOnChange;

		/// <summary>
		/// Exposes the dirty flag to scripts. Setting it to true on a cached, clean value runs
		/// OnDependencyChanged, while setting it to false has no effect in the setter. Its scope is
		/// read from the context's "value_scope" key.
		/// </summary>
		public GetterSetter<bool> Dirty;

		private List<EVVONEX.Core.Weak.WeakReference<IBindable>> _dependencies = null;
		 
		public BFScriptValue(Expression expresion_, IScriptInspectable context_, bool cached_=true, bool strictOnChange_=false, Expression dependenciesExp_=null) {
			_expression = expresion_;
			_context = context_;
			_cached = cached_;
			_strictOnChange = strictOnChange_;
			_dependenciesExp = dependenciesExp_;


			// Starts dirty so the first cached Get evaluates the expression.
			_dirty = true;
			Dirty = new GetterSetter<bool>(()=>_dirty, (dirty_)=>{
				if (_cached && !_dirty && dirty_) {
					this.OnDependencyChanged();
				}
			},scope_:context_.ScriptGetOrDefault<string>("value_scope"));

			this.UpdateDependencies();

			// Strict mode compares each new result with _value, so it is primed here; otherwise
			// the first change would be compared against default(T).
			if (_strictOnChange && _cached) {
				this.Get();
			}
		}

		private void UpdateDependencies() {

			DynamicDependencies.Update(this, _context, ref _dependencies, _dependenciesExp);
		}

		#region IScopedValue
		string IScopedValue.Scope { get { return Dirty.Scope; } set { Dirty.Scope = value; } }
		#endregion

		#region IGettable
		public override T Get() {
			if (_cached) {
				if (_dirty) {
					_value = _expression.EvaluateAs<T>(_context);
					this.UpdateDependencies();
					_dirty = false;
				}

				return _value;			
			}
			return _expression.EvaluateAs<T>(_context);
		}

		public object Value { get { return Get(); } }
		/// <summary>
		/// Evaluates in a Context that combines the given context with the stored one, and leaves
		/// the cache untouched.
		/// </summary>
		public T Evaluate(IScriptInspectable context_) {
			return _expression.EvaluateAs<T>(new Context(context_,_context));
		}
		#endregion IGettable


		#region dependable
		public override void AddDependency(IBindable value_) {
			value_.OnChange+=OnDependencyChanged;
		}

		public override void RemoveDependency(IBindable value_) {
			value_.OnChange-=OnDependencyChanged;
		}

		/// <summary>
		/// Example in cached, non-strict mode: a dependency fires, _dirty becomes true and
		/// listeners get a bare OnChange; the next Get re-evaluates and refreshes the dependencies.
		/// </summary>
		private void OnDependencyChanged() {
			if (!_cached) {
				OnChange.Invoke();
			} else if (_strictOnChange) {
				var newValue_ = _expression.EvaluateAs<T>(_context);
				if (!_value.Equals(newValue_)) {			
					var prevValue_ = _value;
					_value = newValue_;
					OnChange.Invoke(prevValue_);
				}
			} else {
				_dirty = true;
				OnChange.Invoke();
			}
		}
		#endregion dependable


		#region IScriptInspectable
		public object ScriptGet(object key_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": return Collection;
				case "dirty": return Dirty;
				case "proto": return Proto;
				case "value": return Value;
				// Keys other than the four reserved ones go to the current value's inspectable,
				// which can trigger a re-evaluation through Value; null comes back when the value
				// isn't inspectable.
				default: return Value.AsScriptInspectable()?.ScriptGet(key_);
			}
		}

		public bool ScriptIsSet(object key_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": return true;
				case "dirty": return true;
				case "proto": return true;
				case "value": return true;
				default: return Value.AsScriptInspectable()?.ScriptIsSet(key_) == true;
			}
		}

		public bool ScriptTryGet(object key_, out object result_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": result_ = Collection; return true;
				case "dirty": result_ = Dirty; return true;
				case "proto": result_ = Proto; return true;
				case "value": result_ = Value; return true;
				default:
					var valueInspectable = Value.AsScriptInspectable();
					if (valueInspectable!=null) {
						return valueInspectable.ScriptTryGet(key_, out result_);
					} else {
						result_ = null;
						return false;
					}
			}
		}
		#endregion IScriptInspectable

	}
}
