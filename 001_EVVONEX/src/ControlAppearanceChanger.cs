/*
 * Switches the dfControl on the same object between named appearances (colour, opacity, visibility
 * and, for sprites, the sprite name). The first GotoState records the control's own look as the
 * base, and GotoBaseState puts that look back. CurrentState names the look that is on, or is null
 * at the base.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named looks of the control beside it (colour, opacity, sprite, shown); GotoState puts one on,
/// GotoBaseState brings back the look the control had first.
/// </summary>
public class ControlAppearanceChanger : MonoBehaviour
{
    [Serializable]
    public class Appearance
    {
        public string Name;
        public Color32 Color = new Color32(255, 255, 255, 255);
        public float Opacity = 1f;
        public bool Visible = true;
        public string Sprite;
    }

    public List<Appearance> States = new List<Appearance>();

    Appearance _base;

    public string CurrentState { get; private set; }

    public void GotoState(string name_)
    {
        // List.Find returns the first match, so with duplicate names the later entries are never
        // used. An unknown name changes nothing, including CurrentState.
        var state = States.Find(s => s.Name == name_);
        if (state == null)
            return;
        var control = GetComponent<dfControl>();
        // The base is recorded only once, before the first change, so it is always the control's
        // original look and not an earlier state.
        if (_base == null)
            _base = new Appearance { Color = control.Color, Opacity = control.Opacity, Visible = control.IsVisible, Sprite = control is dfSprite ? ((dfSprite)control).SpriteName : null };
        Apply(control, state);
        CurrentState = name_;
    }

    public void GotoBaseState()
    {
        // Before any GotoState there is no base to restore, so only CurrentState is cleared.
        if (_base != null)
            Apply(GetComponent<dfControl>(), _base);
        CurrentState = null;
    }

    static void Apply(dfControl control_, Appearance look_)
    {
        control_.Color = look_.Color;
        control_.Opacity = look_.Opacity;
        control_.IsVisible = look_.Visible;
        // A null Sprite, or a control that is not a dfSprite, keeps the sprite it has.
        if (look_.Sprite != null && control_ is dfSprite)
            ((dfSprite)control_).SpriteName = look_.Sprite;
    }
}
