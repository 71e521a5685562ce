/*
 * Gives script code access to lists, dictionaries and dictionary entries through string keys. Each
 * inspector wraps one collection and answers the three IScriptInspectable calls (get, is-set,
 * try-get). It first matches a fixed set of member names, and otherwise falls back to indexing the
 * wrapped collection. IListInspector builds its query members lazily on the first lookup and
 * caches them per instance. Members that take script expressions evaluate them in a Context built
 * from the caller's context, with the current item bound to a variable. For each exposed method,
 * the reflected MethodInfo is cached in a static field and the ScriptFunction bound to this
 * instance is cached per instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVVONEX.Core.Values;

namespace EVVONEX.Core.BFScript
{
	/// <summary>
	/// Exposes an IList to scripts: query members such as first, count and min, helper methods such
	/// as slice and join, and integer indexing in which negative indices count from the end.
	/// </summary>
	public class IListInspector : IScriptInspectable
	{
		/// <summary>
		/// A public, mutable static shared by every instance. While true, a non-integer key on a
		/// one-element list is forwarded to that element's inspectable, so a single-item list can
		/// be read like the item itself.
		/// </summary>
		public static bool		DEFAULT_FIRST_LIST_ELEMENT = true;

		/// <summary>
		/// A single shared zero-length result, returned by several methods for empty input, so
		/// every caller receives the same array instance.
		/// </summary>
		private static readonly object[]	EMPTY = new object[0];

		private const BindingFlags	SCRIPT_METHOD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

		/// <summary>
		/// The default arguments registered for the script-facing slice, matching the optional
		/// parameters of Slice(0, int.MaxValue), so slice() with no arguments covers the whole
		/// list.
		/// </summary>
		private static object[]	_ScriptMethod_Slice_default_params_ = new object[] { 0, int.MaxValue };

		private IList	_list;

		/// <summary>
		/// Each of these stays null until its property is first read, and is then reused for the
		/// rest of this inspector's life.
		/// </summary>
		private InvokeableGettable	_first;
		private InvokeableGettable	_last;
		private InvokeableGettable	_count;
		private InvokeableGettable	_any;
		private InvokeableGettable	_none;
		private InvokeableGettable	_min;
		private InvokeableGettable	_max;
		private InvokeableGettable	_sum;

		public IListInspector(object list_)
		{
			// Throws InvalidCastException at construction if the object is not an IList.
			_list = (IList)list_;
		}

		/// <summary>
		/// Script arguments are positional. Slot 0 is the context the expressions see, slot 1 is
		/// the expression to evaluate per item, and the optional slot 2 is an expression yielding
		/// the variable name ("_" if absent). One Context is created and reused, so each call
		/// overwrites the variable with the latest item before evaluating.
		/// </summary>
		private Func<object, T> buildFunc<T>(params object[] args_)
		{
			Context		ctx = new Context(args_.GetOrDefault(0));

			var	predExp = args_.GetOrDefault(1) as Expression;
			var	name = (args_.GetOrDefault(2) as Expression).EvaluateAs<string>(ctx, "_") ?? "_";

			return item =>
			{
				ctx.Set(name, item);

				return predExp.EvaluateAs<T>(ctx);
			};
		}

		private Func<object, bool>	buildPredicate(params object[] args_)
		{
			return buildFunc<bool>(args_);
		}

		/// <summary>
		/// Slot 0 is the context, and every later slot is an expression turned into a key function
		/// over "_". Each item is wrapped with all of these key functions by
		/// MultiComparable.Create, which is what Min and Max compare.
		/// </summary>
		private Func<object, IComparable>	buildComparer(params object[] args_)
		{
			Context		ctx = new Context(args_.GetOrDefault(0));

			Func<object, IComparable>[]	comps = new Func<object, IComparable>[args_.Length - 1];

			for (int i = 1; i < args_.Length; ++i)
				comps[i - 1] = ((Expression)args_[i]).ToFunc<object, IComparable>("_", ctx);

			return item => MultiComparable.Create(item, comps);
		}

		/// <summary>
		/// The InvokeableGettable pairs a delegate taking script arguments (a predicate for
		/// FirstWhere) with a parameterless one. The plain form returns element 0, or null for an
		/// empty list.
		/// </summary>
		private InvokeableGettable	First
		{
			get
			{
				if (_first == null)
					_first = new InvokeableGettable(
						args => _list.FirstWhere(buildPredicate(args)),
						() => _list.Count > 0 ? _list[0] : null
					);
				
				return _first;
			}
		}

		/// <summary>
		/// Same as First, but from the end: the plain form returns the element at Count - 1, or
		/// null when the list is empty.
		/// </summary>
		private InvokeableGettable	Last
		{
			get
			{
				if (_last == null)
					_last = new InvokeableGettable(
						args => _list.LastWhere(buildPredicate(args)),
						() => _list.Count > 0 ? _list[_list.Count - 1] : null
					);
				
				return _last;
			}
		}

		private InvokeableGettable	Count
		{
			get
			{
				if (_count == null)
					_count = new InvokeableGettable(
						args => _list.CountWhere(buildPredicate(args)),
						() => _list.Count
					);
				
				return _count;
			}
		}

		private InvokeableGettable	Any
		{
			get
			{
				if (_any == null)
					_any = new InvokeableGettable(
						args => _list.AnyWhere(buildPredicate(args)),
						() => _list.Count > 0
					);
					
				return _any;
			}
		}

		/// <summary>
		/// Negates AnyWhere, so for an empty list the predicate form gives true, matching the plain
		/// form's Count == 0.
		/// </summary>
		private InvokeableGettable	None
		{
			get
			{
				if (_none == null)
					_none = new InvokeableGettable(
						args => !_list.AnyWhere(buildPredicate(args)),
						() => _list.Count == 0
					);
				
				return _none;
			}
		}

		/// <summary>
		/// With arguments, compares items by the keys from buildComparer. Without arguments, passes
		/// null to Min, leaving the comparison to that helper.
		/// </summary>
		private InvokeableGettable	Min
		{
			get
			{
				if (_min == null)
					_min = new InvokeableGettable(
						args => _list.Min(buildComparer(args)),
						() => _list.Min(null)
					);
				
				return _min;
			}
		}

		private InvokeableGettable	Max
		{
			get
			{
				if (_max == null)
					_max = new InvokeableGettable(
						args => _list.Max(buildComparer(args)),
						() => _list.Max(null)
					);
				
				return _max;
			}
		}

		/// <summary>
		/// The argument form maps each item through buildFunc&lt;object&gt; and sums the results.
		/// The plain form passes null, as Min and Max do.
		/// </summary>
		private InvokeableGettable	Sum
		{
			get
			{
				if (_sum == null)
					_sum = new InvokeableGettable(
						args => _list.Sum(buildFunc<object>(args)),
						() => _list.Sum(null)
					);
				
				return _sum;
			}
		}

		/// <summary>
		/// The MethodInfo is static, so the reflection lookup is done once for all instances. The
		/// ScriptFunction holds this instance, so it is cached per instance. The other
		/// ScriptMethod_ properties below follow the same pattern.
		/// </summary>
		private static MethodInfo	_ScriptMethod_All_info_;
		private ScriptFunction	_ScriptMethod_All;
		private ScriptFunction	ScriptMethod_All
		{
			get
			{
				_ScriptMethod_All_info_ = _ScriptMethod_All_info_ ?? MemberReferenceExtensions.GetMethod<Func<object[], bool>>(GetType(), "All", SCRIPT_METHOD_FLAGS);
				_ScriptMethod_All = _ScriptMethod_All ?? ScriptFunction.Create(this, _ScriptMethod_All_info_, false, false);

				return _ScriptMethod_All;
			}
		}
		/// <summary>
		/// True when every item satisfies the predicate built from the script arguments (context,
		/// expression, optional variable name).
		/// </summary>
		public bool	All(params object[] args_)
		{
			return _list.AllWhere(buildPredicate(args_));
		}

		private static MethodInfo	_ScriptMethod_Slice_info_;
		private ScriptFunction	_ScriptMethod_Slice;
		private ScriptFunction	ScriptMethod_Slice
		{
			get
			{
				_ScriptMethod_Slice_info_ = _ScriptMethod_Slice_info_ ?? MemberReferenceExtensions.GetMethod<Func<int, int, IList>>(GetType(), "Slice", SCRIPT_METHOD_FLAGS);
				_ScriptMethod_Slice = _ScriptMethod_Slice ?? ScriptFunction.Create(this, _ScriptMethod_Slice_info_, _ScriptMethod_Slice_default_params_, true, false);

				return _ScriptMethod_Slice;
			}
		}
		/// <summary>
		/// Both ends are inclusive, and negative ends are shifted once by Count. When to_ is below
		/// from_, the result runs backwards. With Count 5, Slice(1, 3) gives items 1, 2, 3, and
		/// Slice(-1, 0) becomes from 4, to 0, giving 4, 3, 2, 1, 0.
		/// </summary>
		public IList Slice(int from_ = 0, int to_ = int.MaxValue)
		{
			if (_list.Count == 0) return EMPTY;

			if (from_ < 0) from_ += _list.Count;
			if (to_ < 0) to_ += _list.Count;

			// The direction is +1 for ascending, -1 for descending, and 0 when both ends are
			// equal. Equal ends take the descending branch, and then every copied index is from_.
			// For example, Slice(2, 2) gives just item 2.
			int	dir = 0;

			if (to_ > from_) dir = 1;
			else if (to_ < from_) dir = -1;
			else if (to_ < 0 || to_ >= _list.Count) return EMPTY;

			// An ascending range that lies wholly outside the list is empty. Otherwise it is
			// clipped to [0, Count - 1]. With Count 5, Slice(-7, 9) becomes from -2, which is
			// raised to 0, and to 9, which is lowered to 4.
			if (dir == 1)
			{
				if (to_ < 0 || from_ >= _list.Count) return EMPTY;

				to_ = System.Math.Min(_list.Count - 1, to_);
				from_ = System.Math.Max(0, from_);
			}
			else
			{
				if (from_ < 0 || to_ >= _list.Count) return EMPTY;

				from_ = System.Math.Min(_list.Count - 1, from_);
				to_ = System.Math.Max(0, to_);
			}

			// A forward slice that covers the whole list returns the wrapped list itself rather
			// than a copy. A reversed full slice is still copied.
			int	size = System.Math.Abs(to_ - from_) + 1;
			
			if (size == _list.Count && dir >= 0) return _list;
			
			var	slice = new object[size];

			for (int i = 0; i < size; ++i)
			{
				int	index = from_ + i * dir;

				slice[i] = _list[index];
			}

			return slice;
		}

		private static MethodInfo	_ScriptMethod_Reverse_info_;
		private ScriptFunction	_ScriptMethod_Reverse;
		private ScriptFunction	ScriptMethod_Reverse
		{
			get
			{
				_ScriptMethod_Reverse_info_ = _ScriptMethod_Reverse_info_ ?? MemberReferenceExtensions.GetMethod<Func<IList>>(GetType(), "Reverse", SCRIPT_METHOD_FLAGS);
				_ScriptMethod_Reverse = _ScriptMethod_Reverse ?? ScriptFunction.Create(this, _ScriptMethod_Reverse_info_, true, false);

				return _ScriptMethod_Reverse;
			}
		}
		/// <summary>
		/// Always builds a new array, even for an empty list, unlike Slice's reversed path, which
		/// returns EMPTY when the list is empty.
		/// </summary>
		public IList		Reverse()
		{
			var	reversed = new object[_list.Count];

			for (int i = 0; i < _list.Count; ++i)
				reversed[i] = _list[_list.Count - 1 - i];
			
			return reversed;
		}

		private static MethodInfo	_ScriptMethod_Skip_info_;
		private ScriptFunction	_ScriptMethod_Skip;
		private ScriptFunction	ScriptMethod_Skip
		{
			get
			{
				_ScriptMethod_Skip_info_ = _ScriptMethod_Skip_info_ ?? MemberReferenceExtensions.GetMethod<Func<int, IList>>(GetType(), "Skip", SCRIPT_METHOD_FLAGS);
				_ScriptMethod_Skip = _ScriptMethod_Skip ?? ScriptFunction.Create(this, _ScriptMethod_Skip_info_, true, false);

				return _ScriptMethod_Skip;
			}
		}
		/// <summary>
		/// Negative counts act as 0, and Slice(0, int.MaxValue) then returns the wrapped list
		/// itself. Skip(2) on five items gives items 2 to 4.
		/// </summary>
		public IList		Skip(int count_)
		{
			return Slice(System.Math.Max(0, count_), int.MaxValue);
		}

		private static MethodInfo	_ScriptMethod_Take_info_;
		private ScriptFunction	_ScriptMethod_Take;
		private ScriptFunction	ScriptMethod_Take
		{
			get
			{
				_ScriptMethod_Take_info_ = _ScriptMethod_Take_info_ ?? MemberReferenceExtensions.GetMethod<Func<int, IList>>(GetType(), "Take", SCRIPT_METHOD_FLAGS);
				_ScriptMethod_Take = _ScriptMethod_Take ?? ScriptFunction.Create(this, _ScriptMethod_Take_info_, true, false);

				return _ScriptMethod_Take;
			}
		}
		/// <summary>
		/// Slice's end is inclusive, so the call uses count_ - 1. Take(3) gives Slice(0, 2), which
		/// is three items. Counts of 0 or less give EMPTY.
		/// </summary>
		public IList		Take(int count_)
		{
			return count_ > 0 ? Slice(0, count_ - 1) : EMPTY;
		}

		private static MethodInfo	_ScriptMethod_Join_info_;
		private ScriptFunction	_ScriptMethod_Join;
		private ScriptFunction	ScriptMethod_Join
		{
			get
			{
				_ScriptMethod_Join_info_ = _ScriptMethod_Join_info_ ?? MemberReferenceExtensions.GetMethod<Func<object, object>>(GetType(), "Join", SCRIPT_METHOD_FLAGS);
				_ScriptMethod_Join = _ScriptMethod_Join ?? ScriptFunction.Create(this, _ScriptMethod_Join_info_, true, false);

				return _ScriptMethod_Join;
			}
		}
		/// <summary>
		/// Folds with ScriptFunctions.Add, adding the separator to each later item before adding
		/// that to the running result. For [a, b, c] this is (a + (s + b)) + (s + c). A one-item
		/// list returns its item unchanged.
		/// </summary>
		public object	Join(object separator_)
		{
			if (_list.Count == 0) return EMPTY;

			object	res = _list[0];

			for (int i = 1; i < _list.Count; ++i)
				res = ScriptFunctions.Add(res, ScriptFunctions.Add(separator_, _list[i]));

			return res;
		}

		private static MethodInfo	_ScriptMethod_Clamp_info_;
		private ScriptFunction	_ScriptMethod_Clamp;
		private ScriptFunction	ScriptMethod_Clamp
		{
			get
			{
				_ScriptMethod_Clamp_info_ = _ScriptMethod_Clamp_info_ ?? MemberReferenceExtensions.GetMethod<Func<object, object>>(GetType(), "Clamp", SCRIPT_METHOD_FLAGS);
				_ScriptMethod_Clamp = _ScriptMethod_Clamp ?? ScriptFunction.Create(this, _ScriptMethod_Clamp_info_, true, false);

				return _ScriptMethod_Clamp;
			}
		}
		/// <summary>
		/// Converts the key to int and pins it into [0, Count - 1]. With Count 4, Clamp(-3) returns
		/// item 0 and Clamp(10) returns item 3.
		/// </summary>
		public object		Clamp(object key_)
		{
			if (_list.Count == 0) throw new InvalidOperationException("Calling Clamp on an empty list.");

			int	key = key_.CastToType<int>();

			if (key < 0) key = 0;
			else if (key >= _list.Count) key = _list.Count - 1;

			return _list[key];
		}

		private static MethodInfo	_ScriptMethod_Aggregate_info_;
		private ScriptFunction	_ScriptMethod_Aggregate;
		private ScriptFunction	ScriptMethod_Aggregate
		{
			get
			{
				_ScriptMethod_Aggregate_info_ = _ScriptMethod_Aggregate_info_ ?? MemberReferenceExtensions.GetMethod<Func<IScriptInspectable, Expression[], object>>(GetType(), "Aggregate", SCRIPT_METHOD_FLAGS);
				_ScriptMethod_Aggregate = _ScriptMethod_Aggregate ?? ScriptFunction.Create(this, _ScriptMethod_Aggregate_info_, false, false);

				return _ScriptMethod_Aggregate;
			}
		}
		/// <summary>
		/// With one expression, performs a left fold in which "a" is the running result and "b" the
		/// next item, starting from item 0. For [1, 2, 3] with a+b, this gives (1+2)+3 = 6. With
		/// two or three expressions, groups the items into a dictionary instead.
		/// </summary>
		public object		Aggregate(IScriptInspectable context_, params Expression[] expressions_)
		{
			if (_list.Count == 0)
				throw new InvalidOperationException("_list.Count == 0");

			if (expressions_.Length < 1 || expressions_.Length > 3)
				throw new ArgumentException("You must provide between 1 and 3 additional expressions.");

			if (expressions_.Length == 1)
			{
				Expression	aggExp = expressions_[0];
				object		res = _list[0];
				Context		ctx = new Context(context_);

				for (int i = 1; i < _list.Count; ++i)
				{
					ctx.Set("a", res);
					ctx.Set("b", _list[i]);

					res = aggExp.Evaluate(ctx);
				}

				return res;
			}
			else
			{
				// Each item is bound to "_", and expression 0 gives its key and expression 1 its
				// value. The optional expression 2 combines an existing value with a new one
				// through "a" and "b". Without it, values are merged with ScriptFunctions.Add.
				Expression	keyExp = expressions_[0];
				Expression	valueExp = expressions_.GetOrDefault(1);
				Expression	aggExp = expressions_.GetOrDefault(2);
				Func<object, object, object>	aggFunc = ScriptFunctions.Add;

				if (aggExp != null)
				{
					Context	aggCtx = new Context(context_);

					aggFunc = (a, b) =>
					{
						aggCtx.Set("a", a);
						aggCtx.Set("b", b);

						return aggExp.Evaluate(aggCtx);
					};
				}
				
				var	map = new Dictionary<object, object>(_list.Count);
				Context	mainCtx = new Context(context_);

				for (int i = 0; i < _list.Count; ++i)
				{
					mainCtx.Set("_", _list[i]);

					object	key = keyExp.EvaluateAs<object>(mainCtx);

					// Items whose key evaluates to null are left out of the result map.
					if (key == null) continue;

					object	value = valueExp.Evaluate(mainCtx);

					// The first value for a key is stored as it is. Later values are folded into
					// it, so keys x, x, y with values 1, 2, 5 and the default Add give {x: 3, y:
					// 5}.
					if (map.TryGetValue(key, out object accu))
						map[key] = aggFunc(accu, value);
					else
						map[key] = value;
				}

				return map;
			}
		}
		
		/// <summary>
		/// Integer keys are shifted once by Count, so -1 reads the last item. Any other
		/// out-of-range index is passed straight to the list's indexer. Non-integer keys are tried
		/// on the lone element, and otherwise throw.
		/// </summary>
		public object	Get(object key_)
		{
			if (key_.TryCastToType<int>(out int key))
			{
				if (key < 0) key += _list.Count;

				return _list[key];
			}

			if (DEFAULT_FIRST_LIST_ELEMENT && _list.Count == 1)
			{
				IScriptInspectable	inspected = _list[0].AsScriptInspectable();

				if (inspected != null)
					return inspected.ScriptGet(key_);
			}

			throw new InvalidOperationException("Could not index IList with " + key_);
		}

		/// <summary>
		/// Uses the same key handling as Get, but answers with a range check instead of reading,
		/// and returns false where Get would throw.
		/// </summary>
		public bool		IsSet(object key_)
		{
			if (key_.TryCastToType<int>(out int key))
			{
				if (key < 0) key += _list.Count;

				return key >= 0 && key < _list.Count;
			}

			if (DEFAULT_FIRST_LIST_ELEMENT && _list.Count == 1)
			{
				IScriptInspectable	inspected = _list[0].AsScriptInspectable();

				if (inspected != null)
					return inspected.ScriptIsSet(key_);
			}

			return false;
		}

		/// <summary>
		/// An integer key that is out of range does not reach the single-element fallback, because
		/// of the else-if. It ends with false and a null result.
		/// </summary>
		public bool		TryGet(object key_, out object result_)
		{
			if (key_.TryCastToType<int>(out int key))
			{
				if (key < 0) key += _list.Count;

				if (key >= 0 && key < _list.Count)
				{
					result_ = _list[key];
					return true;
				}
			}
			else if (DEFAULT_FIRST_LIST_ELEMENT && _list.Count == 1)
			{
				IScriptInspectable	inspected = _list[0].AsScriptInspectable();

				if (inspected != null)
					return inspected.ScriptTryGet(key_, out result_);
			}

			result_ = null;

			return false;
		}

		private static MethodInfo	_ScriptMethod_IndexOf_info_;
		private ScriptFunction	_ScriptMethod_IndexOf;
		private ScriptFunction	ScriptMethod_IndexOf
		{
			get
			{
				_ScriptMethod_IndexOf_info_ = _ScriptMethod_IndexOf_info_ ?? MemberReferenceExtensions.GetMethod<Func<object, int>>(GetType(), "IndexOf", SCRIPT_METHOD_FLAGS);
				_ScriptMethod_IndexOf = _ScriptMethod_IndexOf ?? ScriptFunction.Create(this, _ScriptMethod_IndexOf_info_, true, false);

				return _ScriptMethod_IndexOf;
			}
		}
		public int		IndexOf(object value_)
		{
			return _list.IndexOf(value_);
		}

		#region IScriptInspectable implementation

		/// <summary>
		/// Member names are matched before indexing, so a string key such as "count" never reaches
		/// Get or the single-element forwarding. A null key has no string form, so it goes to Get.
		/// </summary>
		public object	ScriptGet(object key_)
		{
			switch (key_?.ToString())
			{
				case "aggregate":	return ScriptMethod_Aggregate;
				case "all":			return ScriptMethod_All;
				case "any":			return Any;
				case "clamp":		return ScriptMethod_Clamp;
				case "count":		return Count;
				case "first":		return First;
				case "index_of":	return ScriptMethod_IndexOf;
				case "join":		return ScriptMethod_Join;
				case "last":		return Last;
				case "max":			return Max;
				case "min":			return Min;
				case "none":		return None;
				case "reverse":		return ScriptMethod_Reverse;
				case "skip":		return ScriptMethod_Skip;
				case "slice":		return ScriptMethod_Slice;
				case "sum":			return Sum;
				case "take":		return ScriptMethod_Take;

				default:			return Get(key_);
			}
		}

		/// <summary>
		/// Reports every member name that ScriptGet serves as set. Other keys get IsSet's index or
		/// element check.
		/// </summary>
		public bool	ScriptIsSet(object key_)
		{
			switch (key_?.ToString())
			{
				case "aggregate":	return true;
				case "all":			return true;
				case "any":			return true;
				case "clamp":		return true;
				case "count":		return true;
				case "first":		return true;
				case "index_of":	return true;
				case "join":		return true;
				case "last":		return true;
				case "max":			return true;
				case "min":			return true;
				case "none":		return true;
				case "reverse":		return true;
				case "skip":		return true;
				case "slice":		return true;
				case "sum":			return true;
				case "take":		return true;

				default:			return IsSet(key_);
			}
		}

		public bool	ScriptTryGet(object key_, out object result_)
		{
			switch (key_?.ToString())
			{
				case "aggregate":	result_ = ScriptMethod_Aggregate; return true;
				case "all":			result_ = ScriptMethod_All; return true;
				case "any":			result_ = Any; return true;
				case "clamp":		result_ = ScriptMethod_Clamp; return true;
				case "count":		result_ = Count; return true;
				case "first":		result_ = First; return true;
				case "index_of":	result_ = ScriptMethod_IndexOf; return true;
				case "join":		result_ = ScriptMethod_Join; return true;
				case "last":		result_ = Last; return true;
				case "max":			result_ = Max; return true;
				case "min":			result_ = Min; return true;
				case "none":		result_ = None; return true;
				case "reverse":		result_ = ScriptMethod_Reverse; return true;
				case "skip":		result_ = ScriptMethod_Skip; return true;
				case "slice":		result_ = ScriptMethod_Slice; return true;
				case "sum":			result_ = Sum; return true;
				case "take":		result_ = ScriptMethod_Take; return true;

				default:			return TryGet(key_, out result_);
			}
		}

		#endregion
	}

	/// <summary>
	/// Exposes the key and value of one DictionaryEntry. The constructor unboxes its argument, so
	/// anything that is not a DictionaryEntry throws InvalidCastException.
	/// </summary>
	public struct DictionaryEntryInspector : IScriptInspectable
	{
		private DictionaryEntry	_entry;

		public DictionaryEntryInspector(object entry_)
		{
			_entry = (DictionaryEntry)entry_;
		}

		public object	Key			{ get { return _entry.Key; } }
		public object	Value			{ get { return _entry.Value; } }

		#region IScriptInspectable implementation

		public object	ScriptGet(object key_)
		{
			switch (key_?.ToString())
			{
				case "key":		return Key;
				case "value":	return Value;

				// Unknown names throw here, while ScriptTryGet returns false for the same keys.
				default:		throw new ArgumentException(key_?.ToString() ?? "<null>");

			}
		}

		public bool	ScriptIsSet(object key_)
		{
			switch (key_?.ToString())
			{
				case "key":		return true;
				case "value":	return true;

				default:		return false;
			}
		}

		public bool	ScriptTryGet(object key_, out object result_)
		{
			switch (key_?.ToString())
			{
				case "key":		result_ = Key; return true;
				case "value":	result_ = Value; return true;

				default:		result_ = null; return false;
			}
		}

		#endregion
	}

	/// <summary>
	/// Exposes an IDictionary to scripts, with converted key lookup and an optional fallback key
	/// used when a lookup misses.
	/// </summary>
	public class IDictionaryInspector : IScriptInspectable
	{
		IDictionary	_dictionary;
		Type		_keyType;
		/// <summary>
		/// The fallback key, already converted to _keyType. It stays null when no default is given.
		/// </summary>
		object		_defaultKey;

		public IDictionaryInspector(object dictionary_, object defaultKey_ = null)
		{
			_dictionary = (IDictionary)dictionary_;

			// A key type is recorded only when the concrete type is exactly Dictionary<,>.
			// Subclasses, other IDictionary types, and object keys leave it null, and such keys
			// are unwrapped instead of converted.
			if (_dictionary.GetType().IsGenericType
				&& _dictionary.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>))
				_keyType = _dictionary.GetType().GetGenericArguments()[0];
			else
				_keyType = null;

			if (_keyType == typeof(object)) _keyType = null;

			if (defaultKey_ != null)
				_defaultKey = _keyType != null ? Extensions.CastToType(defaultKey_, _keyType) : defaultKey_;
		}

		/// <summary>
		/// Keys and Values return object arrays. Entries copies each DictionaryEntry into a new
		/// array, in enumeration order.
		/// </summary>
		public object[]		Keys { get { return _dictionary.Keys.CastAsArray<object>(); } }
		public object[]		Values { get { return _dictionary.Values.CastAsArray<object>(); } }
		public DictionaryEntry[]	Entries {
			get {
				var	res = new List<DictionaryEntry>(_dictionary.Count);

				foreach (DictionaryEntry item in _dictionary)
					res.Add(item);

				return res.ToArray();
			}
		}
		public int			Count { get { return _dictionary.Count; } }
		public bool			Any { get { return _dictionary.Count > 0; } }
		/// <summary>
		/// The key is converted or unwrapped first. A null or missing key falls back to the default
		/// key if the dictionary holds it, so a miss on "x" with default "other" returns the value
		/// under "other". If neither is found, it throws.
		/// </summary>
		public object		Get(object key_)
		{
			if (_keyType != null)
				key_ = key_.CastToType(_keyType);
			else
				key_ = key_.UnwrapGettable();

			if (key_ == null || !_dictionary.Contains(key_))
			{
				if (_defaultKey == null || !_dictionary.Contains(_defaultKey))
					throw new InvalidOperationException("Key: " + key_ + " not found!");
				
				key_ = _defaultKey;
			}

			return _dictionary[key_];
		}
		/// <summary>
		/// True for any convertible key whenever the default key is present, since Get would then
		/// fall back to it. A key that fails conversion is false even when a default exists.
		/// </summary>
		public bool			IsSet(object key_)
		{
			if (_keyType != null)
				{
					if (!key_.TryCastToType(_keyType, out key_))
						return false;
				}
				else
				{
					key_ = key_.UnwrapGettable();
				}

				return (key_ != null && _dictionary.Contains(key_))
					|| (_defaultKey != null && _dictionary.Contains(_defaultKey));
		}

		/// <summary>
		/// Mirrors Get without throwing: a direct hit first, then the default key, then false with
		/// a null result. A failed conversion returns false before the default is tried.
		/// </summary>
		public bool			TryGet(object key_, out object result_)
		{
			if (_keyType != null)
			{
				if (!key_.TryCastToType(_keyType, out key_))
				{
					result_ = null;
					return false;
				}
			}
			else
			{
				key_ = key_.UnwrapGettable();
			}

			if ((key_ != null) && _dictionary.Contains(key_))
			{
				result_ = _dictionary[key_];
				return true;
			}

			if ((_defaultKey != null) && _dictionary.Contains(_defaultKey))
			{
				result_ = _dictionary[_defaultKey];
				return true;
			}

			result_ = null;
			return false;
		}

		#region IScriptInspectable implementation

		/// <summary>
		/// The names any, count, entries, keys and values take priority, so dictionary entries
		/// stored under those string keys can only be reached through Get or TryGet.
		/// </summary>
		public object	ScriptGet(object key_)
		{
			switch (key_?.ToString())
			{
				case "any":		return Any;
				case "count":	return Count;
				case "entries":	return Entries;
				case "keys":	return Keys;
				case "values":	return Values;

				default:		return Get(key_);

			}
		}

		public bool	ScriptIsSet(object key_)
		{
			switch (key_?.ToString())
			{
				case "any":		return true;
				case "count":	return true;
				case "entries":	return true;
				case "keys":	return true;
				case "values":	return true;

				default:		return IsSet(key_);
			}
		}

		public bool	ScriptTryGet(object key_, out object result_)
		{
			switch (key_?.ToString())
			{
				case "any":		result_ = Any; return true;
				case "count":	result_ = Count; return true;
				case "entries":	result_ = Entries; return true;
				case "keys":	result_ = Keys; return true;
				case "values":	result_ = Values; return true;

				default:		return TryGet(key_, out result_);
			}
		}

		#endregion
	}
}
