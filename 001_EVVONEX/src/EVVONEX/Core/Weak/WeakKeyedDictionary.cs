/*
 * Maps keys to values without keeping the keys alive. The ConditionalWeakTable ties each value to
 * the exact key object, while hash buckets of weak references let Find locate that stored object
 * from any equal key. Lookups and GetOrCreate go through Find, and enumeration gathers a snapshot
 * of the live pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EVVONEX.Core.Weak
{
	/// <summary>
	/// A dictionary whose keys are held weakly and matched by equality: an entry lives as long
	/// as the key object it was created with (a value referring to its own key does not count).
	/// </summary>
	public class WeakKeyedDictionary<K, V> : IEnumerable<KeyValuePair<K, V>> where K : class where V : class {
		private readonly ConditionalWeakTable<K, V> _values = new ConditionalWeakTable<K, V>();
		private readonly Dictionary<int, List<WeakReference>> _keys = new Dictionary<int, List<WeakReference>>();

		private K Find(K key_) {
			List<WeakReference> bucket;
			if (key_ != null && _keys.TryGetValue(key_.GetHashCode(), out bucket)) {
				// Dead references are pruned only in the bucket being searched.
				bucket.RemoveAll(w => !w.IsAlive);
				foreach (var w in bucket) {
					var k = w.Target as K;
					if (k != null && k.Equals(key_)) {
						return k;
					}
				}
			}
			return null;
		}

		public V GetOrCreate(K key_, Func<K, V> create_) {
			V value;
			var k = Find(key_);
			if (k != null && _values.TryGetValue(k, out value)) {
				return value;
			}
			// create_ runs only on a miss. The new entry is stored under key_ itself, so it
			// survives only while that object does.
			value = create_(key_);
			List<WeakReference> bucket;
			if (!_keys.TryGetValue(key_.GetHashCode(), out bucket)) {
				_keys[key_.GetHashCode()] = bucket = new List<WeakReference>();
			}
			bucket.Add(new WeakReference(key_));
			_values.Add(key_, value);
			return value;
		}

		public V GetOrDefault(K key_, V default_ = null) {
			V value;
			var k = Find(key_);
			return k != null && _values.TryGetValue(k, out value) ? value : default_;
		}

		public IEnumerator<KeyValuePair<K, V>> GetEnumerator() {
			// Built in full before returning, so changes during enumeration do not disturb it.
			// Keys already collected are skipped.
			var live = new List<KeyValuePair<K, V>>();
			foreach (var bucket in _keys.Values) {
				foreach (var w in bucket) {
					V value;
					var k = w.Target as K;
					if (k != null && _values.TryGetValue(k, out value)) {
						live.Add(new KeyValuePair<K, V>(k, value));
					}
				}
			}
			return live.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
