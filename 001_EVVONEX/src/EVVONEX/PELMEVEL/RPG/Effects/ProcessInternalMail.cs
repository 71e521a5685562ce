using System.Collections;
using System.Linq;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Mail;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "process_internal_mail". Claims every mail of a mail list (by default the
    /// "internal_mail" value of the context's "player") through the UX, which applies its gifts,
    /// and takes it out of the list.
    /// </summary>
    [ProtoName("process_internal_mail")]
    public class ProcessInternalMail : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@from", Parse.As.Type)]
        public Expression From;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (From != null) serializer_.SerializeMember("From", From);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "From": From = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var mail = From.EvaluateAs<IList>(context_) ?? context_.ScriptInspect<IList>("player", "internal_mail");
            foreach (var message in mail.OfType<MailMessage>().ToList())
            {
                Hammer.Hammer.UX.ProcessMail(message);
                mail.Remove(message);
            }
        }
    }
}
