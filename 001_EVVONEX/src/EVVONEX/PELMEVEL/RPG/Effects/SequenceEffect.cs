using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "sequence". Runs the effects in order in a scope of their own: a "var" set
    /// inside is seen by the effects after it, but not outside the sequence.
    /// </summary>
    [ProtoName("sequence")]
    public class SequenceEffect : EffectListEffect
    {
        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            Effects.ExecuteAll(new Context(context_));
        }
    }
}
