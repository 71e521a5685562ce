/*
 * Removes one mail message from a list. Execute picks the list from @from, or from the player's
 * internal mail, and removes the message that @message evaluates to.
 */
using System.Collections;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Mail;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "remove_internal_mail". Takes a mail out of a mail list, by default the
    /// "internal_mail" value of the context's "player".
    /// </summary>
    [ProtoName("remove_internal_mail")]
    public class RemoveInternalMailEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@from", Parse.As.Type)]
        public Expression From;

        [ProtoSchema("@message", Parse.As.Type)]
        public Expression Message;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (From != null) serializer_.SerializeMember("From", From);
            if (Message != null) serializer_.SerializeMember("Message", Message);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "From": From = (Expression)value_; break;
                case "Message": Message = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // @from wins whenever it yields a list; only a null result falls back to the path
            // player → internal_mail. If both are null, the Remove call throws
            // NullReferenceException.
            var mail = From.EvaluateAs<IList>(context_) ?? context_.ScriptInspect<IList>("player", "internal_mail");
            // IList.Remove drops the first element equal to the message and leaves the list
            // unchanged when none matches, so removing an absent mail does nothing and raises no
            // error.
            mail.Remove(Message.EvaluateAs<MailMessage>(context_));
        }
    }
}
