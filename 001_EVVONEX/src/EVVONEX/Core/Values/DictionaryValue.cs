/*
 * Wraps a Dictionary<object, object> as a bindable script value whose changes are announced
 * through weak events. The indexer creates and caches EntryValue views per key on demand. Each
 * view reads and writes the shared backing dictionary through the owner and forwards changes of a
 * bindable stored value. On a change it raises its own event, then the Keys getter (for a new key)
 * and the Values getter when those exist, then the owner's OnChange. Whole replacement in Set
 * removes stale keys and then writes each new pair through its entry view, so notification follows
 * the same per-key path. Script lookups try property names first, then reserved names through an
 * inspector, then entry views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Weak;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;

using IDictionary = System.Collections.IDictionary;

namespace EVVONEX.Core.Values
{
	public class DictionaryValue : BaseValue, IBindable, IScopedValue, ISerializableValue, IValue, IScriptInspectable, ISettable, IGettable
	{
		#region Public Members

		public IDictionary Get()
		{
			return _dictionary;
		}

		public void Set(IDictionary dictionary_)
		{
			// A null argument is treated as an empty dictionary, so Set(null) clears the contents;
			// EMPTY is only read here.
			dictionary_ = dictionary_ ?? EMPTY;

			// When EqualTo reports that the contents already match, nothing is touched and no
			// event fires.
			if (!_dictionary.EqualTo(dictionary_))
			{
				// Only the owner's event and the lazily created Keys and Values getters are put in
				// Disable scopes; a null getter yields a null using resource, which C# skips.
				// Entry view events are outside these scopes.
				using (OnChange.Disable())
				using (_bindableKeys != null ? _bindableKeys.OnChange.Disable() : null)
				using (_bindableVals != null ? _bindableVals.OnChange.Disable() : null)
				{
					if (_dictionary.Count > 0)
					{
						if (dictionary_.Count > 0)
						{
							// Stale keys are collected first because removing from a Dictionary
							// while enumerating it throws, then each goes through Remove so its
							// view is raised. For example {a, b} replaced by {b, c} removes a,
							// then sets b and c through their views.
							var toRemove = new List<object>(_dictionary.Count);
							foreach (var pair in _dictionary)
							{
								if (!dictionary_.Contains(pair.Key))
								{
									toRemove.Add(pair.Key);
								}
							}

							toRemove.ForEach(k => Remove(k));
						}
						else
						{
							// With an empty target the dictionary is cleared in one step and every
							// cached view is raised, since each now reads null for its key.
							_dictionary.Clear();
							OnChange.Invoke();

							if (_entries != null)
							{
								foreach (var pair in _entries)
								{
									pair.Value.OnChange.Invoke();
								}

								if (_bindableKeys != null)
								{
									_bindableKeys.OnChange.Invoke();
								}

								if (_bindableVals != null)
								{
									_bindableVals.OnChange.Invoke();
								}
							}
						}
					}

					// Every key is set through its entry view, which changes and notifies only a new
					// key or a changed value.
					foreach (DictionaryEntry pair in dictionary_)
					{
						Set(pair.Key, pair.Value);
					}
				}
			}
		}

		public void Merge(IDictionary dictionary_)
		{
			int count;
			// The Merge extension reports a count through out; at zero no event fires, otherwise
			// the Keys and Values getters, when created, and then the owner's OnChange are raised.
			_dictionary.Merge(dictionary_, out count);
			if (count > 0)
			{
				if (_bindableKeys != null)
				{
					_bindableKeys.OnChange.Invoke();
				}

				if (_bindableVals != null)
				{
					_bindableVals.OnChange.Invoke();
				}

				OnChange.Invoke();
			}

		}

		public IValue this[object key_]
		{
			get
			{
				// The cache is created on first use, so a dictionary that is never indexed keeps
				// no views; a key seen before gets its cached view back from GetOrCreate while the
				// cache holds it.
				_entries = _entries ?? new WeakKeyedDictionary<object, EntryValue>();
				return _entries.GetOrCreate(key_, k => new EntryValue(this, k));
			}
		}

		public object Get(object key_)
		{
			// A missing key yields null, because EntryValue reads through the non-generic
			// dictionary indexer.
			return this[key_].Get();
		}

		public void Set(object key_, object value_)
		{
			// Writing through the view applies the comparison, dependency rebinding and
			// notifications of EntryValue.Set.
			this[key_].Set(value_);
		}

		public void Remove(object key_)
		{
			// Nothing fires when the key was absent; otherwise the key's view, the Keys and Values
			// getters and the owner's event are raised in that order.
			if (_dictionary.Remove(key_))
			{
				var entry = _entries != null ? _entries.GetOrDefault(key_) : null;
				if (entry != null)
				{
					entry.OnChange.Invoke();
				}

				if (_bindableKeys != null)
				{
					_bindableKeys.OnChange.Invoke();
				}

				if (_bindableVals != null)
				{
					_bindableVals.OnChange.Invoke();
				}

				OnChange.Invoke();
			}
		}

		object IGettable.Get()
		{
			return Get();
		}

		void ISettable.Set(object value_)
		{
			// A value that is not an IDictionary becomes null here and then empty in Set, which
			// clears the dictionary.
			Set(value_ as IDictionary);
		}

		public string Scope { get; set; }
		public BindableGetter Keys
		{
			get
			{
				// Created on first request; until then the mutation paths skip it.
				return _bindableKeys = _bindableKeys ?? new BindableGetter(() => _dictionary.ScriptGet(DictionaryUtils.Keys.KEYS));
			}
		}

		public BindableGetter Values
		{
			get
			{
				return _bindableVals = _bindableVals ?? new BindableGetter(() => _dictionary.ScriptGet(DictionaryUtils.Keys.VALUES));
			}
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Live view of one key: it keeps no copy of the value, reads and writes the owner's
		/// backing dictionary on each call, and chains a bindable stored value's event into its
		/// own.
		/// </summary>
		private class EntryValue : IValue, IScopedValue, IBindable, RemoveEffect.Handler, ISettable, IGettable
		{
			private DictionaryValue _dictionary;
			private object _key;
			private WeakEvent _onChange = new WeakEvent();

			public EntryValue(DictionaryValue dictionary_, object key_)
			{
				_dictionary = dictionary_;
				_key = key_;

				// Subscribing at creation lets a change inside a stored bindable reach this view's
				// listeners.
				AddDependency(Get() as IBindable);
			}

			private object Value
			{
				get { return Get(); }
			}

			public string Scope
			{
				get { return _dictionary.Scope; }
				// Scope comes from the owning dictionary and cannot be set per key.
				set { throw new NotSupportedException(); }
			}

			public object Get()
			{
				var dictionary = _dictionary.Get();
				return dictionary[_key];
			}

			public void Set(object value_)
			{
				var dictionary = _dictionary.Get();
				object originalValue;
				// wasCreated is true when the key already exists. Setting an existing 3 to 3 does
				// nothing; 3 to 4 raises this view, the Values getter and the owner, but not the
				// Keys getter, which fires only for a new key.
				bool wasCreated = dictionary.TryGetValue(_key, out originalValue);
				if (!wasCreated || !originalValue.EqualTo(value_))
				{
					// Forwarding from the old value is dropped before the new value is stored and
					// subscribed, so a replaced bindable stops raising this view.
					RemoveDependency(originalValue as IBindable);
					dictionary[_key] = value_;
					AddDependency(value_ as IBindable);
					OnChange.Invoke();

					if (!wasCreated && _dictionary._bindableKeys != null) _dictionary._bindableKeys.OnChange.Invoke();
					if (_dictionary._bindableVals != null) _dictionary._bindableVals.OnChange.Invoke();
					_dictionary.OnChange.Invoke();
				}
			}

			public void Remove(IScriptInspectable context, DateTime? maybeSpecificTime, TimeSpan? maybeDelay)
			{
				// Only immediate removal is supported; a requested time or delay throws before
				// anything changes.
				if (maybeSpecificTime.HasValue || maybeDelay.HasValue)
				{
					throw new InvalidOperationException("Delayed Removal unsupported");
				}
				_dictionary.Remove(_key);
			}

			public WeakEvent OnChange
			{
				get { return _onChange; }
				set { _onChange = value; }
			}

			public void AddDependency(IBindable value_)
			{
				if (value_ != null)
				{
					value_.OnChange += OnChange;
				}
			}

			public void RemoveDependency(IBindable value_)
			{
				if (value_ != null)
				{
					value_.OnChange -= OnChange;
				}
			}
		}
		private static Dictionary<object, object> EMPTY = new Dictionary<object, object>(0);

		/// <summary>
		/// String keys in this set are answered by the inspector instead of by entry views in
		/// TryGet.
		/// </summary>
		private static readonly string[] RESERVED = new string[] { DictionaryUtils.Keys.ENTRIES, DictionaryUtils.Keys.COUNT, DictionaryUtils.Keys.ANY };
		/// <summary>
		/// The backing dictionary is only mutated, never reassigned, so the inspector and getters
		/// built over it stay attached to the live contents.
		/// </summary>
		private Dictionary<object, object> _dictionary = new Dictionary<object, object>();
		private IDictionaryInspector _default;
		private WeakKeyedDictionary<object, EntryValue> _entries;
		private BindableGetter _bindableKeys;
		private BindableGetter _bindableVals;
		private WeakEvent _onChange = new WeakEvent();
		#endregion

		#region CONSTRUCTORS

		public DictionaryValue(
			IDictionary dictionary_,
			string scope_ = null)
		{
			// Initial contents are loaded while the owner's event is in a Disable scope; the
			// inspector is built afterwards over the same instance.
			using (OnChange.Disable())
			{
				Set(dictionary_);
			}

			_default = new IDictionaryInspector(_dictionary, null);

			Scope = scope_;
		}

		#endregion


		#region IScriptInspectable Members

		public bool TryGet(object key_, out object result_)
		{
			string key = key_ as string;
			// Non-string keys and unreserved strings return an entry view and report success even
			// for an absent key, whose view then reads null.
			if (key == null || !RESERVED.Contains(key))
			{
				result_ = this[key_];
				return true;
			}
			return _default.ScriptTryGet(key_, out result_);
		}

		public WeakEvent OnChange
		{
			get { return _onChange; }
			set { _onChange = value; }
		}

		public void AddDependency(IBindable value_)
		{
			if (value_ != null)
			{
				value_.OnChange += OnChange;
			}
		}

		public void RemoveDependency(IBindable value_)
		{
			if (value_ != null)
			{
				value_.OnChange -= OnChange;
			}
		}

		bool ISerializableValue.GetPayload(out object payload_, bool withMeta_)
		{
			// The payload is the backing dictionary itself, not a copy, and withMeta_ is ignored.
			payload_ = _dictionary;
			return true;
		}

		void ISerializableValue.SetPayload(object payload_)
		{
			Set(payload_ as IDictionary);
		}

		Func<bool> ISerializableValue.SkipIf
		{
			// Reports no skip condition; assigned values are discarded.
			get { return null; }
			set { /* no-op */ }
		}

		public object ScriptGet(object key_)
		{
			// A null key is compared as the empty string and reaches the default case, which
			// throws with "<null>" as its message.
			switch ((key_ ?? string.Empty).ToString())
			{
				case BaseValueUtils.Keys.COLLECTION: return Collection;
				case DictionaryUtils.Keys.KEYS: return Keys;
				case BaseValueUtils.Keys.PROTO: return Proto;
				case DictionaryUtils.Keys.VALUES: return Values;
				default: throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
			}
		}

		public bool ScriptIsSet(object key_)
		{
			switch ((key_ ?? string.Empty).ToString())
			{
				case BaseValueUtils.Keys.COLLECTION: return true;
				case DictionaryUtils.Keys.KEYS: return true;
				case BaseValueUtils.Keys.PROTO: return true;
				case DictionaryUtils.Keys.VALUES: return true;
				default: return false;
			}
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			// Property names are checked before stored keys, so a stored key whose string form
			// equals one of them is reached through the indexer, not here.
			switch ((key_ ?? string.Empty).ToString())
			{
				case BaseValueUtils.Keys.COLLECTION: result_ = Collection; return true;
				case DictionaryUtils.Keys.KEYS: result_ = Keys; return true;
				case BaseValueUtils.Keys.PROTO: result_ = Proto; return true;
				case DictionaryUtils.Keys.VALUES: result_ = Values; return true;
				default:
					return TryGet(key_, out result_);
			}
		}

		#endregion
	}
}
