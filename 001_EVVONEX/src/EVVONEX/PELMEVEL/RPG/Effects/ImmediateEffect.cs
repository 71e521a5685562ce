using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "immediate". Runs the effects now with no "task_manager", so nothing they
    /// start holds a queue.
    /// </summary>
    [ProtoName("immediate")]
    public class ImmediateEffect : EffectListEffect
    {
        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            Effects.ExecuteAll(context_.With("task_manager", null));
        }
    }
}
