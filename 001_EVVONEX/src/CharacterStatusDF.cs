using UnityEngine;
using EVVONEX.Core.BFScript;

/// <summary>
/// A character's status bar in the dungeon HUD: its name and health, read each frame while it
/// is linked to the character.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class CharacterStatusDF : MonoBehaviour
{
    public dfLabel NameLabel;
    public dfProgressBar HealthBar;

    public CharacterUX Character { get; private set; }

    public void SetAssociatedCharacter(CharacterUX character_, bool animate_)
    {
        Character = character_;
        var control = GetComponent<dfControl>();
        if (control != null)
            control.IsVisible = character_ != null;
        if (character_ != null && character_.Proto != null)
            GuiHelper.SetText(NameLabel, character_.Proto.FriendlyName);
    }

    void Update()
    {
        if (Character == null || HealthBar == null)
            return;
        GuiHelper.SetValue(HealthBar, HealthBar.MinValue + Mathf.Clamp01(Character.ScriptGetAs("health", 1f)) * (HealthBar.MaxValue - HealthBar.MinValue));
    }
}
