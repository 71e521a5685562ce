/*
 * Shows a rune's name, level and star text, or hides the whole box when given no rune.
 */
using UnityEngine;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// A rune's name, level and stars.
/// </summary>
public class RuneStatsBox : MonoBehaviour
{
    public dfLabel NameLabel;
    public dfLabel LevelLabel;
    public dfLabel StarsLabel;

    public void Init(GeneratedRune rune_)
    {
        gameObject.SetActive(rune_ != null);
        if (rune_ == null)
            return;
        // A rune without a proto shows an empty name.
        GuiHelper.SetText(NameLabel, rune_.Proto != null ? rune_.Proto.GetDisplayName() : string.Empty);
        GuiHelper.SetText(LevelLabel, RPGData.LocStringFormat("ability_level", rune_.Level));
        GuiHelper.SetText(StarsLabel, RPGUIHelpers.BuildStarsText(rune_.Stars));
    }
}
