/*
 * Holds per-dungeon counts as three integers that the serializer saves and restores by member
 * name.
 */
using System;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The player's record in one dungeon: runs, wins and the furthest room reached.
	/// </summary>
	public class DungeonStats : IBFSerializable
	{
		public int Runs;
		public int Wins;
		public int BestRoom;

		public byte VERSION { get { return 0; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			serializer_.SerializeMember("Runs", Runs);
			serializer_.SerializeMember("Wins", Wins);
			serializer_.SerializeMember("BestRoom", BestRoom);
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				// Convert.ToInt32 accepts any numeric value the reader produces, such as a long,
				// and throws OverflowException when it is outside Int32 range; unknown member
				// names are ignored.
				case "Runs": Runs = Convert.ToInt32(value_); break;
				case "Wins": Wins = Convert.ToInt32(value_); break;
				case "BestRoom": BestRoom = Convert.ToInt32(value_); break;
			}
		}

		public void PreObjectSerialize() { }
		public void PostObjectDeserialize() { }
		public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
	}
}
