/*
 * Returns a player's current stage of an RPG character, or its first stage when the player is null
 * or has no such character.
 */
using EVVONEX.PELMEVEL.RPG;

public static class PlayerExtensions
{
	public static ProtoCharacter GetCurrentStageCharacter(this Player player, ProtoRPGCharacter protoRpgCharacter)
	{
		var rpgCharacter = player?.GetCharacter(protoRpgCharacter);
	    return rpgCharacter == null ? protoRpgCharacter.FirstStageCharacter : rpgCharacter.CurrentProto;
	}
}
