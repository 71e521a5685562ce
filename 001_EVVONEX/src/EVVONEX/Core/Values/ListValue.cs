/*
 * Wraps a List<object> as a bindable script value whose changes are announced through weak events.
 * The indexer hands out ItemValue views cached by the index they were requested with. A negative
 * index counts from the end and is rewrapped against the current length on each access. An
 * insertion or removal detaches the views from the elements at their positions, changes the list
 * and reattaches them to what now sits there. It then raises the views from the changed index
 * onward before the list's OnChange. Count is exposed to scripts as a GetterSetter that resizes
 * the list, and other lookups fall back to an inspector built over the same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Weak;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;

using IList = System.Collections.IList;

namespace EVVONEX.Core.Values
{
	public class ListValue : BaseValue, IBindable, IScopedValue, ISerializableValue, IValue, IScriptInspectable, ISettable, IGettable
	{
		#region Public Members

		public IList Get()
		{
			return _list;
		}

		public void Set(IList list_)
		{
			// A null argument is treated as an empty array, so Set(null) empties the list.
			list_ = list_ ?? EMPTY;

			if (!_list.EqualTo(list_))
			{
				using (OnChange.Disable())
				{
					// The list is trimmed from the end, shared positions are overwritten through
					// their views, and the rest is appended. For example, [a, b, c] to [a, x]
					// removes c and writes x at 1, and [a] to [a, y, z] appends y and z. Writing
					// through Set(i, ...) creates and caches a view for every shared index.
					while (_list.Count > list_.Count)
					{
						RemoveAt(-1);
					}

					// Capacity is raised once so the appends below do not reallocate repeatedly.
					if (_list.Capacity < list_.Count)
					{
						_list.Capacity = list_.Count;
					}

					int i = 0;
					for (; i < _list.Count; i++)
					{
						Set(i, list_[i]);
					}

					while (_list.Count < list_.Count)
					{
						Add(list_[i++]);
					}
				}
			}
		}

		public IValue this[int index_]
		{
			get
			{
				// Views are cached by the requested index, so -1 and Count - 1 get distinct views
				// that read the same element.
				_items = _items ?? new Dictionary<int, ItemValue>();
				return _items.GetOrCreate(index_, i => new ItemValue(this, i));
			}
		}

		public object Get(int index_)
		{
			return this[index_].Get();
		}

		public void Set(int index_, object value_)
		{
			this[index_].Set(value_);
		}

		private void SetCount(int count_)
		{
			// Negative counts are clamped to zero. Growing appends nulls directly and raises no
			// item view; shrinking goes through RemoveAt, so views are rebound and raised.
			if (count_ < 0)
			{
				count_ = 0;
			}

			using (OnChange.Disable())
			{
				while (_list.Count < count_)
				{
					_list.Add(null);
				}

				while (_list.Count > count_)
				{
					RemoveAt(-1);
				}
			}
		}

		public void Add(object value_)
		{
			// Only the list's own event is raised.
			_list.Add(value_);
			OnChange.Invoke();
		}

		public void Insert(int index_, object value_)
		{
			// A negative index counts from the end: with three items, -1 becomes 2 and the value
			// goes before the last item. An index outside 0..Count is left to List.Insert to
			// reject.
			if (index_ < 0)
			{
				index_ += _list.Count;
			}

			// Views are detached from the elements at their positions before the shift and
			// reattached afterwards, so each forwards changes of the element it now reads.
			RebindItems(false);
			_list.Insert(index_, value_);
			RebindItems(true);
			// Raises views from the insertion point through the new Count; views cached under
			// negative indices are not looked up by this loop.
			for (int i = index_; i <= _list.Count; i++)
			{
				NotifyItem(i);
			}

			OnChange.Invoke();
		}

		public bool Remove(object value_)
		{
			for (int i = 0; i < _list.Count; i++)
			{
				// Removes only the first element that EqualTo matches, and reports whether one was
				// found.
				if (value_.EqualTo(_list[i]))
				{
					RemoveAt(i);
					return true;
				}
			}

			return false;
		}

		public void RemoveAt(int index_)
		{
			if (index_ < 0)
			{
				index_ += _list.Count;
			}

			// After wrapping, with three items -1 becomes 2 and -4 becomes -1, which throws here
			// before any view is touched.
			if (index_ < 0 || index_ >= _list.Count)
			{
				throw new InvalidOperationException("index_ < 0 || index_ >= _list.Count");
			}

			RebindItems(false);
			_list.RemoveAt(index_);
			RebindItems(true);
			// The bound runs to the new Count, so the view at the old last position is raised even
			// though it now lies past the end. For [a, b, c] with RemoveAt(0), views 0, 1 and 2
			// are raised.
			for (int i = index_; i <= _list.Count; i++)
			{
				NotifyItem(i);
			}

			OnChange.Invoke();
		}

		/// <summary>
		/// Detaches or attaches each cached view from the element currently at its position.
		/// </summary>
		private void RebindItems(bool attach_)
		{
			if (_items == null)
			{
				return;
			}

			foreach (var pair in _items)
			{
				// Negative keys are wrapped against the current length, which differs before and
				// after the change; views outside the range are skipped.
				int i = pair.Key < 0 ? pair.Key + _list.Count : pair.Key;
				if (i >= 0 && i < _list.Count)
				{
					if (attach_)
					{
						pair.Value.AddDependency(_list[i] as IBindable);
					}
					else
					{
						pair.Value.RemoveDependency(_list[i] as IBindable);
					}
				}
			}
		}

		/// <summary>
		/// The item cache is created only by the indexer, so nothing is notified until at least
		/// one item view has been requested.
		/// </summary>
		private void NotifyItem(int index_)
		{
			var item = _items != null ? _items.GetOrDefault(index_) : null;
			if (item != null)
			{
				item.OnChange.Invoke();
			}
		}

		object IGettable.Get()
		{
			return Get();
		}

		void ISettable.Set(object value_)
		{
			Set(value_ as IList);
		}

		public string Scope
		{
			get { return _scope; }

			// Scope is shared with the count property; the constructor sets it after _count
			// exists, because this setter dereferences it.
			set { _scope = _count.Scope = value; }
		}

		public bool TryGet(object key_, out object result_)
		{
			int index;
			// Integer keys inside the wrapped range return a view under the unwrapped index,
			// keeping -1 distinct from its positive equivalent. Other keys and out-of-range
			// indices go to the inspector.
			if (key_.TryCastToType(out index))
			{
				int wrappedIndex = index;
				if (wrappedIndex < 0)
				{
					wrappedIndex += _list.Count;
				}

				if (wrappedIndex >= 0 && wrappedIndex < _list.Count)
				{
					result_ = this[index];
					return true;
				}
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
			// The payload is the backing list itself, not a copy, and withMeta_ is ignored.
			payload_ = _list;
			return true;
		}

		void ISerializableValue.SetPayload(object payload_)
		{
			Set(payload_ as IList);
		}

		Func<bool> ISerializableValue.SkipIf
		{
			get { return null; }
			set { /* no-op */ }
		}
		#endregion

		#region Private Members

		/// <summary>
		/// Live view of one position: it stores the index, not the element, so after a shift it
		/// reads whatever now sits there.
		/// </summary>
		private class ItemValue : IValue, IScopedValue, IBindable, RemoveEffect.Handler, ISettable, IGettable
		{
			private ListValue _list;
			private int _index;
			private WeakEvent _onChange = new WeakEvent();

			public ItemValue(ListValue list_, int index_)
			{
				_list = list_;
				_index = index_;

				AddDependency(Get() as IBindable);
			}

			private int WrappedIndex
			{
				get
				{
					int wrappedIndex = _index;
					if (wrappedIndex < 0)
					{
						// The index is rewrapped on every access, so a -1 view follows the end as
						// the list grows or shrinks.
						wrappedIndex += _list.Get().Count;
					}
					return wrappedIndex;
				}
			}

			private object Value
			{
				get { return Get(); }
			}

			public string Scope
			{
				get { return _list.Scope; }
				set { throw new NotSupportedException(); }
			}

			public object Get()
			{
				// Reading a position outside the list throws from the list indexer; this can
				// happen for a view that a removal left past the end.
				return _list.Get()[WrappedIndex];
			}

			public void Set(object value_)
			{
				var originalValue = Get();
				// An equal value changes nothing. Otherwise forwarding moves from the old bindable
				// to the new one, then this view and the list are raised.
				if (!originalValue.EqualTo(value_))
				{
					RemoveDependency(originalValue as IBindable);
					_list.Get()[WrappedIndex] = value_;
					AddDependency(value_ as IBindable);
					OnChange.Invoke();
					_list.OnChange.Invoke();
				}
			}

			public void Remove(IScriptInspectable context, DateTime? maybeSpecificTime, TimeSpan? maybeDelay)
			{
				if (maybeSpecificTime.HasValue || maybeDelay.HasValue)
				{
					throw new InvalidOperationException("Delayed Removal unsupported");
				}
				// Passes the raw index, which RemoveAt wraps when it is negative.
				_list.RemoveAt(_index);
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
		private static object[] EMPTY = new object[0];

		/// <summary>
		/// Only mutated, never reassigned, so _default and _count built over it stay attached.
		/// </summary>
		private List<object> _list = new List<object>();
		private IListInspector _default;
		private GetterSetter<object> _count;
		private WeakEvent _onChange = new WeakEvent();
		private Dictionary<int, ItemValue> _items;

		private string _scope;
		#endregion

		#region CONSTRUCTORS

		public ListValue(
			IList list_,
			string scope_ = null)
		{
			// The initial contents load while the list's event is in a Disable scope, before
			// _default and _count exist; Set uses neither.
			using (OnChange.Disable())
			{
				Set(list_);
			}

			_default = new IListInspector(_list);
			// Reads of the count come from the inspector; writes cast the value to int and resize
			// through SetCount.
			_count = new GetterSetter<object>(() => _default.ScriptGet(ListUtils.Keys.COUNT)
			, c => SetCount(c.CastToType<int>()), null, true);

			Scope = scope_;
		}

		#endregion


		#region IScriptInspectable Members

		public object ScriptGet(object key_)
		{
			switch ((key_ ?? string.Empty).ToString())
			{
				case BaseValueUtils.Keys.COLLECTION: return Collection;
				case ListUtils.Keys.COUNT: return _count;
				case BaseValueUtils.Keys.PROTO: return Proto;
				default: throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
			}
		}

		public bool ScriptIsSet(object key_)
		{
			switch ((key_ ?? string.Empty).ToString())
			{
				case BaseValueUtils.Keys.COLLECTION: return true;
				case ListUtils.Keys.COUNT: return true;
				case BaseValueUtils.Keys.PROTO: return true;
				default: return false;
			}
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			// Property names are checked first; any other key goes through TryGet.
			switch ((key_ ?? string.Empty).ToString())
			{
				case BaseValueUtils.Keys.COLLECTION: result_ = Collection; return true;
				case ListUtils.Keys.COUNT: result_ = _count; return true;
				case BaseValueUtils.Keys.PROTO: result_ = Proto; return true;
				default:
					return TryGet(key_, out result_);
			}
		}
		#endregion
	}
}
