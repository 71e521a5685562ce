/*
 * Builds a MailMessage from expressions evaluated in the effect's context and appends it to a list
 * when the effect executes. The list is whatever To evaluates to, or the player's internal_mail
 * when To yields null. Both the ID and the sent time come from the simulation clock. The
 * serializer keeps only the expressions that are set, and restores them by member name.
 */
using System.Collections;
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Mail;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "add_internal_mail". Adds a mail made on the device (not sent by the server)
    /// to a mail list, by default the "internal_mail" value of the context's "player".
    /// </summary>
    [ProtoName("add_internal_mail")]
    public class AddInternalMailEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@to", Parse.As.Type)]
        public Expression To;

        [ProtoSchema("@type", Parse.As.Type)]
        public Expression Type;

        [ProtoSchema("@subject", Parse.As.Type)]
        public Expression Subject;

        [ProtoSchema("@body", Parse.As.Type)]
        public Expression Body;

        [ProtoSchema("@gifts", Parse.As.Type)]
        public Expression Gifts;

        [ProtoSchema("@payload", Parse.As.Type)]
        public Expression Payload;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        /// <summary>
        /// Base members go first; unset expressions are not written and come back null after
        /// loading.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (To != null) serializer_.SerializeMember("To", To);
            if (Type != null) serializer_.SerializeMember("Type", Type);
            if (Subject != null) serializer_.SerializeMember("Subject", Subject);
            if (Body != null) serializer_.SerializeMember("Body", Body);
            if (Gifts != null) serializer_.SerializeMember("Gifts", Gifts);
            if (Payload != null) serializer_.SerializeMember("Payload", Payload);
        }

        /// <summary>
        /// Unknown member names are passed to the base effect; each known one must hold an
        /// Expression.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "To": To = (Expression)value_; break;
                case "Type": Type = (Expression)value_; break;
                case "Subject": Subject = (Expression)value_; break;
                case "Body": Body = (Expression)value_; break;
                case "Gifts": Gifts = (Expression)value_; break;
                case "Payload": Payload = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var sim = context_.ScriptGetAs<RPGSim>("sim");
            // Any IList is accepted, so To can point at a list other than the player's own mail; a
            // null list from both sources throws when Count or Add is used.
            var mail = To.EvaluateAs<IList>(context_) ?? context_.ScriptInspect<IList>("player", "internal_mail");
            // Count is read before Add, so with three mails already in the list at tick T the new
            // ID is internal_T_3; Sent carries the same sim.Now as the ID.
            mail.Add(new MailMessage
            {
                // Unique within the list and the same on every replay of the simulation.
                ID = "internal_" + sim.Now.Ticks + "_" + mail.Count,
                Type = Type.EvaluateAs<string>(context_),
                Sent = sim.Now,
                Subject = Subject.EvaluateAs<string>(context_),
                Body = Body.EvaluateAs<string>(context_),
                Gifts = Gifts.EvaluateAs<List<Dictionary<string, object>>>(context_),
                Payload = Payload.EvaluateAs<Dictionary<string, object>>(context_)
            });
        }
    }
}
