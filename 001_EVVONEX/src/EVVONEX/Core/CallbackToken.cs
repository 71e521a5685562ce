using System;
using System.Collections.Generic;

namespace EVVONEX.Core{

  /// <summary>
  /// A serializable form of a callback, run by a token in place of a missing delegate.
  /// </summary>
  public interface ICallbackOperation{
    void Execute();
    bool IsValid();
  }

  /// <summary>
  /// A one-shot teardown token: callbacks registered with OnInvoke run once, in order, when
  /// Invoke is called; the token is then empty and can collect callbacks again.
  /// </summary>
  public class CallbackToken{
    /// <summary>
    /// A holder of tokens; calling it with null releases what it holds.
    /// </summary>
    public delegate void Registry(CallbackToken token_);

    private List<KeyValuePair<Action, ICallbackOperation>> _callbacks;

    public void OnInvoke(Action callback_, ICallbackOperation operation_ = null){
      if (callback_ != null || operation_ != null){
        _callbacks = _callbacks ?? new List<KeyValuePair<Action, ICallbackOperation>>();
        _callbacks.Add(new KeyValuePair<Action, ICallbackOperation>(callback_, operation_));
      }
    }

    /// <summary>
    /// Runs the delegate of each entry, or its operation when it has no delegate and is still valid.
    /// </summary>
    public void Invoke(){
      var callbacks = _callbacks;
      _callbacks = null;
      if (callbacks == null){
        return;
      }
      foreach (var pair in callbacks){
        if (pair.Key != null){
          pair.Key();
        } else if (pair.Value.IsValid()){
          pair.Value.Execute();
        }
      }
    }
  }
}
