using System;
using System.Collections.Generic;

namespace EVVONEX.Core.Serialization
{
  /// <summary>
  /// The types the serializer may write and create. A type is known in the data by a 32-bit
  /// FNV-1a hash of its C# declaration name with namespaces (e.g.
  /// "System.Collections.Generic.List&lt;System.Int32&gt;"), so the hash does not depend on the
  /// runtime or on assembly versions.
  /// </summary>
  public class BFSerializableTypeRegistry
  {
    private readonly Dictionary<Type, int> _hashes = new Dictionary<Type, int>();
    private readonly Dictionary<int, Type> _types = new Dictionary<int, Type>();
    private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

    /// <summary>
    /// Without a factory, instances are made by the type's parameterless constructor.
    /// </summary>
    public void Register(Type type_, Func<object> factory_ = null)
    {
      int hash = Hash(type_.DeclarationName(true));
      Type other;
      if (_types.TryGetValue(hash, out other) && other != type_)
      {
        throw new InvalidOperationException("Type hash collision: " + type_.DeclarationName(true) + ", " + other.DeclarationName(true));
      }
      _types[hash] = type_;
      _hashes[type_] = hash;
      if (factory_ != null)
      {
        _factories[type_] = factory_;
      }
    }

    public void RegisterListType<T>()
    {
      Register(typeof(List<T>));
    }

    public void RegisterDictionaryType<K, V>()
    {
      Register(typeof(Dictionary<K, V>));
    }

    public void RegisterArrayType<T>()
    {
      Register(typeof(T[]));
    }

    public int? GetHash(Type type_)
    {
      int hash;
      return _hashes.TryGetValue(type_, out hash) ? hash : (int?)null;
    }

    /// <summary>
    /// Null for a hash no registered type has.
    /// </summary>
    public Type GetType(int hash_)
    {
      Type type;
      return _types.TryGetValue(hash_, out type) ? type : null;
    }

    public object CreateInstance(Type type_)
    {
      Func<object> factory;
      return _factories.TryGetValue(type_, out factory) ? factory() : Activator.CreateInstance(type_, true);
    }

    /// <summary>
    /// Arrays are made count long; List and Dictionary get count as their capacity.
    /// </summary>
    public object CreateInstance(Type type_, int count_)
    {
      if (type_.IsArray)
      {
        return Array.CreateInstance(type_.GetElementType(), count_);
      }
      var generic = type_.IsGenericType ? type_.GetGenericTypeDefinition() : null;
      if (generic == typeof(List<>) || generic == typeof(Dictionary<,>))
      {
        return Activator.CreateInstance(type_, count_);
      }
      return CreateInstance(type_);
    }

    private static int Hash(string name_)
    {
      uint hash = 2166136261;
      foreach (char c in name_)
      {
        hash = (hash ^ c) * 16777619;
      }
      return (int)hash;
    }
  }
}
