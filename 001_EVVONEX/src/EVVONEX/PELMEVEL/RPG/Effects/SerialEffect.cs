using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "serial". Queues the effects on the context's "task_manager" as one chain:
    /// each effect starts once the tasks the one before it started are done.
    /// </summary>
    [ProtoName("serial")]
    public class SerialEffect : EffectListEffect
    {
        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            EffectTask.Queue(context_, new EffectTask(context_, Effects, false));
        }
    }
}
