using System.Collections.Generic;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The simulation of one dungeon run, apart from the player's: it holds the dungeon and runs
	/// the dungeon commands on it.
	/// </summary>
	public class DungeonSim : Simulation, IBFSerializable
	{
		public Dungeon Dungeon;

		public const string VALUE_SCOPE = "Dungeon";

		public override string ValueScope { get { return VALUE_SCOPE; } }

		public static void RegisterTypes(BFSerializableTypeRegistry reg_)
		{
			reg_.RegisterListType<Character>();
			reg_.RegisterListType<Encounter>();
		}

		/// <summary>
		/// Makes the dungeon from generated_, starts it and enters its first room.
		/// </summary>
		public Dungeon StartDungeon(GeneratedDungeon generated_, Dictionary<string, object> params_ = null)
		{
			Dungeon = new Dungeon(generated_, this, params_);
			Dungeon.Start();
			ProcessCommand(new AdvanceDungeonCommand());
			return Dungeon;
		}

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Dungeon != null) serializer_.SerializeMember("Dungeon", Dungeon);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Dungeon") Dungeon = (Dungeon)value_;
			else base.Deserialize(version_, member_, value_);
		}
	}
}
