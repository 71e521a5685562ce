using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EVVONEX.Core.Math;

namespace EVVONEX.Core {

  /// <summary>
  /// General helpers. The dictionary lookups accept a null receiver and treat it as empty.
  /// </summary>
  public static class HelperExtensions {

    #region Strings and errors
    public static string Fmt(this string format_, params object[] args_) {
      return string.Format(format_, args_);
    }

    public static string Join<T>(this IEnumerable<T> items_, string separator_) {
      return string.Join(separator_, items_);
    }

    public static bool IsNullOrEmpty(this string string_) {
      return string.IsNullOrEmpty(string_);
    }

    public static bool IsNullOrEmpty(this ICollection collection_) {
      return collection_ == null || collection_.Count == 0;
    }

    public static bool EndsWith(string string_, char char_) {
      return string_.Length > 0 && string_[string_.Length - 1] == char_;
    }

    public static void AddFormat(this ICollection<string> list_, string format_, params object[] args_) {
      list_.Add(string.Format(format_, args_));
    }

    /// <summary>
    /// The message of the exception and of each inner exception, one per line.
    /// </summary>
    public static string GetMessages(this Exception exception_) {
      var messages = new List<string>();
      for (var e = exception_; e != null; e = e.InnerException) {
        messages.Add(e.Message);
      }
      return messages.Join("\n");
    }

    /// <summary>
    /// The type as C# declares it: "List&lt;Int32&gt;", "Outer.Inner", "Int32[]"; with
    /// fullName_ the namespaces are included.
    /// </summary>
    public static string DeclarationName(this Type type_, bool fullName_ = false) {
      if (type_.IsArray) {
        return type_.GetElementType().DeclarationName(fullName_) + "[" + new string(',', type_.GetArrayRank() - 1) + "]";
      }
      return DeclarationName(type_, type_.IsGenericType ? type_.GetGenericArguments() : Type.EmptyTypes, fullName_);
    }

    static string DeclarationName(Type type_, Type[] args_, bool fullName_) {
      if (type_.IsGenericParameter) {
        return type_.Name;
      }
      string name = type_.Name;
      int tick = name.IndexOf('`');
      name = tick < 0 ? name : name.Substring(0, tick);
      int own = type_.IsGenericType ? type_.GetGenericTypeDefinition().GetGenericArguments().Length : 0;
      int outer = 0;
      if (type_.IsNested) {
        outer = type_.DeclaringType.IsGenericType ? type_.DeclaringType.GetGenericArguments().Length : 0;
        name = DeclarationName(type_.DeclaringType, args_, fullName_) + "." + name;
      } else if (fullName_ && type_.Namespace != null) {
        name = type_.Namespace + "." + name;
      }
      if (own > outer && args_.Length >= own) {
        name += "<" + args_.Skip(outer).Take(own - outer).Select(a => a.DeclarationName(fullName_)).Join(",") + ">";
      }
      return name;
    }
    #endregion

    #region Delegates
    public static void SafeInvoke(this Action action_) {
      if (action_ != null) {
        action_();
      }
    }

    public static void SafeInvoke<T>(this Action<T> action_, T arg_) {
      if (action_ != null) {
        action_(arg_);
      }
    }

    public static void SafeInvoke<T1, T2>(this Action<T1, T2> action_, T1 arg1_, T2 arg2_) {
      if (action_ != null) {
        action_(arg1_, arg2_);
      }
    }
    #endregion

    #region Collections
    /// <summary>
    /// Inserts before the first node that sorts after the item, so equal items keep insertion
    /// order.
    /// </summary>
    public static LinkedListNode<T> SortedInsert<T>(LinkedList<T> list_, T item_, Comparison<T> comparison_) {
      for (var node = list_.First; node != null; node = node.Next) {
        if (comparison_(item_, node.Value) < 0) {
          return list_.AddBefore(node, item_);
        }
      }
      return list_.AddLast(item_);
    }

    public static Dictionary<string, object> CopyOrNull(this Dictionary<string, object> dictionary_) {
      return dictionary_ == null ? null : new Dictionary<string, object>(dictionary_);
    }

    /// <summary>
    /// Copies every entry of source_ into dictionary_; changed_ counts the keys that were added
    /// or whose value was not EqualTo the new one.
    /// </summary>
    public static IDictionary Merge(this IDictionary dictionary_, IDictionary source_, out int changed_) {
      changed_ = 0;
      foreach (DictionaryEntry entry in source_) {
        object old;
        if (!dictionary_.TryGetValue(entry.Key, out old) || !old.EqualTo(entry.Value)) {
          dictionary_[entry.Key] = entry.Value;
          ++changed_;
        }
      }
      return dictionary_;
    }

    /// <summary>dictionary_ with every entry of source_ copied in.</summary>
    public static Dictionary<string, object> Merge(Dictionary<string, object> dictionary_, Dictionary<string, object> source_) {
      int changed;
      return (Dictionary<string, object>)Merge((IDictionary)dictionary_, source_, out changed);
    }

    /// <summary>
    /// Equals, except that lists compare item by item and dictionaries entry by entry.
    /// </summary>
    public static bool EqualTo(this object a_, object b_) {
      if (ReferenceEquals(a_, b_)) {
        return true;
      }
      if (a_ == null || b_ == null) {
        return false;
      }
      IList listA = a_ as IList, listB = b_ as IList;
      if (listA != null && listB != null) {
        if (listA.Count != listB.Count) {
          return false;
        }
        for (int i = 0; i < listA.Count; ++i) {
          if (!listA[i].EqualTo(listB[i])) {
            return false;
          }
        }
        return true;
      }
      IDictionary dictA = a_ as IDictionary, dictB = b_ as IDictionary;
      if (dictA != null && dictB != null) {
        if (dictA.Count != dictB.Count) {
          return false;
        }
        foreach (DictionaryEntry entry in dictA) {
          object other;
          if (!dictB.TryGetValue(entry.Key, out other) || !entry.Value.EqualTo(other)) {
            return false;
          }
        }
        return true;
      }
      return a_.Equals(b_);
    }

    public static bool TryGetValue(this IDictionary dictionary_, object key_, out object value_) {
      if (dictionary_ != null && key_ != null && dictionary_.Contains(key_)) {
        value_ = dictionary_[key_];
        return true;
      }
      value_ = null;
      return false;
    }

    public static V GetOrDefault<K, V>(this IDictionary<K, V> dictionary_, K key_, V default_ = default(V)) {
      V value;
      return dictionary_ != null && key_ != null && dictionary_.TryGetValue(key_, out value) ? value : default_;
    }

    public static T GetOrDefault<T>(this IList<T> list_, int index_, T default_ = default(T)) {
      return list_ != null && index_ >= 0 && index_ < list_.Count ? list_[index_] : default_;
    }

    /// <summary>
    /// A missing value is created and stored; with a null receiver it is created only.
    /// </summary>
    public static V GetOrCreate<K, V>(this IDictionary<K, V> dictionary_, K key_, Func<K, V> create_) {
      V value;
      if (dictionary_ == null) {
        return create_(key_);
      }
      if (!dictionary_.TryGetValue(key_, out value)) {
        dictionary_[key_] = value = create_(key_);
      }
      return value;
    }

    public static V GetOrCreate<K, V>(this IDictionary<K, V> dictionary_, K key_, Func<V> create_) {
      return dictionary_.GetOrCreate(key_, k => create_());
    }

    public static V GetOrCreate<K, V>(this IDictionary<K, V> dictionary_, K key_) where V : new() {
      return dictionary_.GetOrCreate(key_, k => new V());
    }

    /// <summary>
    /// The value as T: as is when it is a T, converted when both are IConvertible (a JSON long as
    /// an int), otherwise default_.
    /// </summary>
    public static T GetOrDefaultAs<T>(this IDictionary dictionary_, object key_, T default_ = default(T)) {
      object value;
      return dictionary_.TryGetValue(key_, out value) ? As(value, default_) : default_;
    }

    /// <summary>
    /// The value under key_ as T, or default when the key is missing or the value can't be converted.
    /// </summary>
    public static T GetAs<T>(this Dictionary<string, object> dictionary_, string key_) {
      return dictionary_.GetOrDefaultAs<T>(key_);
    }

    static T As<T>(object value_, T default_) {
      try {
        return value_ == null ? default_ : ConvertAs<T>(value_);
      } catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException) {
        return default_;
      }
    }

    static T ConvertAs<T>(object value_) {
      if (value_ is T || value_ == null) {
        return (T) value_;
      }
      var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
      if (value_ is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) {
        return (T) Convert.ChangeType(value_, type, CultureInfo.InvariantCulture);
      }
      if (value_ is EVVONEX.Core.BFScript.Expression) {
        // A declared expression (a proto's params) converts as the value it evaluates to.
        return ConvertAs<T>(EVVONEX.Core.BFScript.ExpressionExtensions.Evaluate((EVVONEX.Core.BFScript.Expression) value_, null));
      }
      T cast;
      if (EVVONEX.Core.BFScript.Extensions.TryCastToType(value_, out cast)) {
        return cast;
      }
      throw new InvalidCastException("Unable to cast " + value_.GetType().DeclarationName() + " to " + typeof(T).DeclarationName());
    }
    #endregion

    #region IList queries
    public static object FirstWhere(this IList list_, Func<object, bool> predicate_) {
      foreach (var item in list_) {
        if (predicate_(item)) {
          return item;
        }
      }
      return null;
    }

    public static T FirstWhere<T>(this IEnumerable<T> items_, Func<T, bool> predicate_) {
      return items_.FirstOrDefault(predicate_);
    }

    public static object LastWhere(this IList list_, Func<object, bool> predicate_) {
      for (int i = list_.Count - 1; i >= 0; --i) {
        if (predicate_(list_[i])) {
          return list_[i];
        }
      }
      return null;
    }

    public static int CountWhere(this IList list_, Func<object, bool> predicate_) {
      return list_.Cast<object>().Count(predicate_);
    }

    public static bool AnyWhere(this IList list_, Func<object, bool> predicate_) {
      return list_.Cast<object>().Any(predicate_);
    }

    public static bool AllWhere(this IList list_, Func<object, bool> predicate_) {
      return list_.Cast<object>().All(predicate_);
    }

    /// <summary>
    /// The item with the smallest key_ (the item itself when key_ is null); null when empty.
    /// </summary>
    public static object Min(this IList list_, Func<object, IComparable> key_) {
      return Extreme(list_, key_, -1);
    }

    public static object Max(this IList list_, Func<object, IComparable> key_) {
      return Extreme(list_, key_, 1);
    }

    static object Extreme(IList list_, Func<object, IComparable> key_, int sign_) {
      object best = null;
      IComparable bestKey = null;
      foreach (var item in list_) {
        var key = key_ != null ? key_(item) : (IComparable) item;
        if (bestKey == null || System.Math.Sign(key.CompareTo(bestKey)) == sign_) {
          best = item;
          bestKey = key;
        }
      }
      return best;
    }

    /// <summary>
    /// Sum of the numbers selected by select_ (the items themselves when null), as a
    /// FixedPointNumber; nulls are skipped.
    /// </summary>
    public static object Sum(this IList list_, Func<object, object> select_) {
      var sum = FixedPointNumber.Zero;
      foreach (var item in list_) {
        var value = select_ != null ? select_(item) : item;
        if (value is FixedPointNumber) {
          sum += (FixedPointNumber) value;
        } else if (value != null) {
          sum += FixedPointNumber.Create(Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }
      }
      return sum;
    }
    #endregion

  }
}
