/*
 * Typed lookups on a parsed JSON config: GetValue walks all but the last segment of a dotted key
 * with Find, then converts the leaf through Json.GetValue.
 */
using System.Collections.Generic;
using MiniJSON;

namespace EVVONEX.Config
{
    /// <summary>
    /// Read-only view of a JSON config; keys are dotted paths through nested objects
    /// ("providers.bfguest.serverUrl"). A missing key gives the default.
    /// </summary>
    public class BuildConfig
    {
        private readonly Dictionary<string, object> _data;

        public BuildConfig(Dictionary<string, object> data)
        {
            _data = data;
        }

        public T GetValue<T>(string key, T defaultValue = default(T))
        {
            int dot = key.LastIndexOf('.');
            // For "providers.bfguest.serverUrl" the parent is Find("providers.bfguest") and the
            // leaf key is "serverUrl"; a key with no dot gives dot -1, so the root is the parent
            // and the whole key is the leaf.
            object parent = dot < 0 ? _data : Find(key.Substring(0, dot));
            return Json.GetValue<T>(parent, key.Substring(dot + 1), defaultValue);
        }

        public Dictionary<string, T> GetValueAsDictionary<T>(string key)
        {
            // Null when the path is missing or its value is not exactly a Dictionary<string, T>;
            // parsed JSON objects are Dictionary<string, object>, so any other T gives null.
            return Find(key) as Dictionary<string, T>;
        }

        private object Find(string path)
        {
            object node = _data;
            foreach (var part in path.Split('.'))
            {
                var dict = node as Dictionary<string, object>;
                // A non-object met on the way, or a segment that is absent, ends the walk with
                // null, and GetValue then returns its default.
                if (dict == null || !dict.TryGetValue(part, out node))
                {
                    return null;
                }
            }
            return node;
        }
    }
}
