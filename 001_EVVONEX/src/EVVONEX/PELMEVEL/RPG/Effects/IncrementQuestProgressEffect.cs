/*
 * Adds an amount to the progress of one or more quests. The amount comes from "@amount" and
 * defaults to 1. The quests come from the overridable Quests method, which by default returns the
 * quest from "@quest" or else the context's "quest".
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "increment_quest_progress". Adds "amount" (1 when not given) to the progress
    /// of a quest (the context's "quest" when none is given).
    /// </summary>
    [ProtoName("increment_quest_progress")]
    public class IncrementQuestProgressEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@quest", Parse.As.Type)]
        public Expression Quest;

        [ProtoSchema("@amount", Parse.As.Type)]
        public Expression Amount;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Quest != null) serializer_.SerializeMember("Quest", Quest);
            if (Amount != null) serializer_.SerializeMember("Amount", Amount);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Quest": Quest = (Expression)value_; break;
                case "Amount": Amount = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The quest list is fetched before the amount is evaluated, and every quest gets the
            // same amount: two quests with "@amount" 5 each get IncrementProgress(5).
            var quests = Quests(context_);
            int amount = Amount.EvaluateAs(context_, 1);
            foreach (var quest in quests)
                quest.IncrementProgress(amount);
        }

        /// <summary>
        /// The quests the amount goes to.
        /// </summary>
        protected virtual IEnumerable<Quest> Quests(IScriptInspectable context_)
        {
            // A subclass can override Quests to spread the same amount over several quests; this
            // base version always yields exactly one element.
            return new[] { Quest.EvaluateAs<Quest>(context_) ?? context_.ScriptGetAs<Quest>("quest") };
        }
    }
}
