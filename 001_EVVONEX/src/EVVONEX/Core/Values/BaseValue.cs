/*
 * Common base for values built from a ProtoValue. Init stores the proto, reads the context's
 * SHARED_KEY and subscribes the value to each bindable listed in the proto's DependsOn.
 * SetOnChangeContext then hooks the proto's OnChange script to the value's own OnChange event, so
 * the script runs in that context whenever the value changes.
 */
using EVVONEX.Core.Weak;
using EVVONEX.Core.BFScript;

using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.Core.Values
{
	public abstract class BaseValue {
		public ProtoValue Proto { get; private set; }
		public ValueCollection Collection;

		private IScriptInspectable _onChangeContext;
		private string _sharedKey;

		protected BaseValue() { }

		/// <summary>
		/// Listeners are added only when the context switches from null to non-null, and removed
		/// only on the reverse; replacing one context with another just changes the context that is
		/// used. When the script declares a previous_value parameter, the typed listener is used so
		/// that the old value is passed in.
		/// </summary>
		public virtual void SetOnChangeContext(IScriptInspectable context_) {
			var changeable = this as IBindable;
			if (changeable!=null && Proto!=null && Proto.OnChange!=null) {
				var requireListener = Proto.OnChange.Params!=null && Proto.OnChange.Params.ContainsKey("previous_value");
				if (context_!=null && _onChangeContext==null) {
					if (requireListener) {
						changeable.OnChange.Add<object>(this.ExecuteOnChangeWithPreviousValue);
					} else {
						changeable.OnChange.Add(this.ExecuteOnChange);
					}
				} else if (context_==null && _onChangeContext!=null) {
					if (requireListener) {
						changeable.OnChange.Remove<object>(this.ExecuteOnChangeWithPreviousValue);
					} else {
						changeable.OnChange.Remove(this.ExecuteOnChange);
					}
				}


				_onChangeContext = context_;
			}
		}

		void ExecuteOnChange() {
			if (_onChangeContext!=null && Proto!=null && Proto.OnChange!=null) {
				Proto.OnChange.Execute(_onChangeContext);
			}
		}

		void ExecuteOnChangeWithPreviousValue(object prev_) {
			if (_onChangeContext!=null && Proto!=null && Proto.OnChange!=null) {
				Proto.OnChange.Execute(_onChangeContext,"previous_value", prev_);
			}
		}

		public void Init(ProtoValue proto_, IScriptInspectable context_) {
			this.Proto = proto_;
			_sharedKey = context_.ScriptGetAs<string>("SHARED_KEY");

			if (Proto!=null) {
				var bindable = this as IBindable;

				if (bindable!=null) {
					IBindable[] dependsOn_ = proto_.DependsOn.EvaluateAsArray<IBindable>(context_);
					if (dependsOn_!=null) {
						for (int i=0;i<dependsOn_.Length;i++) {
							var dependee = dependsOn_[i];
							if (dependee!=null) {
								var dependeeBaseValue = dependee as BaseValue;
								// Dependees that are BaseValues with a different shared key are
								// skipped; other bindables are always added.
								if (dependeeBaseValue!=null && dependeeBaseValue._sharedKey!=this._sharedKey) {
									continue;
								}
								bindable.AddDependency(dependsOn_[i]);
							}
						}
					}
				}
			}
		}
	}
}
