using System;
using System.Collections.Generic;
using System.Text;
using EVVONEX.Core;
using EVVONEX.Unity;
using UnityEngine;

/// <summary>
/// Loaded assets by name. With reference counting each listener that loads an asset holds it until it calls
/// ReleaseReferences; an asset nobody holds goes to the least-recently-used list, which Flush empties oldest
/// first. Without reference counting every asset is on that list at once.
/// </summary>
public class AssetCache
{
	class Entry
	{
		public object Asset;
		public readonly HashSet<object> Holders = new HashSet<object>();
		public readonly List<Action<object>> Waiting = new List<Action<object>>();
		public bool Loaded;
	}

	readonly bool _refCounting;
	readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();
	readonly List<string> _lru = new List<string>();

	public string DebugName = "AssetCache";

	public AssetCache(bool useRefCounting_)
	{
		_refCounting = useRefCounting_;
	}

	public int Count { get { return _entries.Count; } }
	public int LRUCount { get { return _lru.Count; } }

	public void LoadAsset<T>(string name, object listener, Action<T> callback) where T : class
	{
		LoadAsset<T>(name, listener, (n, a) => callback.SafeInvoke(a));
	}

	/// <summary>The asset, from the cache or loaded once for every listener asking meanwhile; the listener holds it.</summary>
	public virtual void LoadAsset<T>(string name, object listener, Action<string, T> callback = null) where T : class
	{
		Entry entry;
		if (!_entries.TryGetValue(name, out entry)) _entries[name] = entry = new Entry();
		Hold(name, entry, listener);
		if (entry.Loaded)
		{
			callback.SafeInvoke(name, entry.Asset as T);
			return;
		}
		entry.Waiting.Add(a => callback.SafeInvoke(name, a as T));
		if (entry.Waiting.Count > 1) return;
		AssetManager.RequestAsset<T>(name, r => {
			entry.Asset = r.asset;
			entry.Loaded = true;
			var waiting = entry.Waiting.ToArray();
			entry.Waiting.Clear();
			foreach (var w in waiting) w(entry.Asset);
		});
	}

	/// <summary>An asset loaded elsewhere, put in the cache unheld.</summary>
	public virtual void AddAsset<T>(string name, T asset)
	{
		Entry entry;
		if (!_entries.TryGetValue(name, out entry)) _entries[name] = entry = new Entry();
		entry.Asset = asset;
		entry.Loaded = true;
		if (entry.Holders.Count == 0) Touch(name);
	}

	void Hold(string name_, Entry entry_, object listener_)
	{
		if (_refCounting && listener_ != null)
		{
			entry_.Holders.Add(listener_);
			_lru.Remove(name_);
		}
		else Touch(name_);
	}

	void Touch(string name_)
	{
		_lru.Remove(name_);
		_lru.Add(name_);
	}

	/// <summary>Drops every hold of the listener.</summary>
	public void ReleaseReferences(object listener_)
	{
		foreach (var kv in _entries)
			if (kv.Value.Holders.Remove(listener_) && kv.Value.Holders.Count == 0) Touch(kv.Key);
	}

	public void ForceReleaseAllReferences(bool flush_)
	{
		foreach (var kv in _entries)
			if (kv.Value.Holders.Count > 0)
			{
				kv.Value.Holders.Clear();
				Touch(kv.Key);
			}
		if (flush_) Flush();
	}

	/// <summary>Forgets unheld assets, oldest first, until only maxLRUToKeep_ remain; true if any went.</summary>
	public bool Flush(int maxLRUToKeep_ = 0)
	{
		bool flushed = false;
		while (_lru.Count > Math.Max(0, maxLRUToKeep_))
		{
			var name = _lru[0];
			_lru.RemoveAt(0);
			Entry entry;
			if (_entries.TryGetValue(name, out entry) && entry.Waiting.Count == 0) _entries.Remove(name);
			flushed = true;
		}
		return flushed;
	}

	/// <summary>Removes one asset whether held or not.</summary>
	public void Flush(string name_)
	{
		_entries.Remove(name_);
		_lru.Remove(name_);
	}

	public string DebugDump(bool verbose_)
	{
		var sb = new StringBuilder();
		sb.Append(DebugName).Append(": ").Append(Count).Append(" assets, ").Append(LRUCount).Append(" unheld");
		if (verbose_)
			foreach (var kv in _entries) sb.Append("\n  ").Append(kv.Key).Append(" held by ").Append(kv.Value.Holders.Count);
		Debug.Log(sb.ToString());
		return sb.ToString();
	}
}
