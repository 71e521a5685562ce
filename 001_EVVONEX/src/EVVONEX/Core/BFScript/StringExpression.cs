/*
 * Builds a string by evaluating argument expressions and applying them to a literal format.
 * Evaluation first requires a non-null context. It then evaluates every argument in the context
 * and passes the resulting values to Fmt with the format's value. Failures in either step go into
 * the optional error list and make the call return false with a null result. Serialization stores
 * the format and the arguments by member name.
 */
namespace EVVONEX.Core.BFScript
{
    using System.Collections.Generic;
    using Serialization;
    
    public class StringExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        LiteralExpression _format;
        Expression[] _args;

        public StringExpression() { }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            // Without a context the arguments cannot be evaluated, so the call stops here, and it
            // adds an error only when a list was supplied.
            if (context_ == null)
            {
                if (errors_ != null) errors_.AddFormat("Attempting to evaluate expression: {0} with a null context.", this);
                result_ = null;
                return false;
            }

            object[] args;
            // If argument evaluation fails, the format is never applied and the call falls through
            // to return false.
            if (_args.TryEvaluate(context_, out args, errors_))
            {
                // The format's value is cast to string, and any exception from the cast or from
                // formatting is caught and its messages are added to the error list.
                try { result_ = ((string)_format.Value).Fmt(args); return true; }
                catch (System.Exception ex) { if (errors_ != null) errors_.Add(ex.GetMessages()); }
            }
            result_ = null;
            return false;
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (_format != null) serializer_.SerializeMember("_format", _format);
            if (_args != null) serializer_.SerializeMember("_args", _args);
        }

        /// <summary>
        /// A format or argument array that was null at save time is never sent here and stays null.
        /// </summary>
        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_format":
                    _format = (LiteralExpression)value_;
                    break;
                case "_args":
                    _args = (Expression[])value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
    }
}
