/*
 * Evaluates a key expression and a value expression into a DictionaryEntry and prints them as
 * "key: value". Both children are written through the member serializer under their field names,
 * so Deserialize can restore them by the same names.
 */
namespace EVVONEX.Core.BFScript
{
    using System.Collections;
    using System.Collections.Generic;
    using Serialization;

    /// <summary>
    /// key: value, evaluated into a DictionaryEntry.
    /// </summary>
    public class KeyValueExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        Expression _key;
        Expression _value;

        public KeyValueExpression() { }

        public KeyValueExpression(Expression key_, Expression value_)
        {
            _key = key_;
            _value = value_;
        }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            object key, value = null;
            // The && stops after a failed key, so the value is then never evaluated. In that case
            // value keeps the null it was initialized with, which lets the entry below compile
            // even though the second out call may not run.
            var ok = _key.TryEvaluate(context_, out key, errors_) && _value.TryEvaluate(context_, out value, errors_);
            // On failure the result is null rather than a half-built entry.
            result_ = ok ? (object)new DictionaryEntry(key, value) : null;
            return ok;
        }

        public override string ToString()
        {
            return "{0}: {1}".Fmt(_key, _value);
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // Null children are left out of the stream, and Deserialize then leaves those fields
            // null.
            if (_key != null) serializer_.SerializeMember("_key", _key);
            if (_value != null) serializer_.SerializeMember("_value", _value);
        }

        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_key":
                    _key = (Expression)value_;
                    break;
                case "_value":
                    _value = (Expression)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
    }
}
