using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "parallel". Queues the effects on the context's "task_manager" so that they all
    /// start together; the queue goes on once every one of them and the tasks it started are done.
    /// </summary>
    [ProtoName("parallel")]
    public class ParallelEffect : EffectListEffect
    {
        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            EffectTask.Queue(context_, new EffectTask(context_, Effects, true));
        }
    }
}
