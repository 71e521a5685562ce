/*
 * Creates a quest instance from a script element. Execute resolves the quest proto, picks the
 * parent object, and evaluates the extra attributes into the quest's params. It then constructs
 * the Quest with them.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "start_quest". Starts a quest of the given proto under a parent (the context's
    /// "player" when none is given), with the other attributes as its params.
    /// </summary>
    [ProtoName("start_quest")]
    public class StartQuestEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Must evaluate to a ProtoQuest, the template the new quest is built from.
        /// </summary>
        [ProtoSchema("@quest", Parse.As.Type)]
        public Expression Quest;

        [ProtoSchema("@parent", Parse.As.Type)]
        public Expression Parent;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Quest != null) serializer_.SerializeMember("Quest", Quest);
            if (Parent != null) serializer_.SerializeMember("Parent", Parent);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Quest": Quest = (Expression)value_; break;
                case "Parent": Parent = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // @parent wins when it yields a SimObject; a null result falls back to the context's
            // "player", which must itself be a SimObject.
            var parent = Parent.EvaluateAs<SimObject>(context_) ?? context_.ScriptGetAs<SimObject>("player");
            // The quest is only constructed here, from the evaluated proto, the parent and the
            // evaluated params; this effect keeps no reference to it.
            new Quest(Quest.EvaluateAs<ProtoQuest>(context_), parent, Params.Evaluate(context_));
        }
    }
}
