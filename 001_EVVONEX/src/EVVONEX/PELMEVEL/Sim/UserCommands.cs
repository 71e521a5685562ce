/*
 * Defines commands that the simulation processes: creating an object from a proto under an
 * optional parent, running a list of effects with parameters, and a base class for commands
 * allowed only in a debug environment. Each OnProcess first runs the base processing and then does
 * its own work. Serialize writes the base members first, then its own members, and skips those
 * still at their defaults. Deserialize hands any name it does not know to the base class, so base
 * members round-trip through the same switch.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.PELMEVEL.Sim
{
    /// <summary>
    /// Creates an object from its proto under the object with ParentID when processed; nothing when
    /// that parent has left the simulation. As a player's request, or queued by the simulation
    /// (Simulation.CreateSimObjectCommand).
    /// </summary>
    public class SimObjectCreateCommand : UserCommand, IBFSerializable, IBFSerializablePackageID
    {
        public ProtoSimObject Proto;
        /// <summary>
        /// -1 means no parent, and the object is then created with a null parent.
        /// </summary>
        public int ParentID = -1;
        public Dictionary<string, object> Params;

        public override void OnProcess(Simulation sim_)
        {
            base.OnProcess(sim_);
            // The parent is looked up only when an ID is set. If ParentID is 7 and object 7 is
            // gone, parent is null and nothing is instantiated.
            var parent = ParentID != -1 ? sim_.GetSimObjectByID(ParentID) : null;
            if (ParentID == -1 || parent != null) Proto.Instantiate(parent, sim_, Params);
        }

        /// <summary>
        /// Because these classes list IBFSerializable themselves, calls made through the interface
        /// reach these new members rather than the hidden base ones.
        /// </summary>
        public new byte VERSION { get { return 0; } }

        string IBFSerializablePackageID.PackageID { get { return null; } }

        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            serializer_.SerializeMember("Proto", Proto);
            // ParentID is written only when it is set. On reading, its absence leaves the field at
            // -1.
            if (ParentID != -1) serializer_.SerializeMember("ParentID", ParentID);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public new void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Proto": Proto = (ProtoSimObject)value_; break;
                // Convert.ToInt32 accepts whatever numeric type the serializer hands back for this
                // member.
                case "ParentID": ParentID = Convert.ToInt32(value_); break;
                case "Params": Params = (Dictionary<string, object>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }
    }

    /// <summary>
    /// Runs effects in the simulation's context, with Params in front, when processed.
    /// </summary>
    public class EffectCommand : SimCommand, IBFSerializable, IBFSerializablePackageID
    {
        public List<Effect> Effects;
        public Dictionary<string, object> Params;

        public EffectCommand() { }

        /// <summary>
        /// Time is the inherited field from SimCommand. Setting it here lets a command be built
        /// ready to queue.
        /// </summary>
        public EffectCommand(List<Effect> effects_, Dictionary<string, object> params_, DateTime time_)
        {
            Effects = effects_;
            Params = params_;
            Time = time_;
        }

        public override void OnProcess(Simulation sim_)
        {
            base.OnProcess(sim_);
            // The new Context is built from this command's Params and the simulation's own
            // context.
            Effects.ExecuteAll(new Context(Params, sim_.Context));
        }

        public new byte VERSION { get { return 0; } }

        string IBFSerializablePackageID.PackageID { get { return null; } }

        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Effects != null) serializer_.SerializeMember("Effects", Effects);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public new void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Effects": Effects = (List<Effect>)value_; break;
                case "Params": Params = (Dictionary<string, object>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }
    }

    /// <summary>
    /// A developer command; it runs only in a debug environment.
    /// </summary>
    public abstract class DevContextCommand : UserCommand
    {
        public override void PreProcess(Simulation sim_)
        {
            // The check runs before base.PreProcess, so no base preprocessing happens outside a
            // debug environment.
            if (!Simulation.DebugEnv) throw new InvalidOperationException(GetType().Name + " runs only in a debug environment");
            base.PreProcess(sim_);
        }
    }
}
