/*
 * Draws one hero card. It can be filled from a character UI state through Setup, or from a proto,
 * an RPG proto or a generated hero through the Init overloads. Every path goes through the
 * ProtoCharacter Init, which resets the health bar, the disabled and dead state and the portrait.
 * A card for a null proto deactivates its GameObject. Clicks reach the OnClickCharacter callback
 * only when Setup supplied one and the card is not disabled.
 */
using System;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;

/// <summary>
/// A hero card: portrait, name, level, health; greyed out when disabled, marked when dead.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class RPGCharacterInfoCard : MonoBehaviour
{
    public class State
    {
        public RPGCharacterUIState Character;
        public RPGTeamSelector.Mode Mode;
        public IScriptInspectable Context;
        public bool ShowTooltip;
        public Action<RPGCharacterUIState> OnClickCharacter;
    }

    public dfTextureSprite Portrait;
    public dfLabel NameLabel;
    public dfLabel LevelLabel;
    public dfProgressBar HealthBar;
    public dfSprite DeadIcon;
    public dfSprite Sheen;

    State _state;

    public ProtoCharacter ProtoCharacter { get; private set; }
    public bool Disabled { get; private set; }

    public void Setup(State state_)
    {
        _state = state_;
        var character = state_.Character;
        // The level label is shown only when the state carries a live RPGCharacter.
        Init(character != null ? character.ProtoCharacter : null, character != null && character.RPGCharacter != null);
        if (character != null && character.RPGCharacter != null)
            GuiHelper.SetText(LevelLabel, character.RPGCharacter.ScriptGetAs("level", 0));
        // The tooltip is added only when asked for and a proto was found.
        if (state_.ShowTooltip && ProtoCharacter != null)
            this.AddTooltip(ProtoCharacter);
    }

    public void Init(ProtoCharacter proto_, bool showLevel_ = true)
    {
        ProtoCharacter = proto_;
        // A null proto deactivates the whole card and returns, leaving the labels as they were.
        gameObject.SetActive(proto_ != null);
        if (proto_ == null)
            return;
        GuiHelper.SetText(NameLabel, proto_.FriendlyName);
        GuiHelper.SetVisible(LevelLabel, showLevel_);
        // Each Init hides the health bar and clears the disabled and dead marks, so SetHealth or
        // SetDisabled must be called after Init.
        GuiHelper.SetVisible(HealthBar, false);
        SetDisabled(false);
        // Without an icon the portrait keeps whatever texture it had.
        if (Portrait != null && proto_.UX != null && !string.IsNullOrEmpty(proto_.UX.Icon))
            GuiHelper.LoadTexture(Portrait, proto_.UX.Icon);
    }

    public void Init(ProtoRPGCharacter proto_, bool showLevel_ = true)
    {
        // An RPG proto is drawn as its first-stage character.
        Init(proto_ != null ? proto_.FirstStageCharacter : null, showLevel_);
    }

    /// <summary>
    /// A generated hero, drawn as the override proto when one is given.
    /// </summary>
    public void Init(GeneratedCharacter character_, ProtoCharacter protoOverride_ = null)
    {
        // The override proto wins over the generated hero's own proto.
        Init(protoOverride_ ?? (character_ != null ? character_.Proto as ProtoCharacter : null));
        if (character_ != null && character_.InitParams != null)
            GuiHelper.SetText(LevelLabel, character_.InitParams.GetOrDefaultAs("level", 1));
    }

    public void SetDisabled(bool disabled_, bool dead_ = false)
    {
        Disabled = disabled_;
        var control = GetComponent<dfControl>();
        if (control != null)
            control.Opacity = disabled_ ? 0.5f : 1f;
        // The dead icon is independent of disabled and is hidden unless dead_ is true.
        GuiHelper.SetVisible(DeadIcon, dead_);
    }

    /// <summary>
    /// Health as a fraction of the maximum, 0..1.
    /// </summary>
    public void SetHealth(float health_)
    {
        GuiHelper.SetVisible(HealthBar, true);
        if (HealthBar != null)
            GuiHelper.SetValue(HealthBar, HealthBar.MinValue + Mathf.Clamp01(health_) * (HealthBar.MaxValue - HealthBar.MinValue));
    }

    /// <summary>
    /// A shine crossing the card once, as after a combine.
    /// </summary>
    public void AnimateSheen()
    {
        if (Sheen == null)
            return;
        // The sheen is made visible and then faded out over 0.5.
        GuiHelper.SetVisible(Sheen, true);
        Fader.FadeOut(Sheen, 0.5f);
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        // Init does not reset _state, so a card set up earlier keeps its callback.
        if (_state != null && _state.OnClickCharacter != null && !Disabled)
        {
            _state.OnClickCharacter(_state.Character);
            args_.Use();
        }
    }
}
