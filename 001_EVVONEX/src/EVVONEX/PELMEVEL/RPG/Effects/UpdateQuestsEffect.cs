using System.Collections.Generic;
using System.Linq;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "update_quests". Dispatches the action "update" to every quest of the
    /// context's "player", with the other attributes as its params.
    /// </summary>
    [ProtoName("update_quests")]
    public class UpdateQuestsEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var player = context_.ScriptGetAs<Player>("player");
            var updateParams = Params.Evaluate(context_);
            // A copy, so quests the action adds or removes do not disturb the walk.
            foreach (var quest in player.Children.OfType<Quest>().ToList())
                quest.DispatchAction("update", updateParams);
        }
    }
}
