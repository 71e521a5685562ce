using System;
using System.Collections.Generic;
using EVVONEX.Core.Packaging;

namespace EVVONEX.Core.Packaging
{
  public static class StackReader
  {
    /// <summary>
    /// Reserved type IDs, the one table behind BFTypeIDs. They sit above the per-package type
    /// indices (at most 65515 types, indices 0 to 65514) and fill 65515 to 65535.
    /// Reference is followed by an int reference ID in the same package; Assign by the string ID
    /// of the owning package's name and an int reference ID there. CustomType means "no fixed
    /// type: read the type ID".
    /// </summary>
    public enum Tokens : ushort
    {
      Null = 65515, Str, TimeSpan, DateTime, Bool, Byte, Char, Dec, Dbl, Int16, Int32, Int64,
      SByte, Single, UInt16, UInt32, UInt64, Reference, Assign, ByteArray, CustomType
    }
  }
}

namespace EVVONEX.Core.Serialization
{
  /// <summary>
  /// The reader's names for StackReader.Tokens.
  /// </summary>
  public static class BFTypeIDs
  {
    public const ushort None = (ushort)StackReader.Tokens.CustomType;
    public const ushort CustomType = (ushort)StackReader.Tokens.CustomType;
    public const ushort Reference = (ushort)StackReader.Tokens.Assign;
    public const ushort SelfReference = (ushort)StackReader.Tokens.Reference;
    public const ushort TimeSpan = (ushort)StackReader.Tokens.TimeSpan;
    public const ushort DateTime = (ushort)StackReader.Tokens.DateTime;
    public const ushort bool_ = (ushort)StackReader.Tokens.Bool;
    public const ushort byte_ = (ushort)StackReader.Tokens.Byte;
    public const ushort char_ = (ushort)StackReader.Tokens.Char;
    public const ushort decimal_ = (ushort)StackReader.Tokens.Dec;
    public const ushort double_ = (ushort)StackReader.Tokens.Dbl;
    public const ushort short_ = (ushort)StackReader.Tokens.Int16;
    public const ushort int_ = (ushort)StackReader.Tokens.Int32;
    public const ushort long_ = (ushort)StackReader.Tokens.Int64;
    public const ushort sbyte_ = (ushort)StackReader.Tokens.SByte;
    public const ushort float_ = (ushort)StackReader.Tokens.Single;
    public const ushort ushort_ = (ushort)StackReader.Tokens.UInt16;
    public const ushort uint_ = (ushort)StackReader.Tokens.UInt32;
    public const ushort ulong_ = (ushort)StackReader.Tokens.UInt64;
    public const ushort Null = (ushort)StackReader.Tokens.Null;
    public const ushort ByteArray = (ushort)StackReader.Tokens.ByteArray;
    public const ushort String = (ushort)StackReader.Tokens.Str;
  }

  public static class IDs
  {
    private static readonly Dictionary<TypeCode, StackReader.Tokens> _codeTokens = new Dictionary<TypeCode, StackReader.Tokens>
    {
      { TypeCode.Boolean, StackReader.Tokens.Bool }, { TypeCode.Byte, StackReader.Tokens.Byte },
      { TypeCode.Char, StackReader.Tokens.Char }, { TypeCode.Decimal, StackReader.Tokens.Dec },
      { TypeCode.Double, StackReader.Tokens.Dbl }, { TypeCode.Int16, StackReader.Tokens.Int16 },
      { TypeCode.Int32, StackReader.Tokens.Int32 }, { TypeCode.Int64, StackReader.Tokens.Int64 },
      { TypeCode.SByte, StackReader.Tokens.SByte }, { TypeCode.Single, StackReader.Tokens.Single },
      { TypeCode.UInt16, StackReader.Tokens.UInt16 }, { TypeCode.UInt32, StackReader.Tokens.UInt32 },
      { TypeCode.UInt64, StackReader.Tokens.UInt64 }, { TypeCode.DateTime, StackReader.Tokens.DateTime },
      { TypeCode.String, StackReader.Tokens.Str }
    };

    /// <summary>
    /// The built-in ID of string, byte[], TimeSpan and the primitives; null for every other type,
    /// enums included.
    /// </summary>
    public static ushort? ReservedTypeID(Type type_)
    {
      if (type_ == typeof(byte[]))
      {
        return BFTypeIDs.ByteArray;
      }
      if (type_ == typeof(TimeSpan))
      {
        return BFTypeIDs.TimeSpan;
      }
      return type_.IsEnum ? null : TypeIDFromTypeCode(Type.GetTypeCode(type_));
    }

    public static ushort? TypeIDFromTypeCode(TypeCode? code_)
    {
      StackReader.Tokens token;
      return code_ != null && _codeTokens.TryGetValue(code_.Value, out token) ? (ushort)token : (ushort?)null;
    }
  }
}
