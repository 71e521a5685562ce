/*
 * Exposes a script expression as a readable value, so a failed invocation becomes an exception.
 */
using System.Collections.Generic;
using EVVONEX.Core.Values;

namespace EVVONEX.Core.BFScript {
  public class InvokableGettableExpression : InvokableExpression, IGettable {
    public InvokableGettableExpression(
      Expression expression_, Dictionary<string, Expression> args_, IScriptInspectable context_
    ) : base(expression_, args_, context_) { }

    public object Get() {
      object result;
      var errors = new List<string>();
      // Invoked with no extra arguments; the exception text lists each error on its own line after
      // the expression.
      if(!TryInvoke(out result, errors)) {
        throw new System.InvalidOperationException("Error invoking expression {0}:\n{1}".Fmt(_expression, errors.Join("\n")));
      }
      return result;
    }
  }
}
