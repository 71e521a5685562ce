/*
 * Shows a hero's portrait and name from a ProtoCharacter and keeps that proto in the
 * ProtoCharacter property. Init takes a generated character and passes its proto on to InitLight,
 * which does the actual display.
 */
using UnityEngine;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;

/// <summary>
/// A small hero portrait.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class CharacterIconBox : MonoBehaviour
{
    public dfTextureSprite Portrait;
    public dfLabel NameLabel;

    public ProtoCharacter ProtoCharacter { get; private set; }

    public void Init(GeneratedCharacter character_)
    {
        // A null character, or one whose Proto is not a ProtoCharacter, reaches InitLight as null.
        InitLight(character_ != null ? character_.Proto as ProtoCharacter : null);
    }

    /// <summary>
    /// Only the portrait and name of the proto.
    /// </summary>
    public void InitLight(ProtoCharacter proto_)
    {
        ProtoCharacter = proto_;
        // With a null proto the property is cleared, but the name and portrait keep their old
        // contents.
        if (proto_ == null)
            return;
        GuiHelper.SetText(NameLabel, proto_.FriendlyName);
        // The portrait is loaded only when the proto has UX data with a non-empty icon name.
        if (Portrait != null && proto_.UX != null && !string.IsNullOrEmpty(proto_.UX.Icon))
            GuiHelper.LoadTexture(Portrait, proto_.UX.Icon);
    }
}
