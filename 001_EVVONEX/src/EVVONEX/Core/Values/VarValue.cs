/*
 * Plain stored values: VarValue keeps any object and VarValue<T> keeps a struct. Each raises
 * OnChange with the previous value only when Set brings a different value. Both expose
 * "collection", "proto" and "value" to scripts and forward other keys to the held value. The
 * static Create picks a typed variant from the runtime type of its argument and applies the given
 * scope.
 */
using System;

using EVVONEX.Core.Weak;
using EVVONEX.Core.Math;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core.Values
{
	public class VarValue : BaseValue, IBindableValue, IScriptInspectable {
		private object _value;

		/// <summary>
		/// OnChange is created here because the untyped class has no Bindable base to create it.
		/// </summary>
		public VarValue(object value_) {
			_value = value_;
			OnChange = new WeakEvent();
		}

		#region IScoped
		public string Scope { get; set; }
		#endregion IScoped
	
		#region dependable
		public WeakEvent OnChange { get; set; }
		public void AddDependency(IBindable value_) {
			if (value_!=null) {
				value_.OnChange+=OnChange;
			}
		}

		public void RemoveDependency(IBindable value_) {
			if (value_!=null) {
				value_.OnChange-=OnChange;
			}
		}
		#endregion dependable


		#region IGettable
		public object Get() {
			return _value;
		}
		#endregion IGettable

		#region ISettable
		/// <summary>
		/// Whether the value changed is decided by ScriptFunctions.NotEqualTo. On a change,
		/// listeners receive the old object, so Set(b) over a stored a fires OnChange with a.
		/// </summary>
		public void Set(object value_) {
			
			if (ScriptFunctions.NotEqualTo(_value, value_)) {
				var prev_ = _value;
				_value = value_;
				OnChange.Invoke(prev_);
			}
		}
		#endregion ISettable

		#region ISerializableValue
		Func<bool> ISerializableValue.SkipIf { get { return null; } set { } }

		/// <summary>
		/// This never consults SkipIf. It returns true for any serializable value and throws
		/// InvalidOperationException naming the proto, or "&lt;no proto&gt;", otherwise.
		/// </summary>
		public bool GetPayload(out object payload_, bool withMeta_) {
			payload_ = Get();

			if (!BFSerializer.CanSerialize(payload_, SerializableTypes.Instance)) {
				throw new System.InvalidOperationException("ISerializableValue ("+(Proto!=null?Proto.Name:"<no proto>")+") with non-serializable value");
			}

			return true;
		}

		/// <summary>
		/// Goes through Set, so loading an equal value raises no OnChange.
		/// </summary>
		public void SetPayload(object payload_) {
			Set(payload_);
		}

		#endregion ISerializableValue

		public override string ToString() {
			return _value!=null?_value.ToString():"<null>";
		}

		/// <summary>
		/// Checks run in order and the first match decides. Null and unmatched types get an untyped
		/// VarValue, bool gets VarValue&lt;bool&gt;, numeric values are converted to
		/// FixedPointNumber, IVector3 is converted to FVector3, and DateTime and TimeSpan are
		/// stored as they are. Scope is set afterwards on whichever value was made.
		/// </summary>
		public static IValue Create(object value_, string scope_=null) {
			IValue value;
			if (value_ == null) {
				value = new VarValue(value_);
			} else if (value_ is bool) {
				value = new VarValue<bool>((bool)value_);
			} else if (value_.IsNumericValue()) {
				value = new VarValue<FixedPointNumber>(value_.ToFixedPointNumber());
			} else if (value_ is IVector3) {
				value = new VarValue<FVector3>(((IVector3)value_).ToFVector3());
			} else if (value_ is DateTime) {
				value = new VarValue<DateTime>((DateTime)value_);
			} else if (value_ is TimeSpan) {
				value = new VarValue<TimeSpan>((TimeSpan)value_);
			} else {
				value = new VarValue(value_);
			}

			value.Scope = scope_;

			return value;
		}

		#region IScriptInspectable
		public object ScriptGet(object key_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": return Collection;
				case "proto": return Proto;
				case "value": return _value;
				// Unreserved keys are looked up on the held value; null comes back when the value
				// isn't inspectable.
				default: return _value.AsScriptInspectable()?.ScriptGet(key_);
			}
		}

		public bool ScriptIsSet(object key_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": return true;
				case "proto": return true;
				case "value": return true;
				default: return _value.AsScriptInspectable()?.ScriptIsSet(key_) == true;
			}
		}

		public bool ScriptTryGet(object key_, out object result_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": result_ = Collection; return true;
				case "proto": result_ = Proto; return true;
				case "value": result_ = _value; return true;
				default:
					var valueInspectable = _value.AsScriptInspectable();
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

	public class VarValue<T> : BindableValue<T>, IScriptInspectable where T:struct
	{
		private T _value;

		/// <summary>
		/// Both arguments are optional, so new VarValue&lt;T&gt;() holds default(T) with no scope.
		/// </summary>
		public VarValue(T value_=default(T), string scope_=null) { _value = value_; Scope = scope_; }
		public object Value { get { return Get(); } }

		#region ISettable
		public override void Set(T value_) {
			// Compared with T.Equals, so setting the same value again raises nothing; a change
			// passes the previous value to listeners.
			if (!_value.Equals(value_)) {
				var prev_ = _value;
				_value = value_;
				OnChange.Invoke(prev_);
			}
		}
		#endregion ISettable


		#region IGettable
		public override T Get() {
			return _value;
		}
		#endregion IGettable

		#region IScriptInspectable
		public object ScriptGet(object key_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": return Collection;
				case "proto": return Proto;
				case "value": return Value;
				default: return Value.AsScriptInspectable()?.ScriptGet(key_);
			}
		}

		public bool ScriptIsSet(object key_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": return true;
				case "proto": return true;
				case "value": return true;
				default: return Value.AsScriptInspectable()?.ScriptIsSet(key_) == true;
			}
		}

		public bool ScriptTryGet(object key_, out object result_) {
			switch (key_!=null?key_.ToString():null) {
				case "collection": result_ = Collection; return true;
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
