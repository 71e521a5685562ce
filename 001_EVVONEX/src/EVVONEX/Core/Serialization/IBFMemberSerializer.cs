/*
 * Serializes one named member of an object, with an optional package ID and sort flag.
 */
namespace EVVONEX.Core.Serialization{
  public interface IBFMemberSerializer{
    void SerializeMember(string member_, object object_, string packageID_ = null, bool sort_ = false);
  }
}
