using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.Core.Weak;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The live values built from a ProtoValueCollection, read by name from scripts. A change of
	/// any bindable value also fires the collection's OnChange.
	/// </summary>
	public class ValueCollection : IBindable, IScriptInspectable
	{
		public readonly Dictionary<string, IGettable> AllValues = new Dictionary<string, IGettable>();
		public ProtoValueCollection Proto { get; private set; }
		public WeakEvent OnChange { get; set; }

		private IScriptInspectable _context;
		private string _scope;

		public ValueCollection() : this(null, null)
		{}

		public ValueCollection(IScriptInspectable context_, string scope_)
		{
			_context = context_;
			_scope = scope_;
			OnChange = new WeakEvent();
		}

		/// <summary>
		/// Builds a value for each definition, in dependency order. Value expressions see the
		/// values built so far by name, then context_ (or the constructor's context).
		/// </summary>
		public void Initialize(ProtoValueCollection proto_, IScriptInspectable context_, Simulation simulation_ = null, CallbackToken dependencyToken_ = null, string scope_ = null)
		{
			Proto = proto_;
			if (proto_.Values == null) return;
			new List<IProtoValue>(proto_.Values.Values).CreateValueInstances(AllValues, new Context(this, context_ ?? _context), simulation_, dependencyToken_, scope_ ?? _scope);
			foreach (var value in AllValues.Values)
			{
				var baseValue = value as BaseValue;
				if (baseValue != null) baseValue.Collection = this;
				AddDependency(value as IBindable);
			}
		}

		public void AddDependency(IBindable value_)
		{
			if (value_ != null) value_.OnChange += OnChange;
		}

		public void RemoveDependency(IBindable value_)
		{
			if (value_ != null) value_.OnChange -= OnChange;
		}

		/// <summary>
		/// The payloads of the values to save, by name. A value whose proto is not Serializable, or
		/// that declines (GetPayload false), is left out.
		/// </summary>
		public Dictionary<string, object> GetSerializedValues(bool withMeta_)
		{
			var result = new Dictionary<string, object>();
			foreach (var pair in AllValues)
			{
				var baseValue = pair.Value as BaseValue;
				var serializable = pair.Value as ISerializableValue;
				object payload;
				if (serializable != null && (baseValue == null || baseValue.Proto == null || baseValue.Proto.Serializable) && serializable.GetPayload(out payload, withMeta_))
				{
					result[pair.Key] = payload;
				}
			}
			return result;
		}

		/// <summary>
		/// Sets each saved payload on the value of that name; names without a serializable value
		/// are skipped.
		/// </summary>
		public void LoadSerializedValues(Dictionary<string, object> values_)
		{
			if (values_ == null) return;
			foreach (var pair in values_)
			{
				var serializable = AllValues.GetOrDefault(pair.Key) as ISerializableValue;
				if (serializable != null) serializable.SetPayload(pair.Value);
			}
		}

		#region IScriptInspectable
		public object ScriptGet(object key_)
		{
			object result;
			if (!ScriptTryGet(key_, out result)) throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
			return result;
		}

		public bool ScriptIsSet(object key_)
		{
			return key_ != null && AllValues.ContainsKey(key_.ToString());
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			IGettable value = null;
			var found = key_ != null && AllValues.TryGetValue(key_.ToString(), out value);
			result_ = value;
			return found;
		}
		#endregion IScriptInspectable
	}
}
