/*
 * Evaluates the argument expressions first. It then either returns the stored LocalizedString
 * untouched or fills its text with them through string.Format in the locale culture, wrapping the
 * output in a new LocalizedString. ToString prints it as loc("text", args...), and serialization
 * writes the text and the argument expressions by field name.
 */
namespace EVVONEX.Core.BFScript
{
    using System.Collections.Generic;
    using Localization;
    using Serialization;

    /// <summary>
    /// A localized text whose {0}, {1}... are filled with the evaluated arguments, formatted in
    /// the locale's culture. Without arguments the text itself is the result.
    /// </summary>
    public class LocalizedStringExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        LocalizedString _string;
        Expression[] _args;

        public LocalizedStringExpression() { }

        public LocalizedStringExpression(LocalizedString string_, params Expression[] args_)
        {
            _string = string_;
            _args = args_;
        }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            object[] args;
            result_ = null;
            // Any failing argument stops evaluation before formatting, with its error already
            // recorded.
            if (!_args.TryEvaluate(context_, out args, errors_)) return false;
            // With no arguments the text is returned as is, so braces in it are never parsed as
            // placeholders.
            if (args.Length == 0)
            {
                result_ = _string;
                return true;
            }
            // The text "{0} wins" with argument 3 gives "3 wins". A placeholder past the argument
            // count or a stray brace raises FormatException, whose messages become the error, and
            // the method returns false instead of throwing.
            try { result_ = new LocalizedString(string.Format(LocalizedString.LocaleCultureInfo, (string)_string, args)); return true; }
            catch (System.FormatException ex) { if (errors_ != null) errors_.Add(ex.GetMessages()); }
            return false;
        }

        public override string ToString()
        {
            return "loc({0}{1})".Fmt(LiteralExpression.Print((string)_string), _args == null || _args.Length == 0 ? "" : ", " + string.Join(", ", (object[])_args));
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (_string != null) serializer_.SerializeMember("_string", _string);
            if (_args != null) serializer_.SerializeMember("_args", _args);
        }

        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_string":
                    _string = (LocalizedString)value_;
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
