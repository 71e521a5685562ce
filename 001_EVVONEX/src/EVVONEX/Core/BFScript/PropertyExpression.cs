/*
 * Reads a dotted path. The walk starts from the context or, when a target expression is set, from
 * that expression's value. Each dot-separated name is looked up on the current object with
 * ScriptTryGet, and the value found becomes the object for the next name. ToString prints the
 * target in parentheses before the path.
 */
namespace EVVONEX.Core.BFScript
{
    using System.Collections.Generic;
    using Serialization;

    /// <summary>
    /// A dotted property path ("player.guild.name"), read step by step through the script
    /// inspectors, from the context or from the value of a target expression.
    /// </summary>
    public class PropertyExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Null means the walk starts at the context itself.
        /// </summary>
        Expression _target;
        /// <summary>
        /// Split on '.', so "a.b" reads a and then b on its result.
        /// </summary>
        string _path;

        public PropertyExpression() { }

        public PropertyExpression(string path_, Expression target_ = null)
        {
            _path = path_;
            _target = target_;
        }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            result_ = context_;
            // CheckContext runs first in every case, so even a path with a target needs the
            // context to pass. A failing target has recorded its own error, and this clears
            // result_.
            if (!CheckContext(context_, errors_) || (_target != null && !_target.TryEvaluate(context_, out result_, errors_)))
            {
                result_ = null;
                return false;
            }
            foreach (var name in _path.Split('.'))
            {
                // result_ is both the lookup source and the out destination, so each step replaces
                // the current object. For "player.guild.name", name is looked up on the value
                // found for guild.
                if (!result_.ScriptTryGet(name, out result_))
                {
                    // The message names the missing segment as well as the whole expression,
                    // showing which step of the path broke.
                    if (errors_ != null) errors_.AddFormat("Unable to find '{0}' of {1}", name, this);
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            return (_target == null ? "" : "(" + _target + ").") + _path;
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (_target != null) serializer_.SerializeMember("_target", _target);
            if (_path != null) serializer_.SerializeMember("_path", _path);
        }

        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_target":
                    _target = (Expression)value_;
                    break;
                case "_path":
                    _path = (string)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
    }
}
