/*
 * Script effect that evaluates a mail message, hands it to the UX layer for processing, and then
 * announces it. Execute evaluates MessageExpression, which is bound to @message, as a MailMessage.
 * A null result skips both processing and announcing. The ProtoName attribute gives this effect
 * two names, consume_internal_mail and process_mail.
 */
using System;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.Mail;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("consume_internal_mail", "process_mail")]
    public class ConsumeInternalMailEffect : EVVONEX.PELMEVEL.ProtoData.Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@message", Parse.As.Type)]
        public Expression MessageExpression;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            if (MessageExpression != null)
                serializer_.SerializeMember("MessageExpression", MessageExpression);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "MessageExpression":
                    this.MessageExpression = (Expression)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            MailMessage message = MessageExpression.EvaluateAs<MailMessage>(context_);
            if (message != null)
            {
                // Processing comes before the event is published, so listeners of
                // internal_mail_consumed run after the message has been handed over.
                Hammer.Hammer.UX.ProcessMail(message);

                // The dispatcher is optional: without an event_dispatcher in the context, the mail
                // is still processed but no event is sent.
                var eventDispatcher = context_.ScriptGetAs<IEventDispatcher>("event_dispatcher");
                if (eventDispatcher != null)
                    eventDispatcher.Publish(new NamedEvent("internal_mail_consumed"));
            }
        }
    }
}
