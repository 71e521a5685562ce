/*
 * Keeps a sim-object proto as its integer ProtoID, saved as a single Int32, and looks it up again
 * in the loaded RPG data each time Proto is read.
 */
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.PELMEVEL.Sim
{
    /// <summary>
    /// A proto saved by its ProtoID and found again in the loaded proto data.
    /// </summary>
    public struct SerializableProtoReference : IBFSerializableValue
    {
        public int ProtoID;

        public SerializableProtoReference(ProtoSimObject proto_)
        {
            // A null proto is stored as ID 0, which Proto turns back into null without a lookup.
            ProtoID = proto_ != null ? proto_.ProtoID : 0;
        }

        public ProtoSimObject Proto
        {
            get { return ProtoID != 0 ? RPGData.LoadedData.ProtoSimObjects.GetOrDefault(ProtoID) : null; }
        }

        public void Serialize(BinaryWriter stream)
        {
            stream.Write(ProtoID);
        }

        public void Deserialize(BinaryReader stream)
        {
            // Reads back the single Int32 that Serialize writes, so the two must stay in step.
            ProtoID = stream.ReadInt32();
        }
    }
}
