using UnityEngine;

/// <summary>
/// The mark over a character that an ability would hit: its state shows as one of three marks,
/// none when the target is invalid.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class TargetingIndicator : MonoBehaviour
{
    public enum TargetState { Invalid, Weak, Neutral, Strong }

    public dfSprite Weak;
    public dfSprite Neutral;
    public dfSprite Strong;

    TargetState _state;

    public CharacterUX Character { get; private set; }

    public TargetState State
    {
        get { return _state; }
        set
        {
            _state = value;
            GuiHelper.SetVisible(Weak, value == TargetState.Weak);
            GuiHelper.SetVisible(Neutral, value == TargetState.Neutral);
            GuiHelper.SetVisible(Strong, value == TargetState.Strong);
        }
    }

    public void SetAssociatedCharacter(CharacterUX character_)
    {
        Character = character_;
        State = TargetState.Invalid;
    }
}
