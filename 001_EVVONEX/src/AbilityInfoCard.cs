/*
 * Shows one ability on a card and routes clicks on its action button back to whoever built the
 * card. Init keeps the State and fills the icon, name and level labels from its ProtoAbility.
 * OnClick hands that same State object to its OnClickAction, so the caller can tell which ability
 * was picked from Type, Index and Level.
 */
using System;
using UnityEngine;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// An ability's icon, name and level; its action button hands the state to the caller.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class AbilityInfoCard : MonoBehaviour
{
    public class State
    {
        public RPGCharacter.AbilityType Type;
        public int Index;
        public int Level;
        public int MaxLevel;
        public ProtoAbility ProtoAbility;
        public Action<State> OnClickAction;
    }

    public dfTextureSprite Icon;
    public dfLabel NameLabel;
    public dfLabel LevelLabel;
    public dfButton ActionButton;

    State _state;

    public void Init(State state_)
    {
        // The state is kept before the null check, so a card with no ProtoAbility still answers
        // clicks, though its labels keep whatever text they had.
        _state = state_;
        if (state_.ProtoAbility == null)
            return;
        if (Icon != null)
            GuiHelper.LoadCachedAbilityTexture(state_.ProtoAbility, Icon);
        GuiHelper.SetText(NameLabel, state_.ProtoAbility.FriendlyName);
        // The level is shown as current over maximum, e.g. Level 3 and MaxLevel 5 give "3/5".
        GuiHelper.SetText(LevelLabel, state_.Level + "/" + state_.MaxLevel);
    }

    public void ShowActionButton(bool show_)
    {
        GuiHelper.SetActive(ActionButton, show_);
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        // Only clicks that came from ActionButton count, and only after Init has run. Use() marks
        // the event as handled once the callback has run.
        if (_state != null && args_.Source == ActionButton && _state.OnClickAction != null)
        {
            _state.OnClickAction(_state);
            args_.Use();
        }
    }
}
