using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "while". Runs the effects again and again as long as the test holds,
    /// testing before each round.
    /// </summary>
    [ProtoName("while")]
    public class WhileEffect : IfEffect.Guarded
    {
        [ProtoSchema("@test", Parse.As.Type)]
        public Expression Test;

        protected override string GuardName { get { return "Test"; } }
        protected override Expression Guard { get { return Test; } set { Test = value; } }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            while (Test.EvaluateAs<bool>(context_))
            {
                Effects.ExecuteAll(context_);
            }
        }
    }
}
