/*
 * Adds dungeon queries over the loaded RPG data: whether a dungeon ends the final campaign region,
 * and whether the sim's reset_dungeon_tokens command currently allows resetting its tokens.
 */
using System;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.Values;
using GameValue = System.Object;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Hammer;

public static class ProtoDungeonExtensions
{
	///<summary>Checks if the protoDungeon is the last dungeon of the game</summary>
	public static bool IsLastDungeon(this ProtoDungeon protoDungeon)
	{
		var lastRegion = RPGData.LoadedData.Campaign.Last();
		if (lastRegion != null && lastRegion.Modes != null && lastRegion.Modes.Count > 0)
		{
			// A dungeon counts as last if it closes the dungeon list of any mode in that region.
			return lastRegion
				   .Modes
				   .Values
				   .Any((list) => list.Dungeons.Last() == protoDungeon);
		}

		return false;
	}

	///<summary>Checks if the dungeon token reset has been disabled</summary>
	public static bool CanResetTokens(this ProtoDungeon protoDungeon)
	{
		var command = RPGData.LoadedData.RPGSimCommands.GetOrDefault<string, ProtoCommand>("reset_dungeon_tokens", null);
		if (command != null)
		{
			// The dungeon's name is passed as dungeon_name; if the command is absent, the result
			// is false.
			return command.Evaluate(Hammer.Sim.Context, values:NamedValues.Create("dungeon_name", protoDungeon.Name)).RequirementsMet();
		}

		return false;
	}
}
