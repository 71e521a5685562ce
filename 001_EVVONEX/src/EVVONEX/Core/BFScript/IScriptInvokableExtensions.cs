/*
 * Gives two ways to call a script invokable: one throws on failure with the gathered error
 * messages, the other returns the type's default.
 */
using System;
using System.Collections.Generic;

namespace EVVONEX.Core.BFScript {
  public static class IScriptInvokableExtensions {
    public static object Invoke(this IScriptInvokable invokable_, params object[] args_) {
      object result;
      var errors = new List<string>();
      if(!invokable_.TryInvoke(out result, errors, args_)) {
        // Messages are joined with no separator between them.
        throw new InvalidOperationException(HelperExtensions.Join(errors, string.Empty));
      }
      return result;
    }

    public static T InvokeAs<T>(this IScriptInvokable invokable_, params object[] args_) {
      object result;
      // No error list is passed here, so a failure shows only as default(T).
      if(invokable_.TryInvoke(out result, null, args_)) {
        return result.CastOrDefault(default(T));
      }
      return default(T);
    }
  }
}
