/*
 * Collects BinaryReader extensions that read the serializer's header fields at fixed widths. Also
 * defines the exceptions raised when a dictionary key or value fails to deserialize.
 */
using System;
using System.IO;

namespace EVVONEX.Core.Serialization
{
  public static class SerializationHelpers
  {
    public static object ConvertToType(object value_, TypeCode code_)
    {
      // Invariant culture makes a value such as "1.5" convert the same way under every machine
      // locale.
      return Convert.ChangeType(value_, code_, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static byte ReadVersion(this BinaryReader reader_)
    {
      return reader_.ReadByte();
    }

    public static ushort ReadTypeID(this BinaryReader reader_)
    {
      // Type IDs, string IDs and counts are two-byte little-endian values, so a count tops out at
      // 65535.
      return reader_.ReadUInt16();
    }

    public static ushort ReadStringID(this BinaryReader reader_)
    {
      return reader_.ReadUInt16();
    }

    public static ushort ReadCount(this BinaryReader reader_)
    {
      return reader_.ReadUInt16();
    }

    public static string ReadPackageID(this BinaryReader reader_)
    {
      // BinaryReader.ReadString expects a length prefix before the characters.
      return reader_.ReadString();
    }
  }

  public class DeserializeDictionaryKeyException : Exception
  {
    public DeserializeDictionaryKeyException(Exception inner_)
      : base("Failed to deserialize dictionary key", inner_)
    {
    }
  }

  public class DeserializeDictionaryValueException : Exception
  {
    public DeserializeDictionaryValueException(object key_, Exception inner_)
      : base("Failed to deserialize dictionary value for key: " + key_, inner_)
    {
    }
  }
}
