using System.Collections.Generic;
using System.Linq;

using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "modify_sim_quest". Adds "amount" (1 when not given) to the progress of every
    /// quest of the context's "player" made from the given quest proto.
    /// </summary>
    [ProtoName("modify_sim_quest")]
    public class ModifySimQuestEffect : IncrementQuestProgressEffect
    {
        protected override IEnumerable<Quest> Quests(IScriptInspectable context_)
        {
            var player = context_.ScriptGetAs<Player>("player");
            var proto = Quest.EvaluateAs<ProtoQuest>(context_);
            return player.Children.OfType<Quest>().Where(q => q.Proto == proto).ToList();
        }
    }
}
