using System.Collections.Generic;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;

/// <summary>
/// What a character card shows of one hero: an owned character, or a generated one (another
/// player's hero, a defender), with the dungeon it belongs to when there is one.
/// </summary>
public class RPGCharacterUIState
{
    public RPGCharacter RPGCharacter { get; private set; }
    public GeneratedCharacter GeneratedCharacter { get; private set; }
    public GeneratedDungeon Dungeon { get; private set; }

    public RPGCharacterUIState(RPGCharacter character_, GeneratedDungeon dungeon_)
    {
        Init(character_);
        Dungeon = dungeon_;
    }

    public RPGCharacterUIState(GeneratedCharacter character_)
    {
        GeneratedCharacter = character_;
    }

    /// <summary>
    /// Points the state at an owned character again, as after its runes or stage changed.
    /// </summary>
    public void Init(RPGCharacter character_)
    {
        RPGCharacter = character_;
        GeneratedCharacter = null;
    }

    public ProtoRPGCharacter ProtoRPGCharacter
    {
        get
        {
            if (RPGCharacter != null) return RPGCharacter.ProtoRPGCharacter;
            return GeneratedCharacter != null ? GeneratedCharacter.ProtoRPGCharacter : null;
        }
    }

    public ProtoCharacter ProtoCharacter
    {
        get
        {
            if (RPGCharacter != null) return RPGCharacter.CurrentProto;
            return GeneratedCharacter != null ? GeneratedCharacter.Proto as ProtoCharacter : null;
        }
    }

    /// <summary>
    /// The owned character's runes; a generated character carries none.
    /// </summary>
    public List<GeneratedRune> Runes
    {
        get
        {
            var runes = RPGCharacter != null ? RPGCharacter.Runes : null;
            return runes != null ? runes.ConvertAll(r => (GeneratedRune)r) : new List<GeneratedRune>();
        }
    }
}
