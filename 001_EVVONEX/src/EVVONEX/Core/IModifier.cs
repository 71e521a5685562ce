/*
 * Declares a bindable transformer that takes and returns an object, and a typed, named preference
 * store with defaults and deletion.
 */
using EVVONEX.Core.Values;

namespace EVVONEX.Core{
  public delegate void EditPrefDelegate<T>(ref T value_);

  public interface IModifier : IBindable{
    object Modify(object input_);
  }

  public interface IPrefs{
    T Get<T>(string name_, T default_ = default(T));
    void Set<T>(string name_, T value_);
    bool Has(string name_);
    void Delete(string key_);
    void DeleteAll();
  }
}
