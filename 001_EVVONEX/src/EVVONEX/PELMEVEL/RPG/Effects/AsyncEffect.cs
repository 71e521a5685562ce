using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "async". Queues the effects to run later, in order, when the context's
    /// "task_manager" comes to them; the effects after this one do not wait for them.
    /// </summary>
    [ProtoName("async")]
    public class AsyncEffect : EffectListEffect
    {
        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            EffectTask.Queue(context_, new EffectTask(context_, new SequenceEffect { Effects = Effects }));
        }
    }
}
