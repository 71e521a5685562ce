using System;
using System.Linq;
using System.Reflection;

namespace EVVONEX.Core {
  public static class MemberReferenceExtensions {
    /// <summary>
    /// The method named name_ whose parameter and return types are those of TDelegate's Invoke,
    /// so one overload is picked out of several; null when none matches.
    /// </summary>
    public static MethodInfo GetMethod<TDelegate>(this Type type_, string name_, BindingFlags flags_ = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) where TDelegate : Delegate {
      var invoke = typeof(TDelegate).GetMethod("Invoke");
      var types = invoke.GetParameters().Select(p => p.ParameterType).ToArray();
      return type_.GetMethods(flags_).FirstOrDefault(m => m.Name == name_ && m.ReturnType == invoke.ReturnType
        && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(types));
    }
  }
}
