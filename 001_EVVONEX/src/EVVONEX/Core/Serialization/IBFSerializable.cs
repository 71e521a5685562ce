namespace EVVONEX.Core.Serialization
{
  /// <summary>
  /// An object the serializer writes member by member. Deserialize receives each member by name
  /// with the VERSION recorded when it was written (0 when none was recorded).
  /// </summary>
  public interface IBFSerializable
  {
    byte VERSION { get; }
    void Serialize(IBFMemberSerializer serializer_);
    void Deserialize(byte version_, string member_, object value_);
    void PreObjectSerialize();
    void PostObjectDeserialize();
    /// <summary>
    /// Return true to skip the failed member; false makes the read of the object fail.
    /// </summary>
    bool MemberDeserializationError(string member_, System.Exception exception_);
  }

  /// <summary>
  /// The package the object is written to; null keeps it in the current package.
  /// </summary>
  public interface IBFSerializablePackageID
  {
    string PackageID { get; }
  }

  /// <summary>
  /// A value that writes and reads its own bytes.
  /// </summary>
  public interface IBFSerializableValue
  {
    void Serialize(System.IO.BinaryWriter stream);
    void Deserialize(System.IO.BinaryReader stream);
  }
}
