using EVVONEX.Core.BFScript;

namespace EVVONEX.Hammer
{
    /// <summary>Script calls on the UX's globals that fall back to a default.</summary>
    public static class HammerValueExtensions
    {
        /// <summary>Calls the UX's script function name_; default(T) when it is missing or its result is not a T.</summary>
        public static T ScriptInvokeOrDefault<T>(RPGUX ux_, string name_, params object[] params_)
        {
            return BFScriptInspectableExtensions.ScriptInvokeOrDefault<T>(ux_, name_, params_);
        }
    }
}
