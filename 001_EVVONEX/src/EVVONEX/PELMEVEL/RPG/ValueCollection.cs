using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.Core.Weak;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The live values built from a ProtoValueCollection, by name, read from scripts. A change of
	/// any bindable value also fires the collection's OnChange. A name it lacks is looked up in
	/// the fallback, when there is one.
	/// </summary>
	public class ValueCollection : Dictionary<string, IGettable>, IBindable, IScriptInspectable
	{
		public Dictionary<string, IGettable> AllValues { get { return this; } }
		public ProtoValueCollection Proto { get; private set; }
		public WeakEvent OnChange { get; set; }

		private IScriptInspectable _context;
		private string _scope;
		private IScriptInspectable _fallback;
		private Dictionary<string, object> _pendingPayloads;
		private static int _nextSharedInstanceID;

		/// <summary>
		/// For a shared collection (its proto has a SharedKey): an ID unique among this run's
		/// collections, and its key params as evaluated when initialized.
		/// </summary>
		public int SharedInstanceID { get; private set; }
		public Dictionary<string, object> SharedKeyParams { get; private set; }

		public static void RegisterTypes(BFSerializableTypeRegistry reg_)
		{
			reg_.RegisterDictionaryType<string, object>();
		}

		public ValueCollection() : this(null, null)
		{}

		public ValueCollection(IScriptInspectable context_, string scope_, IScriptInspectable fallback_ = null)
		{
			_context = context_;
			_scope = scope_;
			_fallback = fallback_;
			OnChange = new WeakEvent();
		}

		public void SetFallback(IScriptInspectable fallback_)
		{
			_fallback = fallback_;
		}

		/// <summary>
		/// Builds a value for each definition, in dependency order. Value expressions see the
		/// values built so far by name, then context_ (or the constructor's context); a shared
		/// collection's also see "params" (its key params) and "SHARED_KEY".
		/// </summary>
		public void Initialize(ProtoValueCollection proto_, IScriptInspectable context_, Simulation simulation_ = null, CallbackToken dependencyToken_ = null, string scope_ = null)
		{
			Proto = proto_;
			if (proto_ == null) return;
			var context = new Context(this, context_ ?? _context);
			if (proto_.SharedKey != null)
			{
				SharedInstanceID = ++_nextSharedInstanceID;
				SharedKeyParams = proto_.SharedKeyParams.Evaluate(context);
				context.Set("params", SharedKeyParams);
				context.Set("SHARED_KEY", proto_.SharedKey.EvaluateAs<string>(context));
			}
			if (proto_.Values != null) Build(proto_.Values.Values, context, simulation_, dependencyToken_, scope_);
		}

		public void Initialize(Dictionary<string, IProtoValue> protos_, IScriptInspectable context_, Simulation simulation_ = null, CallbackToken dependencyToken_ = null, string scope_ = null)
		{
			if (protos_ != null) Build(protos_.Values, new Context(this, context_ ?? _context), simulation_, dependencyToken_, scope_);
		}

		/// <summary>
		/// Adds values built from protos_ under the names not yet taken.
		/// </summary>
		public void Merge(Dictionary<string, IProtoValue> protos_, IScriptInspectable context_, Simulation simulation_ = null, CallbackToken dependencyToken_ = null, string scope_ = null)
		{
			if (protos_ == null) return;
			Build(protos_.Where(p => !ContainsKey(p.Key)).Select(p => p.Value), new Context(this, context_ ?? _context), simulation_, dependencyToken_, scope_);
		}

		private void Build(IEnumerable<IProtoValue> protos_, Context context_, Simulation simulation_, CallbackToken dependencyToken_, string scope_)
		{
			var existing = new HashSet<string>(Keys);
			new List<IProtoValue>(protos_).CreateValueInstances(this, context_, simulation_, dependencyToken_, scope_ ?? _scope);
			foreach (var key in Keys.Where(k => !existing.Contains(k)).ToList()) Attach(key, this[key]);
		}

		/// <summary>
		/// The value joins the collection: its changes fire the collection's OnChange.
		/// </summary>
		public new void Add(string key_, IGettable value_)
		{
			base.Add(key_, value_);
			Attach(key_, value_);
		}

		private void Attach(string key_, IGettable value_)
		{
			var baseValue = value_ as BaseValue;
			if (baseValue != null) baseValue.Collection = this;
			AddDependency(value_ as IBindable);
			object payload;
			var serializable = value_ as ISerializableValue;
			if (serializable != null && _pendingPayloads != null && _pendingPayloads.TryGetValue(key_, out payload))
			{
				_pendingPayloads.Remove(key_);
				serializable.SetPayload(payload);
			}
		}

		/// <summary>
		/// The values run their proto's on_change script in context_ (none when null).
		/// </summary>
		public void SetOnChangeContext(IScriptInspectable context_)
		{
			foreach (var value in Values)
			{
				var baseValue = value as BaseValue;
				if (baseValue != null) baseValue.SetOnChangeContext(context_);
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
			foreach (var pair in this)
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
		/// Sets each saved payload on the value of that name; a payload for a value not built yet
		/// is set when the value is built.
		/// </summary>
		public void LoadSerializedValues(Dictionary<string, object> values_)
		{
			if (values_ == null) return;
			foreach (var pair in values_)
			{
				var serializable = this.GetOrDefault(pair.Key) as ISerializableValue;
				if (serializable != null) serializable.SetPayload(pair.Value);
				else if (!ContainsKey(pair.Key)) (_pendingPayloads = _pendingPayloads ?? new Dictionary<string, object>())[pair.Key] = pair.Value;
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
			object result;
			return ScriptTryGet(key_, out result);
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			IGettable value = null;
			var found = key_ != null && TryGetValue(key_.ToString(), out value);
			result_ = value;
			if (!found && key_ != null && key_.ToString() == "values")
			{
				result_ = new List<IGettable>(Values); // the values themselves, for scripts and screens that look one up
				return true;
			}
			return found || (_fallback != null && _fallback.ScriptTryGet(key_, out result_));
		}
		#endregion IScriptInspectable
	}
}
