namespace EVVONEX.Core.BFScript
{
    using System.Collections.Generic;

    /// <summary>
    /// Something a script can call. When EvaluateArgs is false the callee receives the calling
    /// context followed by the unevaluated argument Expressions.
    /// </summary>
    public interface IScriptInvokable
    {
        bool EvaluateArgs { get; }

        /// <summary>
        /// A null error list means no messages are collected.
        /// </summary>
        bool TryInvoke(out object result_, List<string> errors_, object[] args_ = null);
    }
}
