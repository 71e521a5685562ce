/*
 * A synced user command that, when the simulation processes it, adds a player to or removes a
 * player from the simulation's ignore list, creating the list on first use. Its action, player ID
 * and optional name are written after the base command's members and read back by member name.
 */
using System;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
    /// <summary>The player starts or stops ignoring another player; the server keeps the same list.</summary>
    public class ModifyIgnoreListCommand : UserCommand, IBFSerializable
    {
        public enum ModifyAction
        {
            Add,
            Remove,
        }

        public ModifyAction Action;
        public long BFID;
        public string Name;

        /// <summary>
        /// Set here so that both constructors mark the command as needing sync, including the
        /// parameterless one used when loading.
        /// </summary>
        public ModifyIgnoreListCommand() { RequiresSync = true; }

        public ModifyIgnoreListCommand(ModifyAction action_, long bfid_, string name_ = null) : this()
        {
            Action = action_;
            BFID = bfid_;
            Name = name_;
        }

        public override void OnProcess(Simulation sim_)
        {
            var sim = (RPGSim)sim_;
            sim.IgnoreList = sim.IgnoreList ?? new PlayerIgnoreList();
            if (Action == ModifyAction.Add)
                sim.IgnoreList.Add(BFID, Name, Time);
            else
                sim.IgnoreList.Remove(BFID);
        }

        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            serializer_.SerializeMember("Action", Action);
            serializer_.SerializeMember("BFID", BFID);
            // Name is written only when set, so a null name loads back as null.
            if (Name != null) serializer_.SerializeMember("Name", Name);
        }

        public new void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Action": Action = (ModifyAction)value_; break;
                case "BFID": BFID = Convert.ToInt64(value_); break;
                case "Name": Name = (string)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }
    }
}
