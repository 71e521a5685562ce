/*
 * Defines a script lambda whose evaluation yields an invokable value instead of running its body.
 * Evaluation packages the body, the named argument expressions and the current context into an
 * InvokableExpression. The serialization members save and restore the body and arguments by member
 * name, and pass everything else to the base expression.
 */
namespace EVVONEX.Core.BFScript
{
    using System.Collections.Generic;
    using Serialization;

    public class LambdaExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        Dictionary<string, Expression> _args;
        Expression _body;

        public LambdaExpression() { }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            // The body is not evaluated here and no error is ever added, so evaluation always
            // succeeds, even when the body or arguments are null.
            result_ = new InvokableExpression(_body, _args, context_);
            return true;
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        /// <summary>
        /// Members that are null are skipped, so a deserialized lambda may never receive them and
        /// keeps them null.
        /// </summary>
        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (_args != null) serializer_.SerializeMember("_args", _args);
            if (_body != null) serializer_.SerializeMember("_body", _body);
        }

        /// <summary>
        /// Each call sets one member by name; any name not handled here goes to the base class.
        /// </summary>
        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_args":
                    _args = (Dictionary<string, Expression>)value_;
                    break;
                case "_body":
                    _body = (Expression)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
    }
}
