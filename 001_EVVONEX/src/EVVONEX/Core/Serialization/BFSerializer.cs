/*
 * Turns an object graph into one or more binary packages. Each package holds its own type-hash,
 * version, string and redirect tables and a list of reference bodies, followed by its primary
 * stream. The static Serialize overloads build a serializer with a root package, run
 * SerializeObject on the root object, then call Write to lay each package out in its stream; the
 * byte-array overloads also join all packages into one buffer. SerializeObject dispatches null,
 * value types, strings and reference types, and IBFSerializable objects call back into
 * SerializeMember, which recurses into SerializeObject. Nested bodies depend on paired pushes and
 * pops of the writer and member-count stacks, and objects naming another package switch the
 * current package, writer and ID until PopPackage restores them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Core.Serialization
{
  /// <summary>
  /// Implements IBFMemberSerializer so IBFSerializable objects can write their members through
  /// SerializeMember while this class tracks the current package, writer and member count. The
  /// static Serialize overloads build an instance through the private constructor and return it, so
  /// callers can read the serialized types and package dependencies.
  /// </summary>
  public class BFSerializer : IBFMemberSerializer
  {
    #region Consts
    /// <summary>
    /// A null package ID means no explicit package, which matches SerializeMember's null default;
    /// the object's own PackageID or the current package then decides.
    /// </summary>
    public const string DEFAULT_PACKAGE_ID = null;
    #endregion

    #region Fields
    /// <summary>
    /// Every package created during a run, keyed by package ID; the root sits under rootID_, and
    /// others are created on first switch by ConditionallyPushPackage.
    /// </summary>
    private Dictionary<string, Package> _packages;
    /// <summary>
    /// For each package ID, the distinct package IDs it refers to, either by switching into them or
    /// by pointing at a reference already stored there.
    /// </summary>
    private Dictionary<string, List<string>> _packageDependencies = new Dictionary<string, List<string>>();

    /// <summary>
    /// Package IDs saved by ConditionallyPushPackage and restored by PopPackage, in step with the
    /// writers pushed for the same switch.
    /// </summary>
    private Stack<string> _packageIDStack;
    /// <summary>
    /// Saved writers, pushed both on a package switch and while a nested body is buffered in a
    /// temporary stream; Write throws unless this is empty again.
    /// </summary>
    private Stack<BinaryWriter> _writers = new Stack<BinaryWriter> ();
    /// <summary>
    /// Member counts of the objects whose bodies are being buffered; SerializeMember increments the
    /// top entry, and the body code pops it into the header when the object is done.
    /// </summary>
    private Stack<ushort> _memberCounts = new Stack<ushort> ();

    /// <summary>
    /// Current package whose tables GetTypeID, GetStringID, GetReferenceID and the version checks
    /// use, so it must stay in step with _packageID and _writer.
    /// </summary>
    private BFSerializer.Package _package;
    /// <summary>
    /// The package stored under rootID_, flagged IsDefault.
    /// </summary>
    private BFSerializer.Package _rootPackage;
    private string _packageID;
    /// <summary>
    /// Set by the static Serialize; while false, ConditionallyPushPackage never switches packages.
    /// </summary>
    private bool _useMultiplePackages;
    /// <summary>
    /// Writer receiving output right now, either a package's primary stream or a temporary body
    /// stream.
    /// </summary>
    private BinaryWriter _writer;

    /// <summary>
    /// Resolves types to hashes; a type with no hash cannot get a type ID.
    /// </summary>
    private BFSerializableTypeRegistry _typeRegistry;
    /// <summary>
    /// Objects mapped to strings; an object with a non-empty entry is stored as a redirect instead
    /// of having its body written.
    /// </summary>
    private Dictionary<object, string> _redirects;

    /// <summary>
    /// Shared zero-length placeholder put in a reference slot while its body is built, so a cycle
    /// back to the same object finds a filled slot and writes only the ID; redirected objects keep
    /// it for good.
    /// </summary>
    private MemoryStream Marker = new MemoryStream(0);
    #endregion

    #region Constructors
    protected BFSerializer()
    {
    }
      
    /// <summary>
    /// Rejects a null registry; the root package and writer are set by the static Serialize after
    /// construction.
    /// </summary>
    private BFSerializer(BFSerializableTypeRegistry typeRegistry_, Dictionary<object, string> redirects_)
    {
      if (typeRegistry_ == null)
      {
        throw new ArgumentNullException("typeRegistry_");
      }
      _typeRegistry = typeRegistry_;
      _redirects = redirects_;
      _packages = new Dictionary<string, Package>();
      _packageIDStack = new Stack<string>();
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Gets the list of serialized types.
    /// </summary>
    /// <returns>The serialized types.</returns>
    public List<Type> GetSerializedTypes()
    {
      // Distinct across all packages, although each package numbers its types on its own.
      return _packages.Values.SelectMany(p => p.TypeIDs.Keys).Distinct().ToList();
    }

    public Dictionary<string, List<string>> GetPackageDependencies()
    {
      // Returns the field itself, so changes made by the caller affect this serializer.
      return _packageDependencies;
    }

    /// <summary>
    /// Serialize the specified object, validating results
    /// </summary>
    /// <param name="types_">Types.</param>
    /// <param name="object_">Object.</param>
    public static byte[] Serialize(
      BFSerializableTypeRegistry types_, object object_, Action<BFSerializer> validationCallback_)
    {
      return Serialize(types_, object_, null, validationCallback_);
    }

    public static byte[] Serialize(
      BFSerializableTypeRegistry types_, 
      object object_, 
      Dictionary<object, string> redirects_ = null,
      Action<BFSerializer> validationCallback_ = null
    )
    {
      Dictionary<string, Stream> packageStreams;

      // No stream factory is passed, so every package lands in a MemoryStream, which the casts
      // below rely on.
      var serializer = Serialize(types_, object_, redirects_, out packageStreams);
      
      if(validationCallback_ != null)
      {
        // The callback sees the serializer after all packages are written and before they are
        // joined.
        validationCallback_(serializer);
      }
      var assetStream = new MemoryStream();
      var assetWriter = new BinaryWriter(assetStream);
      // Layout is a one-byte package count, then for each package an int length and its bytes;
      // packages of 40 and 12 bytes give 1 + 4 + 40 + 4 + 12 = 61 bytes.
      assetWriter.Write((byte)packageStreams.Count);
      foreach (var packageStream in packageStreams)
      {
        var bytes = ((MemoryStream)packageStream.Value).ToArray();
        assetWriter.Write(bytes.Length);
        assetWriter.Write(bytes);
      }
      return assetStream.ToArray();
    }

    public static string SerializeAndBase64Encode(
      BFSerializableTypeRegistry types_,
      object object_, 
      Action<BFSerializer> validationCallback_
    )
    {
      return SerializeAndBase64Encode(types_, object_, null, validationCallback_);
    }

    public static string SerializeAndBase64Encode(
      BFSerializableTypeRegistry types_, 
      object object_,
      Dictionary<object, string> redirects_ = null,
      Action<BFSerializer> validationCallback_ = null
      )
    {
      // Base64 text of the joined buffer from the byte-array Serialize.
      return Convert.ToBase64String(
        Serialize(types_, object_, redirects_, validationCallback_)
      );
    }

    public static BFSerializer Serialize(
      BFSerializableTypeRegistry types_, 
      object object_, 
      out Dictionary<string, Stream> packageStreams_, 
      string rootID_ = "root",
      Func<string, Stream> streamFactory_ = null
    )
    {
      // Same as the full overload with no redirects.
      return Serialize(types_, object_, null, out packageStreams_, rootID_, streamFactory_);
    }

    /// <summary>
    ///  Serialize the specified object into multiple streams.
    /// </summary>
    /// <param name="types_">Types.</param>
    /// <param name="object_">Object.</param>
    /// <param name="packageStreams_">Package streams.</param>
    /// <param name="rootID_">Root 1.</param>
    /// <param name="streamFactory_">Stream factory.</param>
    public static BFSerializer Serialize(
      BFSerializableTypeRegistry types_,
      object object_, 
      Dictionary<object, string> redirects_,
      out Dictionary<string, Stream> packageStreams_, 
      string rootID_ = "root",
      Func<string, Stream> streamFactory_ = null
    )
    {
      // Create a new serializer
      if(streamFactory_ == null)
      {
        // The default factory gives each package an in-memory stream.
        streamFactory_ = packageID => new MemoryStream();
      }
      BFSerializer serializer = new BFSerializer(types_, redirects_);

      // Use multiple packages
      serializer._useMultiplePackages = true;

      // Use a root package
      serializer._packageID = rootID_;
      // The root is the only package flagged as default; packages created later by switching keep
      // IsDefault false.
      serializer._rootPackage = new Package() { IsDefault = true };
      serializer._packages[rootID_] = serializer._rootPackage;
      serializer._package = serializer._rootPackage;
      // Output starts in the root package's primary stream.
      serializer._writer = serializer._rootPackage.Writer;

      // Write object to streams
      serializer.SerializeObject(object_, true);

      // Transfer package data to writers
      packageStreams_ = new Dictionary<string, Stream>(serializer._packages.Count);
      // Streams are requested only after the whole graph is walked, because packages can be
      // created during the walk; Write then looks each one up by its key.
      foreach (var package in serializer._packages)
      {
        packageStreams_[package.Key] = streamFactory_(package.Key);
      }
      serializer.Write(packageStreams_);
      return serializer;
    }


    /// <summary>
    /// Determines if the object can be serialized using the provided types collection.
    /// </summary>
    public static bool CanSerialize(object object_, BFSerializableTypeRegistry typeRegistry_)
    {
      if (typeRegistry_ == null)
      {
        throw new ArgumentNullException("typeRegistry_");
      }
      if (object_ == null)
      {
        // Null is always writable, as the Null token.
        return true;
      }
      Type type = object_.GetType();
      // Types with a reserved ID need no registry entry.
      if (IDs.ReservedTypeID(type) != null)
      {
        return true;
      }
      // Any other type needs a registry hash, including the list or dictionary type itself.
      if (typeRegistry_.GetHash(type) == null)
      {
        return false;
      }
      // Lists and dictionaries are checked element by element and recursively; other objects pass
      // without their members being checked.
      IList enumerable = object_ as IList;
      if (enumerable != null)
      {
        for (int i = 0; i < enumerable.Count; i++)
        {
          if (!CanSerialize(enumerable[i], typeRegistry_))
          {
            return false;
          }
        }
      }
      else
      {
        IDictionary dictionary = object_ as IDictionary;
        if (dictionary != null)
        {
          foreach (DictionaryEntry kvp in dictionary)
          {
            if (!CanSerialize(kvp.Key, typeRegistry_) || !CanSerialize(kvp.Value, typeRegistry_))
            {
              return false;
            }
          }
        }
      }
      return true;
    }
    #endregion

    #region IBFMemberSerializer
    /// <summary>
    /// Serialize a member and object into the current writer.
    /// This method allows custom serializable classes to control which members 
    /// should be serialized into which packages while also tracking the frequency of each member's occurance.
    /// </summary>
    /// <param name="member_">The member's name. This will be added to the current package's string table.</param>
    /// <param name="object_">The member's target value.</param>
    /// <param name="packageID_">Optional package ID indicating the package where the object should be written.</param>
    public void SerializeMember(string member_, object object_, string packageID_ = null, bool sort_ = false)
    {
      // Throws when no writer is set, as with an instance built by the protected constructor.
      if (_writer == null)
      {
        throw new InvalidOperationException();
      }

      // Counts this member for the object being buffered; the caller must already have pushed a
      // count, as SerializeValue and SerializeReference do before Serialize(this).
      ushort member_count = _memberCounts.Pop();
      _memberCounts.Push((ushort)(member_count + 1));

      // A member is the string ID of its name followed by the value, with a type tag and packing
      // enabled.
      _writer.Write(GetStringID(member_));
      SerializeObject(object_, true, true, packageID_, sort_);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Switches the current package when a non-null reference object asks for a different one and
    /// returns true, in which case the caller must call PopPackage. An explicit packageID_ wins
    /// over the object's IBFSerializablePackageID, and a request for the current package is
    /// ignored.
    /// </summary>
    private bool ConditionallyPushPackage(object object_, string packageID_ = null)
    {
      if (object_ != null && _useMultiplePackages)
      {
        string switchToID = packageID_;
        if (switchToID == null)
        {
          IBFSerializablePackageID packagedObject = object_ as IBFSerializablePackageID;
          if (packagedObject != null)
          {
            switchToID = packagedObject.PackageID;    
          }
        }
        if (switchToID != null && switchToID != _packageID)
        {
          // The dependency is recorded against the package being left, before _packageID changes.
          AddPackageDependency(switchToID);
          _packageIDStack.Push(_packageID);
          _packageID = switchToID;
          // A package seen for the first time is created here with empty tables.
          _package = _packages.GetOrCreate(_packageID);
          _writers.Push(_writer);
          _writer = _package.Writer;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Undoes the last ConditionallyPushPackage, restoring package ID, package and writer together.
    /// </summary>
    private void PopPackage()
    {
      _packageID = _packageIDStack.Pop();
      _package = _packages[_packageID];
      _writer = _writers.Pop();
    }
    
    /// <summary>
    /// Serialize an object into the current writer.
    /// </summary>
    /// <param name="object_">Object.</param>
    /// <param name="pack_">If set to <c>true</c> pack.</param>
    private void SerializeObject(
      object object_, bool writeTypeID_ = true, bool pack_ = true, string packageID_ = null, bool sort_ = false)
    {
      if(object_ == null)
      {
        // Null is written as the Null token whatever writeTypeID_ says.
        _writer.Write((ushort)EVVONEX.Core.Packaging.StackReader.Tokens.Null);
      }
      else if(object_.GetType().IsValueType)
      {
        // Structs, enums and primitives go through SerializeValue, which never switches packages.
        SerializeValue(object_, writeTypeID_, pack_);
      }
      else if(object_ is string)
      {
        // Strings are stored by string-table ID.
        SerializeString((string)object_, writeTypeID_);
      }
      else
      {
        // For an object belonging to another package, the body is first written there. The second
        // SerializeReference then runs in the current package, where GetReferenceID finds the
        // object in the other package and stores an Assign entry instead of a second copy.
        if (ConditionallyPushPackage(object_, packageID_))
        {
          SerializeReference(object_, writeTypeID_, pack_, sort_);
          PopPackage();
        }
        SerializeReference(object_, writeTypeID_, pack_, sort_);
      }
    }

    private void SerializeString(string string_, bool writeTypeID_ = true)
    {
      // writeTypeID_ is false when a list or dictionary has already declared string elements.
      if(writeTypeID_)
      {
        _writer.Write((ushort)EVVONEX.Core.Packaging.StackReader.Tokens.Str);
      }
      // Null gives ushort.MaxValue from GetStringID.
      _writer.Write(GetStringID(string_));
    }

    private void Write(Dictionary<string, Stream> packageStreams_)
    {
      // A non-empty writer stack means a push was never undone, so tables and streams are not
      // final.
      if(_writers.Count != 0)
      {
        throw new InvalidOperationException("BFSerializer is not ready to write");
      }
      foreach (var packagePair in _packages)
      {
        // Every package needs a stream in packageStreams_, and the writer is not disposed, so the
        // stream stays open for the caller. The header is the format byte, the length-prefixed
        // package ID and the default flag, and its size becomes OverHeadBytes.
        BinaryWriter streamWriter = new BinaryWriter(packageStreams_[packagePair.Key]);

        // V2 Format
        streamWriter.Write((byte)2);

        // Package ID
        streamWriter.Write(packagePair.Key);

        // Default Flag
        Package package = packagePair.Value;
        streamWriter.Write(package.IsDefault);
        package.OverHeadBytes = streamWriter.BaseStream.Length;
        // Each section's size is measured as the stream's growth since the previous section, for
        // the statistics fields.
        long lastOffset = streamWriter.BaseStream.Length;

        // Write types
        streamWriter.Write((ushort)package.TypeHashes.Count);
        // Type IDs are positions in TypeHashes, so hashes are written in ID order.
        foreach(int hash in package.TypeHashes)
        {
          streamWriter.Write(hash);
        }
        package.TypeBytes = streamWriter.BaseStream.Length - lastOffset;
        lastOffset = streamWriter.BaseStream.Length;

        // Write versions
        streamWriter.Write((ushort)package.Versions.Count);
        // Each entry is a ushort type ID and a byte version.
        foreach(var kv in package.Versions)
        {
          streamWriter.Write(kv.Key);
          streamWriter.Write(kv.Value);
        }
        package.VersionBytes = streamWriter.BaseStream.Length - lastOffset;
        lastOffset = streamWriter.BaseStream.Length;

        // Write strings
        streamWriter.Write((ushort) package.Strings.Count);
        // Strings go out in ID order, so the IDs written earlier index this list.
        for(ushort i = 0; i < package.Strings.Count; ++i)
        {
          var str = package.Strings[i];
          streamWriter.Write(str);
        }
        package.StringBytes = streamWriter.BaseStream.Length - lastOffset;
        lastOffset = streamWriter.BaseStream.Length;

        // Write redirects
        streamWriter.Write((ushort) package.Redirects.Count);
        // Each redirect is an int reference ID and its string.
        foreach(var redirect in package.Redirects)
        {
          streamWriter.Write(redirect.Key);
          streamWriter.Write(redirect.Value);
        }
        package.RedirectBytes = streamWriter.BaseStream.Length - lastOffset;
        lastOffset = streamWriter.BaseStream.Length;

        // Write references
        streamWriter.Write(package.References.Count);
        // Bodies are written in reference-ID order as an int length and the buffer; a redirected
        // reference still holds the zero-length Marker and is written with length 0.
        foreach(var refer in package.References)
        {
          streamWriter.Write((int)refer.Length);
          streamWriter.Write(refer.GetBuffer(), 0, (int)refer.Length);
        }
        package.ReferenceBytes = streamWriter.BaseStream.Length - lastOffset;


        // Concatenate the primary stream
        streamWriter.Write(package.Stream.GetBuffer(), 0, (int)package.Stream.Length);
      }
    }

    #region Serialize Specific Types
    /// <summary>
    /// Serialize an IBFSerializable value or primitive type.
    /// </summary>
    /// <param name="object_">Object.</param>
    /// <param name="writeType_">If set to <c>true</c> write type.</param>
    /// <param name="pack_">If set to <c>true</c> pack.</param>
    private void SerializeValue(object object_, bool writeType_ = true, bool pack_ = true)
    {
      Type type = object_.GetType();
      // IBFSerializableValue types write themselves after an optional type ID, with no member
      // count.
      if(object_ is IBFSerializableValue)
      {
        if(writeType_)
        {
          _writer.Write(GetTypeID(type));
        }
        ((IBFSerializableValue)object_).Serialize(_writer);
      }
      else if (object_ is IBFSerializable)
      {
        // IBFSerializable structs are buffered like reference bodies: members go to a temporary
        // writer so the member count, known only afterwards, can be written in front of them.
        ushort typeID = GetTypeID(type);
        _writers.Push(_writer);
        _writer = new BinaryWriter(new MemoryStream());

        // Keep track of this types serializable version so we can 
        // make advanced deserialization decisions in the future
        IBFSerializable serial = (IBFSerializable)object_;
        byte version = 0;
        // The first non-zero VERSION seen for a type is recorded for this package, and a later
        // mismatch throws. A first object with VERSION 2 stores 2, a second with 2 passes, one
        // with 3 throws; 0 is never stored, but once 2 is stored a VERSION 0 object throws.
        if(!_package.Versions.TryGetValue(typeID, out version) && serial.VERSION != 0)
        {
          _package.Versions[typeID] = serial.VERSION;
        }
        else if(version != serial.VERSION)
        {
          throw new InvalidOperationException("Multiple Versions provided for type: " + object_.GetType().Name);
        }

        // Fresh counter that SerializeMember increments for this object.
        _memberCounts.Push(0);
        // PreObjectSerialize runs before Serialize(this) writes the members.
        serial.PreObjectSerialize();
        serial.Serialize(this);

        BinaryWriter serialWriter = new BinaryWriter(new MemoryStream());
        if(writeType_)
        {
          serialWriter.Write(typeID);
        }
        // The struct ends up as an optional type ID, a ushort member count and the member bytes,
        // appended to the restored writer.
        serialWriter.Write(_memberCounts.Pop());
        serialWriter.Write(((MemoryStream)_writer.BaseStream).ToArray());

        _writer = _writers.Pop();
        _writer.Write(((MemoryStream)serialWriter.BaseStream).ToArray());
      }
      else if(type.IsEnum)
      {
        // Enums write their type ID whatever writeType_ says, then the string ID of the enum's
        // name without a Str token; GetTypeID skips the reserved lookup for enums, so they need a
        // registry hash.
        _writer.Write(GetTypeID(type));
        SerializeString(object_.ToString(), false);
      }
      else if(type == typeof(TimeSpan))
      {
        // TimeSpan and DateTime are both stored as a long tick count.
        if(writeType_)
        {
          _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.TimeSpan);
        }
        _writer.Write(((TimeSpan)object_).Ticks);
      }
      else if(type == typeof(DateTime))
      {
        if(writeType_)
        {
          _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.DateTime);
        }
        _writer.Write(((DateTime)object_).Ticks);
      }
      else
      {
        // With pack_ set, integers are narrowed by PackValue, so the tag below names the packed
        // type, not the declared one; an Int32 of 100 is tagged SByte and written as one byte.
        TypeCode code = Type.GetTypeCode(type);
        if (pack_)
        {
          PackValue(code, object_, out code, out object_);
        }
        
        switch (code)
        {
        case TypeCode.Boolean:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Bool);
          }
          _writer.Write((bool)object_);
          break;
        case TypeCode.Byte:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Byte);
          }
          _writer.Write((byte)object_);
          break;
        case TypeCode.Char:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Char);
          }
          _writer.Write((char)object_);
          break;
        case TypeCode.Decimal:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Dec);
          }
          _writer.Write((decimal)object_);
          break;
        case TypeCode.Double:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Dbl);
          }
          _writer.Write((double)object_);
          break;
        case TypeCode.Int16:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Int16);
          }
          _writer.Write((Int16)object_);
          break;
        case TypeCode.Int32:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Int32);
          }
          _writer.Write((Int32)object_);
          break;
        case TypeCode.Int64:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Int64);
          }
          _writer.Write((Int64)object_);
          break;
        case TypeCode.SByte:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.SByte);
          }
          _writer.Write((sbyte)object_);
          break;
        case TypeCode.Single:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Single);
          }
          _writer.Write((float)object_);
          break;
        case TypeCode.UInt16:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.UInt16);
          }
          _writer.Write((UInt16)object_);
          break;
        case TypeCode.UInt32:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.UInt32);
          }
          _writer.Write((UInt32)object_);
          break;
        case TypeCode.UInt64:
          if(writeType_)
          {
            _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.UInt64);
          }
          _writer.Write((UInt64)object_);
          break;
        // Any other TypeCode throws, such as a struct implementing neither serialization
        // interface.
        default:
          throw new InvalidOperationException("Unexpected ValueType: " + type.Name);
        }
      }
    }

    /// <summary>
    /// Finds the smallest integer type that holds every value. It returns null when there are no
    /// values or any value is not a 16-, 32- or 64-bit integer, so byte, sbyte and floating values
    /// return null. Unsigned values are tried against Byte, UInt16 and UInt32, signed ones against
    /// SByte, Int16 and Int32, and the results are combined by keeping the largest TypeCode.
    /// </summary>
    private TypeCode? GetPackedTypeCode(params object[] values_)
    {
      if (values_ == null)
      {
        throw new ArgumentNullException("values_");
      }
      if (values_.Length == 0)
      {
        return null;
      }
      TypeCode? packed = null;
      foreach (var value in values_)
      {
        TypeCode typeCode = Type.GetTypeCode(value.GetType());
        switch (typeCode)
        {
        case TypeCode.UInt16:
        case TypeCode.UInt32:
        case TypeCode.UInt64:
          ulong uIntVal = Convert.ToUInt64(value);
          // A value that fits none of these keeps its own code, such as a UInt64 above
          // uint.MaxValue.
          if (typeCode != TypeCode.Byte && uIntVal <= byte.MaxValue)
          {
            typeCode = TypeCode.Byte;
          }
          else if (typeCode != TypeCode.UInt16 && uIntVal <= ushort.MaxValue)
          {
            typeCode = TypeCode.UInt16;
          }
          else if (typeCode != TypeCode.UInt32 && uIntVal <= uint.MaxValue)
          {
            typeCode = TypeCode.UInt32;
          }
          break;
        case TypeCode.Int16:
        case TypeCode.Int32:
        case TypeCode.Int64:
          long intVal = Convert.ToInt64(value);
          if (typeCode != TypeCode.SByte && sbyte.MinValue <= intVal && intVal <= sbyte.MaxValue)
          {
            typeCode = TypeCode.SByte;
          }
          else if (typeCode != TypeCode.Int16 && Int16.MinValue <= intVal && intVal <= Int16.MaxValue)
          {
            typeCode = TypeCode.Int16;
          }
          else if (typeCode != TypeCode.Int32 && Int32.MinValue <= intVal && intVal <= Int32.MaxValue)
          {
            typeCode = TypeCode.Int32;
          }
          break;

        default:
          return null;
        }
        
        // TypeCode's numeric order serves as width: Int32 values 5 and 300 give SByte and Int16,
        // and Int16 is kept.
        if(!packed.HasValue || typeCode > packed.Value)
        {
          packed = typeCode;
        }
      }
      return packed;
    }

    private ushort? GetPackedTypeID(params object[] values_)
    {
      // Maps the packed code to a type ID through IDs.TypeIDFromTypeCode.
      return IDs.TypeIDFromTypeCode(GetPackedTypeCode(values_));
    }

    /// <summary>
    /// Determines most compact representation of a value.
    /// </summary>
    /// <param name="value_">Value.</param>
    private void PackValue(TypeCode code_, object value_, out TypeCode outCode_, out object outValue_)
    {
      // With no narrower code the value and code are returned unchanged; otherwise the value is
      // converted, so a UInt32 of 200 becomes a Byte.
      TypeCode? packedCode = GetPackedTypeCode(value_);
      outCode_ = packedCode ?? code_;
      if (outCode_ != code_)
      {
        outValue_ = SerializationHelpers.ConvertToType(value_, outCode_);
      } else
      {
        outValue_ = value_;
      }
    }

    /// <summary>
    /// Writes an optional Reference token and the int reference ID in the current writer. The
    /// object's body is built only the first time it is seen in this package and is kept in the
    /// package's reference list, not in the primary stream.
    /// </summary>
    private void SerializeReference(object object_, bool writeRefType_, bool pack_, bool sort_)
    {
      if (writeRefType_)
      {
        _writer.Write((ushort) EVVONEX.Core.Packaging.StackReader.Tokens.Reference);
      }

      int referenceID = GetReferenceID(object_);
      _writer.Write(referenceID);

      // Write the body of this application as it's own serialized stream.
      // Thus, future references can write a ushort to refer to their base class.
      if(_package.References[referenceID] == null)
      {
        // Only a null slot means a new object; a slot holding Marker, a finished body or an Assign
        // entry from GetReferenceID is skipped, so each body is written once per package.
        Type type = object_.GetType();
        
        // Mark the reference as being written initially...
        _package.References[referenceID] = Marker; 
        
        // Check in the object redirects before serializing...
        string outputString = _redirects.GetOrDefault(object_);
        if(outputString.IsNullOrEmpty() == false)
        {
          // A redirected object gets no body: its slot keeps Marker and the string goes to the
          // redirect table.
          _package.Redirects.Add(referenceID, outputString);
        } else
        {
          // Records whether this branch pushed a member count, so the pop below matches the push.
          bool useMemberCount = false;
          _writers.Push(_writer);
          _writer = new BinaryWriter(new MemoryStream());

          // Keep track of this types serializable version so we can 
          // make advanced deserialization decisions in the future
          //  It is also important to track the base classes 
          //  because there is no guarantee of proper order in which
          //  These objects will be retrieved or if they will be at all.
          // Additionally the version is retreived in the deserializer 
          //  before the object is constructed to facilitate handling 
          //  deprecated types that may require completely different
          //  construction and reference tracking.
          if(object_ is IBFSerializable)
          {
            IBFSerializable serial = (IBFSerializable)object_;
            byte version = 0;
            ushort typeID = GetTypeID(type);
            if(!_package.Versions.TryGetValue(typeID, out version) && serial.VERSION != 0)
            {
              _package.Versions[typeID] = serial.VERSION;
            }
            else if(version != serial.VERSION)
            {
              throw new InvalidOperationException("Multiple Versions provided for type: " + object_.GetType().Name);
            }
            useMemberCount = true;
            _memberCounts.Push(0);
            serial.PreObjectSerialize();
            serial.Serialize(this);
          }
          else if(object_ is IBFSerializableValue)
          {
            ((IBFSerializableValue)object_).Serialize(_writer);
          }
          else if(object_ is IList)
          {
            // Byte arrays are an int length and raw bytes, with no member count or element type.
            byte[] bytes = object_ as byte[];
	        if (bytes != null)
	        {
		        _writer.Write(bytes.Length);
		        _writer.Write(bytes);
	        }
	        else
	        {
                useMemberCount = true;
                IList list = (IList)object_;
                // The element count serves as the member count, stored as a ushort.
                _memberCounts.Push((ushort)list.Count);
                if (list.Count > 0)
                {
                    // Element type comes from the array element type, or else the list's first
                    // generic argument.
                    Type listType = list.GetType().GetElementType() ?? list.GetType().GetGenericArguments()[0];
                    // Elements of a reference type other than string each carry their own type ID;
                    // value and string elements share one type description for the whole list.
                    bool writeListTypeID = !listType.IsValueType && listType != typeof(string);
                    ushort listTypeID;
                    TypeCode? packedCode = null;
                    // Value-type elements are narrowed to the smallest integer type that holds all
                    // of them, and the header names that type: a List<int> of 1, 2, 3 gets the
                    // SByte type ID and three single bytes. Otherwise the reserved or registry ID
                    // of the element type is used.
                    if (pack_ && !writeListTypeID && listType != typeof(string))
                    {
                        packedCode = GetPackedTypeCode(list.CastAsArray<object>());
                        var packedID = IDs.TypeIDFromTypeCode(packedCode);
                        listTypeID = packedID ?? IDs.ReservedTypeID(listType) ?? GetTypeID(listType);
                    }
                    else
                    {
                        listTypeID = IDs.ReservedTypeID(listType) ?? GetTypeID(listType);
                    }
                    // The list type ID is written once, only for value-type elements.
                    if (!writeListTypeID && listType != typeof(string))
                    {
                        _writer.Write(listTypeID);
                    }
                    IEnumerable enumerable;
                    // Sorting makes the output independent of the list's order; elements are
                    // compared with the default comparer.
                    if (sort_)
                    {
                        List<object> list2 = new List<object>(list.Count);
                        foreach (var o in list)
                        {
                            list2.Add(o);
                        }
                        enumerable = list2.OrderBy(i => i);
                    }
                    else
                    {
                        enumerable = list;
                    }
                    if (packedCode != null)
                    {
                        // Packed elements are converted and written bare, without type IDs.
                        foreach (var o in enumerable)
                        {
                            SerializeValue(SerializationHelpers.ConvertToType(o, packedCode.Value), false, false);
                        }
                    }
                    else if (!writeListTypeID && listTypeID == (ushort)(EVVONEX.Core.Packaging.StackReader.Tokens.Str))
                    {
                        // String elements are bare string IDs.
                        foreach (string s in enumerable)
                        {
                            SerializeString(s, false);
                        }
                    }
                    else
                    {
                        // Remaining elements go through SerializeObject without packing, with
                        // per-element type IDs only for reference element types.
                        foreach (object o in enumerable)
                        {
                            SerializeObject(o, writeListTypeID, false);
                        }
                    }
                }
            }
          }
          else if(object_ is IDictionary)
          {
            // A dictionary body is the entry count as member count, then type IDs for value-type
            // keys and values, then key-value pairs.
            useMemberCount = true;
            IDictionary dict = (IDictionary)object_;
            _memberCounts.Push((ushort)dict.Count);
            if (dict.Count > 0)
            {
                // Key and value types are taken from the dictionary type's first two generic
                // arguments.
                Type keyType = dict.GetType().GetGenericArguments()[0];
                Type valueType = dict.GetType().GetGenericArguments()[1];
                bool writeKeyTypeID = !keyType.IsValueType && keyType != typeof(string);
                bool writeValTypeID = !valueType.IsValueType && valueType != typeof(string);
                TypeCode? convertKeyCode = null;
                TypeCode? convertValCode = null;
                // Both IDs are resolved before any entry, so a key or value type with neither a
                // reserved ID nor a registry hash throws here even when its ID would not be
                // written.
                ushort keyTypeID = GetTypeID(keyType);
                ushort valTypeID = GetTypeID(valueType);

                // Only pack value types so that IBFSerializable classes in the value store 
                //  are able to register with the package.
                if (pack_)
                {
                    if (!writeKeyTypeID && keyType != typeof(string))
                    {
                        convertKeyCode = GetPackedTypeCode(dict.Keys.CastAsArray<object>());
                        var packedKeyTypeID = IDs.TypeIDFromTypeCode(convertKeyCode);
                        keyTypeID = packedKeyTypeID ?? GetTypeID(keyType);
                    }
                    if (!writeValTypeID && valueType != typeof(string))
                    {
                        convertValCode = GetPackedTypeCode(dict.Values.CastAsArray<object>());
                        var packedValTypeID = IDs.TypeIDFromTypeCode(convertValCode);
                        valTypeID = packedValTypeID ?? GetTypeID(valueType);
                    }
                }
                if (!writeKeyTypeID && keyType != typeof(string))
                {
                    _writer.Write(keyTypeID);
                }
                if (!writeValTypeID && valueType != typeof(string))
                {
                    _writer.Write(valTypeID);
                }
                // Writes one entry, key then value, each by the same three cases used for list
                // elements.
                Action<object, object> serializeFunc = (key, val) =>
                {
                    if (convertKeyCode != null)
                    {
                        SerializeValue(SerializationHelpers.ConvertToType(key, convertKeyCode.Value), false, false);
                    }
                    else if (!writeKeyTypeID && keyTypeID == (ushort)(EVVONEX.Core.Packaging.StackReader.Tokens.Str))
                    {
                        SerializeString((string)key, false);
                    }
                    else
                    {
                        SerializeObject(key, writeKeyTypeID, false);
                    }
                    if (convertValCode != null)
                    {
                        //If convertValCode is not null then we are assuming the value is not a string since we can't pack strings ATM.
                        SerializeValue(SerializationHelpers.ConvertToType(val, convertValCode.Value), false, false);
                    }
                    else if (!writeValTypeID && valTypeID == (ushort)(EVVONEX.Core.Packaging.StackReader.Tokens.Str))
                    {
                        SerializeString((string)val, false);
                    }
                    else
                    {
                        SerializeObject(val, writeValTypeID, false);
                    }
                };
                //If sort_ is specified then we are enumerating the keys in alphabetical order to ensure matching binary packages 
                if (sort_)
                {
                    // Entries are copied out and ordered by key with the default comparer before
                    // writing.
                    List<KeyValuePair<object, object>> list2 = new List<KeyValuePair<object, object>>(dict.Count);
                    foreach (DictionaryEntry kvp in dict)
                    {
                        list2.Add(new KeyValuePair<object, object>(kvp.Key, kvp.Value));
                    }
                    foreach (KeyValuePair<object, object> kvp in list2.OrderBy(e => e.Key))
                    {
                        serializeFunc(kvp.Key, kvp.Value);
                    }
                }
                else
                {
                    foreach (DictionaryEntry kvp in dict)
                    {
                        serializeFunc(kvp.Key, kvp.Value);
                    }
                }

            }
          }
          else
          {
            // Any other reference type cannot be written.
            throw new InvalidOperationException("Unexpected ReferenceType: " + type.DeclarationName(false));
          }
          // The stored body is the object's type ID, the member count when one was pushed, then
          // the buffered contents, and it replaces Marker in the slot.
          MemoryStream stream = new MemoryStream();
          BinaryWriter writer = new BinaryWriter(stream);
          writer.Write(GetTypeID(type));
          if(useMemberCount)
          {
            writer.Write(_memberCounts.Pop());
          }
          MemoryStream writerStream = (MemoryStream)_writer.BaseStream;
          writer.Write(writerStream.GetBuffer(), 0, (int)writerStream.Length);
          _package.References[referenceID] = stream;
          // Restores the writer that received the reference ID.
          _writer = _writers.Pop();
        }
      }
    }

    /// <summary>
    /// Gives built-in types other than enums their reserved ID. Any other type gets a per-package
    /// ID equal to its position in TypeHashes, assigned on first use from its registry hash; the
    /// first two such types used in a package get 0 and 1.
    /// </summary>
    private ushort GetTypeID(Type type_)
    {
      if(type_ == null)
      {
        throw new ArgumentNullException("type_");
      }
      ushort? reservedID = type_.IsEnum ? null : IDs.ReservedTypeID(type_);
      if(reservedID != null)
      {
        return reservedID.Value;
      }
      ushort typeID;
      if(!_package.TypeIDs.TryGetValue(type_, out typeID))
      {
        // Throws once 65515 types are stored in this package.
        if(_package.TypeHashes.Count >= 65515)
        {
          throw new InvalidOperationException("Too many types!");
        }
        int? hash = _typeRegistry.GetHash(type_);
        if(hash == null)
        {
          throw new InvalidOperationException("Unable to serialize unregistered type: " + type_.DeclarationName(true));
        }
        _package.TypeIDs[type_] = typeID = (ushort)(_package.TypeHashes.Count);
        _package.TypeHashes.Add(hash.Value);
      }
      return typeID;
    }

    /// <summary>
    /// Per-package string table: a new string gets the next index, a repeated one reuses its ID,
    /// and null maps to ushort.MaxValue with no entry. Once 65534 strings are stored, any non-null
    /// string throws, even one already present.
    /// </summary>
    private ushort GetStringID(string string_)
    {
      if(string_ == null)
      {
        return ushort.MaxValue;
      }
      if(_package.StringIDs.Count >= (ushort.MaxValue - 1))
      {
        throw new InvalidOperationException("Too many strings!");
      }
      ushort str_id;
      if(!_package.StringIDs.TryGetValue(string_, out str_id))
      {
        _package.StringIDs[string_] = str_id = (ushort)_package.Strings.Count;
        _package.Strings.Add(string_);
      }
      return str_id;
    }

    /// <summary>
    /// Records that the current package depends on packageID_, at most once per pair.
    /// </summary>
    private void AddPackageDependency(string packageID_)
    {
      List<string> packageDependencies = _packageDependencies.GetOrCreate(_packageID, () => new List<string>());
      if (!packageDependencies.Contains(packageID_))
      {
        packageDependencies.Add(packageID_);
      }
    }

    /// <summary>
    /// Returns this package's ID for the object, matched through Equals and GetHashCode, and
    /// assigns the next index of References on first sight.
    /// </summary>
    private int GetReferenceID(object reference_)
    {
      int referenceID;
      if(!_package.ReferenceIDs.TryGetValue(reference_, out referenceID))
      {
        // NOTE:
        //  I've decided to reassign references to other packages rather
        //  than having to worry about loading bundles in the proper order with
        //  little way to verify ahead of time.
        //  This may have some strange side effects but I think the "new instance" approach
        //  is likely the most expected from a user point of view.
        //
        //  Example:
        //  MyType myInstance = new MyType();
        //  MyTypeA instanceA = new MyTypeA();
        //  MyTypeB instanceB = new MyTypeB();
        //  instanceA.SomeField = instanceB;             // Serialized into MyTypeA's bundle
        //  instanceB.SomeOtherField = instanceB;        // Serialized into MyTypeB's bundle
        //  myInstance.SomeField = instanceA;            // Serialized into the root bundle
        //  myInstance.SomeOtherField = instanceB;     // Serialized into MyTypeB's bundle
        //  BFSerializer.Serialize(..., out packages)
        //  Now consider that if MyTypeB is serialized into the same bundle as MyType,Field Reassignment
        //   is not possible because the references could become disjoint.
        //   What I mean by this is that we'd like the following to hold true:
        //                      MyType != null
        //  (new BinaryDeserializer()).Deserialize(package["root"]).As<MyType>().SomeOtherField == 
        //  (new BinaryDeserializer()).Deserialize(package["MyTypeA"]).As<MyTypeA>().SomeField.As<MyTypeB>()
        //  Yet it would be just as easy (albeit memory intentive) to reference the same instances:
        //  (new BinaryDeserializer()).Deserialize(package["root"]).As<MyType>().SomeOtherField !=
        //  (new BinaryDeserializer()).Deserialize(package["MyTypeA"]).As<MyTypeA>().SomeField.As<MyTypeB>()
        if(_package.References.Count >= int.MaxValue)
        {
          throw new InvalidOperationException("too many objects in serialization");
        }
        // The new ID is the index that the slot added below will take.
        _package.ReferenceIDs[reference_] = referenceID = _package.References.Count;
        // If another package already holds the object, the slot gets an Assign entry instead of
        // null. That entry is the Assign token, the string ID of that package's key in this
        // package's table and the object's ID there. SerializeReference then sees a filled slot
        // and writes no body.
        foreach(var o_package in _packages)
        {
          int o_referenceID;
          if(o_package.Value != _package && o_package.Value.ReferenceIDs.TryGetValue(reference_, out o_referenceID))
          {
            AddPackageDependency(o_package.Key);

            MemoryStream stream = new MemoryStream(8);
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((ushort)EVVONEX.Core.Packaging.StackReader.Tokens.Assign);
            writer.Write(GetStringID(o_package.Key));
            writer.Write(o_referenceID);
            _package.References.Add(stream);
            return referenceID;
          }
        }
        // A null slot tells SerializeReference to build the body.
        _package.References.Add(null);
      }
      return referenceID;
    }
    #endregion

    #endregion

    #region Nested Type: Package
    /// <summary>
    /// Per-package tables and primary stream; Write fills the byte counters, which only serve as
    /// statistics.
    /// </summary>
    private class Package
    {
      // Meta
      public bool IsDefault = false;

      public long OverHeadBytes = 0;
      public long TypeBytes = 0;
      public long VersionBytes = 0;
      public long RedirectBytes = 0;
      public long StringBytes = 0;
      public long ReferenceBytes = 0;

      /// <summary>
      /// Writes into Stream, the primary stream holding the package's top-level output.
      /// </summary>
      public BinaryWriter Writer;
      
      /// <summary>
      /// Maps a type to its per-package ID, which is the index of the type's hash in TypeHashes.
      /// </summary>
      public Dictionary<Type, UInt16>           TypeIDs       = new Dictionary<Type, ushort>();
      public List<int>                          TypeHashes    = new List<int>();
      /// <summary>
      /// Type ID to the single non-zero version allowed for it in this package.
      /// </summary>
      public Dictionary<ushort, byte>           Versions      = new Dictionary<ushort, byte>();
      /// <summary>
      /// Reference ID to redirect string.
      /// </summary>
      public Dictionary<int, string>            Redirects     = new Dictionary<int, string>();

      public Dictionary<string, UInt16>         StringIDs     = new Dictionary<string, ushort>();
      public List<string>                       Strings       = new List<string>();
      public Dictionary<object, int>            ReferenceIDs  = new Dictionary<object, int>();
      /// <summary>
      /// Bodies by reference ID: null while unwritten, Marker while in progress or redirected,
      /// otherwise a finished body or an Assign entry.
      /// </summary>
      public List<MemoryStream>                 References    = new List<MemoryStream>();

      public MemoryStream                       Stream        = new MemoryStream();
      
      public Package()
      {
        Writer = new BinaryWriter(Stream);
      }

      // Stats Tracking
      public long TotalBytes { get { return OverHeadBytes + TypeBytes + VersionBytes + StringBytes + ReferenceBytes; } }

      /// <summary>
      /// Calls compile only where UNITY_EDITOR is defined, and the body is empty.
      /// </summary>
      [System.Diagnostics.Conditional("UNITY_EDITOR")]
      public void CountType(Type type_)
      {
      }
    }
    #endregion
  }
}
