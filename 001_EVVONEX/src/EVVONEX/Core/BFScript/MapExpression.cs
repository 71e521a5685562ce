/*
 * Builds a map literal at evaluation time. Each key and value expression is evaluated against the
 * context in the stored dictionary's enumeration order, and the results go into a fresh
 * Dictionary<object, object> on every evaluation. A failing entry aborts the whole map.
 */
namespace EVVONEX.Core.BFScript
{
    using System.Collections.Generic;
    using System.Linq;
    using Serialization;

    /// <summary>
    /// {k: v, ...}: keys and values evaluated into a new dictionary; a null key is an error.
    /// </summary>
    public class MapExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Keyed by the Expression objects themselves; null means the empty map {}.
        /// </summary>
        Dictionary<Expression, Expression> _map;

        public MapExpression() { }

        public MapExpression(Dictionary<Expression, Expression> map_)
        {
            _map = map_;
        }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            var map = new Dictionary<object, object>();
            result_ = null;
            if (_map != null)
            {
                foreach (var pair in _map)
                {
                    object key, value;
                    // The value is evaluated only after its key succeeds; the first failure
                    // returns false with result_ still null.
                    if (!pair.Key.TryEvaluate(context_, out key, errors_) || !pair.Value.TryEvaluate(context_, out value, errors_)) return false;
                    // Dictionary<object, object> cannot hold a null key, so this case is reported
                    // as a script error instead of surfacing as an exception.
                    if (key == null)
                    {
                        if (errors_ != null) errors_.AddFormat("Null key {0} in {1}", pair.Key, this);
                        return false;
                    }
                    // Indexer assignment means two keys that evaluate to the same value keep the
                    // value of the entry enumerated later.
                    map[key] = value;
                }
            }
            result_ = map;
            return true;
        }

        public override string ToString()
        {
            return "{" + (_map == null ? "" : _map.Select(pair => pair.Key + ": " + pair.Value).Join(", ")) + "}";
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (_map != null) serializer_.SerializeMember("_map", _map);
        }

        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_map":
                    _map = (Dictionary<Expression, Expression>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
    }
}
