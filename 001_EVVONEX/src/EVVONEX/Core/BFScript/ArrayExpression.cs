/*
 * An array literal in the script language. TryEvaluate evaluates the item expressions into one
 * object[], and on failure reports false with a null result. Serialize writes _items only when it
 * is set, and Deserialize reads it back, handing any other member to the base expression.
 */
namespace EVVONEX.Core.BFScript
{
    using System.Collections.Generic;
    using Serialization;

    /// <summary>
    /// [a, b, ...]: the items evaluated into an object[].
    /// </summary>
    public class ArrayExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        Expression[] _items;

        public ArrayExpression() { }

        public ArrayExpression(params Expression[] items_)
        {
            _items = items_;
        }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            object[] items;
            var ok = _items.TryEvaluate(context_, out items, errors_);
            // Partial results are never returned: a failure leaves result_ null.
            result_ = ok ? items : null;
            return ok;
        }

        public override string ToString()
        {
            // The cast makes string.Join use its object overload, so each item's ToString is used.
            // E.g. items 1 and 2 give "[1, 2]", and no items give "[]".
            return "[" + (_items == null ? "" : string.Join(", ", (object[])_items)) + "]";
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // A null item list is not written, so an instance read back from the data keeps _items
            // null.
            if (_items != null) serializer_.SerializeMember("_items", _items);
        }

        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_items":
                    // The value is cast straight to Expression[]; data of any other type throws
                    // InvalidCastException here.
                    _items = (Expression[])value_;
                    break;
                default:
                    // Unknown members go to the base class, which owns the members written by
                    // base.Serialize.
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
    }
}
