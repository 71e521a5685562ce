using System;

namespace EVVONEX.Core.Serialization
{
  /// <summary>
  /// Marks a member the serializer writes and reads.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class BFSerializeAttribute : Attribute {
  }

  /// <summary>
  /// Serializer options of a class; MultiFile lets its objects be stored across several files.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class BFSer2Attribute : Attribute {
    public bool MultiFile;
  }
}
