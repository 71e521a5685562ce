using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "sync". Runs the effects now, and holds the context's "task_manager" until
    /// the tasks they started are done.
    /// </summary>
    [ProtoName("sync")]
    public class SyncEffect : EffectListEffect
    {
        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var task = new EffectTask(context_, new SequenceEffect { Effects = Effects });
            task.Start();
            EffectTask.Queue(context_, task);
        }
    }
}
