/*
 * Lets script code query an object's values by key; the three delegates share the signatures of
 * the interface's three methods.
 */
namespace EVVONEX.Core.BFScript{

  public delegate object ScriptGetDelegate(object key_);
  public delegate bool ScriptIsSetDelegate(object key_);
  public delegate bool ScriptTryGetDelegate(object key_, out object result_);

  public interface IScriptInspectable
  {
    object ScriptGet(object key_);
    bool ScriptIsSet(object key_);

    bool ScriptTryGet(object key_, out object result_);
  }

}
