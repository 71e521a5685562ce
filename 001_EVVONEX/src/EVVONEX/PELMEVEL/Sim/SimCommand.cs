using System;
using System.Collections.Generic;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.Sim
{
    /// <summary>
    /// A step of the simulation, run when the simulation's clock reaches Time. PreProcess runs just
    /// before OnProcess and may refuse the command by throwing.
    /// </summary>
    public class SimCommand : IBFSerializable, IComparable<SimCommand>
    {
        public DateTime Time;

        /// <summary>
        /// Orders the simulation's queue by Time.
        /// </summary>
        public int CompareTo(SimCommand other_)
        {
            return Time.CompareTo(other_.Time);
        }

        public virtual void PreProcess(Simulation sim_) { }

        public virtual void OnProcess(Simulation sim_) { }

        public byte VERSION { get { return 0; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            serializer_.SerializeMember("Time", Time);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Time": Time = (DateTime)value_; break;
                default: throw new InvalidOperationException("unexpected member '" + member_ + "'");
            }
        }

        public virtual void PreObjectSerialize() { }
        public virtual void PostObjectDeserialize() { }
        public virtual bool MemberDeserializationError(string member_, Exception exception_) { return false; }

        public override string ToString()
        {
            return GetType().Name + " @" + Time.ToString("o");
        }
    }

    /// <summary>
    /// A command the player issues. ServerFirst: the server must accept it before the client runs
    /// it; RequiresSync: the client must sync with the server after running it.
    /// </summary>
    public abstract class UserCommand : SimCommand, IBFSerializable
    {
        public enum Modes { Live, Replay, Validate }

        public Modes Mode;
        public bool RequiresSync;
        public bool ServerFirst;
        public Dictionary<string, object> ValidationData;

        public static void RegisterTypes(BFSerializableTypeRegistry reg_)
        {
            reg_.Register(typeof(Modes), () => Modes.Live);
        }

        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Mode != Modes.Live) serializer_.SerializeMember("Mode", Mode);
            if (RequiresSync) serializer_.SerializeMember("RequiresSync", RequiresSync);
            if (ServerFirst) serializer_.SerializeMember("ServerFirst", ServerFirst);
            if (ValidationData != null) serializer_.SerializeMember("ValidationData", ValidationData);
        }

        public new void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Mode": Mode = (Modes)value_; break;
                case "RequiresSync": RequiresSync = (bool)value_; break;
                case "ServerFirst": ServerFirst = (bool)value_; break;
                case "ValidationData": ValidationData = (Dictionary<string, object>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }
    }
}
