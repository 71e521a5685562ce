using UnityEngine;

/// <summary>
/// A tab of a row of tabs: the focused one stands raised by FocusOffset, the others rest at their
/// first position.
/// </summary>
[RequireComponent(typeof(dfButton))]
public class TabButton : MonoBehaviour
{
    public float FocusOffset = 6f;

    Vector3? _initial;

    public bool IsFocused { get; private set; }

    /// <summary>
    /// Focuses this button's tab and unfocuses its siblings'.
    /// </summary>
    public static void Focus(dfButton button_)
    {
        if (button_ == null)
            return;
        var parent = button_.Parent;
        if (parent != null)
        {
            foreach (var sibling in parent.Controls)
            {
                var tab = sibling.GetComponent<TabButton>();
                if (tab != null)
                    tab.SetFocused(sibling == button_);
            }
        }
        var own = button_.GetComponent<TabButton>();
        if (own != null)
            own.SetFocused(true);
    }

    /// <summary>
    /// Takes the current position, as after a relayout, as the resting one.
    /// </summary>
    public void ResetInitialPosition()
    {
        _initial = GetComponent<dfControl>().RelativePosition;
        SetFocused(IsFocused);
    }

    void SetFocused(bool focused_)
    {
        var control = GetComponent<dfControl>();
        if (_initial == null)
            _initial = control.RelativePosition;
        IsFocused = focused_;
        control.RelativePosition = _initial.Value - new Vector3(0f, focused_ ? FocusOffset : 0f, 0f);
    }
}
