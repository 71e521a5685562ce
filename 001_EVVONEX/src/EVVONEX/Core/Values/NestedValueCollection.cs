/*
 * Presents a ValueCollection as a single bindable, gettable, serializable value by forwarding
 * events, dependencies, script lookups and payloads to the wrapped collection.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core.Weak;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;

using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.Core.Values
{
	public class NestedValueCollection :
		IBindable,
		IGettable<ValueCollection>,
		ISerializableValue,
		IScriptInspectable
	{
		private ValueCollection _values;

		public NestedValueCollection(ValueCollection values_)
		{
			this._values = values_;
		}

		/// <summary>
		/// Reads and writes go to the wrapped collection's event, so the wrapper and the collection
		/// share listeners.
		/// </summary>
		public WeakEvent OnChange { get { return _values.OnChange; } set { _values.OnChange=value; } }

		public void AddDependency(IBindable value_)
		{
			_values.AddDependency(value_);
		}

		public void RemoveDependency(IBindable value_)
		{
			_values.RemoveDependency(value_);
		}

		public ValueCollection Get()
		{
			return _values;
		}

		object IGettable.Get()
		{
			return _values;
		}

		#region Equality

		/// <summary>
		/// Two wrappers are equal when their wrapped collections compare equal with ==, and the
		/// hash code follows the wrapped collection.
		/// </summary>
		public override bool Equals(object obj) {
			NestedValueCollection value = obj as NestedValueCollection;
			if (value == null) {
				return false;
			}

			return value._values==this._values;
		}

		public override int GetHashCode() {
			return _values.GetHashCode();
		}

		#endregion Equality

		#region ISerializableValue
		/// <summary>
		/// SkipIf is always null, and assignments to it are discarded.
		/// </summary>
		Func<bool> ISerializableValue.SkipIf { get { return null; } set { } }

		/// <summary>
		/// An empty collection yields a null payload and false.
		/// </summary>
		bool ISerializableValue.GetPayload(out object payload_, bool withMeta_) {
			var values_ = _values.GetSerializedValues(withMeta_);
			payload_ = values_.Count>0?values_: null;

			return payload_!=null;
		}

		/// <summary>
		/// Payloads that aren't string-keyed dictionaries are passed on as null.
		/// </summary>
		void ISerializableValue.SetPayload(object payload_) {
			_values.LoadSerializedValues(payload_ as Dictionary<string, object>);
		}
		#endregion ISerializableValue



		#region IScriptInspectable
		public object ScriptGet(object key_) {
			return _values.AsScriptInspectable()?.ScriptGet(key_);
		}

		public bool ScriptIsSet(object key_) {
			return _values.AsScriptInspectable().ScriptIsSet(key_);
		}

		public bool ScriptTryGet(object key_, out object result_) {
			return _values.AsScriptInspectable().ScriptTryGet(key_, out result_);
		}
		#endregion IScriptInspectable
	}
}
