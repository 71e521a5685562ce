using System.Linq;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "modify_sim_quest". Adds "amount" (1 when not given) to the progress of every
    /// quest of the context's "player" made from the given quest proto.
    /// </summary>
    [ProtoName("modify_sim_quest")]
    public class ModifySimQuestEffect : Effect, IBFSerializable, IBFSerializablePackageID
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

            var player = context_.ScriptGetAs<Player>("player");
            var proto = Quest.EvaluateAs<ProtoQuest>(context_);
            int amount = Amount.EvaluateAs(context_, 1);
            foreach (var quest in player.Children.OfType<Quest>().Where(q => q.Proto == proto).ToList())
                quest.IncrementProgress(amount);
        }
    }
}
