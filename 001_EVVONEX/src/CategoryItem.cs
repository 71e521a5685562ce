/*
 * Drives one row of a dfGUI category list. Setup copies a State object's strings, flags, color and
 * icons onto the row's labels and sprites, and keeps that State for later clicks and checks. When
 * the state is selected, or when a click toggles a row whose HasSubSelection is set, the row opens
 * a tier panel. That panel holds nested CategoryItem rows, one per entry in Tiers, each set up
 * with its own State. Clicks arriving through OnClick go either to the row's toggle-and-callback
 * path or, for the row's button, straight to the OnClick callback. Setup has to run before
 * SetChecked and the click paths, since they read the stored state.
 */
using System;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Hammer;
using UnityEngine;

public class CategoryItem : MonoBehaviour
{
    public enum Size
    {
        Small,
        Medium,
        Large
    }

    /// <summary>
    /// Plain data describing a row; Setup keeps a reference to it rather than a copy, and
    /// SetChecked writes Checked back into it.
    /// </summary>
    public class State
    {
        public DialogBase BaseDialog;

        /// <summary>
        /// Title string or [color red]like this[/color]
        /// 
        /// Recommended to have maximum 2 lines
        /// </summary>
        public string Title;

        /// <summary>
        /// Subtitle string or [color red]like this[/color]
        /// 
        /// Recommended to have maximum 2 lines
        /// </summary>
        public string Subtitle;

        /// <summary>
        /// Path to icon asset
        /// </summary>
        public string Icon;

        /// <summary>
        /// Sprite string as defined  like this: 
        /// 
        /// the_sprite_name
        /// </summary>
        public string Sprite;

        /// <summary>
        /// Amount string or [color red]like this[/color]
        /// </summary>
        public string Amount;

        /// <summary>
        /// Separator title is displayed above the category
        /// 
        /// e.g. 'Active'
        /// </summary>
        public string SeparatorTitle;

        /// <summary>
        /// Set string to show a button above the title
        /// </summary>
        public string ButtonText;

        /// <summary>
        /// Set to true to show selection marker
        /// </summary>
        public bool Selected;

        /// <summary>
        /// Set to true to show checkmark
        /// </summary>
        public bool Checked;

        /// <summary>
        /// Show expanded selection
        /// </summary>
        public bool HasSubSelection;

        /// <summary>
        /// Shows a separator to the next category
        /// </summary>
        public bool LineSeparator;

        /// <summary>
        /// Show notice sprite
        /// </summary>
        public bool ShowNoticeSprite;

        /// <summary>
        /// Passed unchanged to OnToggled whenever a click opens or closes the tier panel.
        /// </summary>
        public ProtoUX RuneCategory;

        /// <summary>
        /// Color is displayed on category background
        /// </summary>
        public Color Color;

        /// <summary>
        /// Registers a click callback for item
        /// </summary>
        public Action OnClick;

        /// <summary>
        /// Tier rows are built in the dictionary's enumeration order; the int keys are only used to
        /// look up each ProtoRune.
        /// </summary>
        public Dictionary<int, ProtoRune> Tiers;
        /// <summary>
        /// Called with the clicked tier row as argument; the parent's SelectedTier is only updated
        /// when this callback is set.
        /// </summary>
        public Action<CategoryItem> OnTierSelected;

        /// <summary>
        /// Receives RuneCategory and the new open state (true when the tier panel was just shown)
        /// after each toggle.
        /// </summary>
        public Action<ProtoUX, bool> OnToggled;

        public RuneIconBox.State RuneState;

        /// <summary>
        /// Medium unless set; SetHeight uses it to pick the collapsed row height.
        /// </summary>
        public Size Size = Size.Medium;
    }

    public dfPanel Panel;
    public dfSprite CategoryBG;
    public dfPanel CategoryPanel;
    public dfLabel Title;
    public dfPanelFlowLayout TitleFlowLayout;
    public dfLabel Subtitle;
    public dfLabel Amount;
    public dfLabel SeparatorTitle;

    public dfTextureSprite Texture;
    public dfSprite Sprite;
    public dfSprite LineSeparator;
    public dfSprite NoticeSprite;
    public dfSprite CheckSprite;

    public dfPanel TierPanel;
    public dfControl SelectedPanel;

    public dfButton Button;
    public dfLabel ButtonLabel;

    public GameObject RuneTierGameObject;

    [Header("Rune Icon Box")]
    public dfControl RuneAnchor;
    public GameObject RuneIconBoxPrefab;

    [Space(20f)]
    private State _state;
    /// <summary>
    /// Created on the first Setup that has a RuneState and a prefab, then reused on later Setup
    /// calls and only shown or hidden.
    /// </summary>
    private RuneIconBox _runeIconBox;
    /// <summary>
    /// Starts false; SetSelected only changes SelectedPanel visibility when the requested value
    /// differs from this.
    /// </summary>
    private bool _selected;
    /// <summary>
    /// Whether the tier panel was opened by clicking; flipped on each click of a row with
    /// HasSubSelection.
    /// </summary>
    private bool _toggled;

    /// <summary>
    /// Tier row currently showing the selection marker, so the next tier click can clear it.
    /// </summary>
    private CategoryItem _selectedTierItem;

    public State SetupState
    {
        get { return _state; }
    }

    public RuneIconBox RuneIconBox
    {
        get { return _runeIconBox; }
    }

    /// <summary>
    /// On a parent row, the rune of the last clicked tier; on a tier row, the rune that row stands
    /// for.
    /// </summary>
    public ProtoRune SelectedTier { get; private set; }

    public void Setup(State state_)
    {
        _state = state_;

        // Only a null SeparatorTitle hides the label; an empty string still shows it.
        var showSeparatorTitle = _state.SeparatorTitle != null;
        GuiHelper.SetVisible(SeparatorTitle, showSeparatorTitle);
        GuiHelper.SetText(SeparatorTitle, _state.SeparatorTitle);

        GuiHelper.SetVisible(LineSeparator, _state.LineSeparator);

        if (Button != null)
        {
            // The button's parent container is shown only when ButtonText is non-null.
            GuiHelper.SetVisible(Button.Parent, _state.ButtonText != null);
            GuiHelper.SetText(ButtonLabel, _state.ButtonText);
        }

        GuiHelper.SetText(Title, state_.Title);
        GuiHelper.SetText(Subtitle, state_.Subtitle);
        GuiHelper.SetActive(Subtitle, state_.Subtitle != null);
        GuiHelper.SetText(Amount, _state.Amount);
        // Amount and the checkmark share a slot; SetChecked below shows exactly one of them.
        GuiHelper.SetVisible(Amount, !_state.Checked);

        SetColor(_state.Color);

        // The icon texture and the sprite are each shown only when their path or name is non-null.
        GuiHelper.SetVisible(Texture, _state.Icon != null);
        GuiHelper.LoadTexture(Texture, _state.Icon);

        GuiHelper.SetVisible(Sprite, _state.Sprite != null);
        GuiHelper.SetSprite(Sprite, _state.Sprite);

        GuiHelper.SetVisible(NoticeSprite, _state.ShowNoticeSprite);
        SetChecked(_state.Checked);

        if (_state.RuneState != null && RuneIconBoxPrefab != null)
        {
            // Instantiated once under RuneAnchor with its scale reset to one; later Setup calls
            // reuse it.
            if (_runeIconBox == null)
            {
                _runeIconBox = RuneAnchor.AddPrefab(RuneIconBoxPrefab).GetComponent<RuneIconBox>();
                _runeIconBox.transform.localScale = Vector3.one;
            }

            _runeIconBox.Setup(_state.RuneState);
            _runeIconBox.SetVisible(true);
        }
        else if (_runeIconBox != null)
        {
            _runeIconBox.SetVisible(false);
        }

        // A selected row opens its tier panel, which sets the row height itself; otherwise the
        // collapsed height from Size is applied.
        if (_state.Selected)
        {
            ShowSubSelection();
        }
        else
        {
            SetHeight();
        }
        
        // Lays out again after texts and visibility changed, so the title flow fits the new
        // content.
        if (TitleFlowLayout != null)
        {
            Title.Parent.PerformLayout();
            TitleFlowLayout.PerformLayout();
        }
    }

    /// <summary>
    /// Shows either the checkmark or Amount, and writes the value back into the shared State.
    /// </summary>
    public void SetChecked(bool setChecked)
    {
        GuiHelper.SetVisible(CheckSprite, setChecked);
        GuiHelper.SetVisible(Amount, !setChecked);
        _state.Checked = setChecked;
    }

    /// <summary>
    /// Sets only the outer Panel height from Size, then lays out the title's parent again.
    /// </summary>
    private void SetHeight()
    {
        // heights should be identical as defined in the prefab's default values
        switch (_state.Size)
        {
            case Size.Small:
                Panel.Height = 17f;
                break;
            case Size.Medium:
                Panel.Height = 56f;
                break;
            case Size.Large:
                Panel.Height = 83f;
                break;
        }
        Title.Parent.PerformLayout();
    }

    /// <summary>
    /// Places both Sprite and Texture rightPadding units left of the sprite parent's right edge,
    /// keeping their vertical positions; for example, a parent 300 wide with padding 40 puts both
    /// at x = 260.
    /// </summary>
    public void OffsetSprite(int rightPadding)
    {
        var pos = Sprite.RelativePosition;
        Sprite.RelativePosition = new Vector2(Sprite.Parent.Width - rightPadding, pos.y);
        var pos2 = Texture.RelativePosition;
        Texture.RelativePosition = new Vector2(Sprite.Parent.Width - rightPadding, pos2.y);
    }

    /// <summary>
    /// Syncs TierPanel's children with Tiers. Existing child rows are reused by index, missing ones
    /// are created from RuneTierGameObject, and leftovers are removed, so reopening does not pile
    /// up rows.
    /// </summary>
    private void ShowSubSelection()
    {
        var idx = 0;

        if (_state.Tiers != null)
        {
            foreach (var tier in _state.Tiers.Keys)
            {
                CategoryItem tierBox;
                if (TierPanel.Controls.Count > idx)
                {
                    tierBox = TierPanel.Controls[idx].GetComponent<CategoryItem>();
                }
                else
                {
                    tierBox = TierPanel.AddPrefab(RuneTierGameObject).GetComponent<CategoryItem>();
                }

                var protoRune = _state.Tiers[tier];
                
                // The click handler captures this iteration's tierBox and protoRune: it records
                // the tier, notifies OnTierSelected, then moves the selection marker from the
                // previous tier row to this one. Tiers the player lacks materials for get a grey
                // title.
                tierBox.Setup(new State
                    {
                        BaseDialog = _state.BaseDialog,
                        OnClick = () =>
                            {
                                if (_state.OnTierSelected != null)
                                {
                                    SelectedTier = protoRune;
                                    _state.OnTierSelected(tierBox);
                                }
                                
                                if(_selectedTierItem != null)
                                {
                                    _selectedTierItem.SetSelected(false);
                                }
                                
                                tierBox.SetSelected(true);
                                _selectedTierItem = tierBox;
                            },
                        Title = (Hammer.Sim.Player.HasMaterialsForRune(protoRune) ? protoRune.UX.FriendlyName : "[color #aaaaaa]" +protoRune.UX.FriendlyName),
                        Selected = false,
                        Color = GuiHelper.ToColor32(protoRune.Slot.Color),
                        RuneState = new RuneIconBox.State {Rune = null, Interactive = false}
                    });

                // Set after Setup so the tier row knows its rune, which Refresh later uses to
                // recolor its title.
                tierBox.SelectedTier = protoRune;
                tierBox.TierPanel.Width = 350;

                // The tier's rune box gets the slot color as its border, is made non-interactive,
                // and loads the rune icon from cache.
                if (tierBox.RuneIconBox != null)
                {
                    GuiHelper.SetColor(tierBox.RuneIconBox.GenericBorder, GuiHelper.ToColor32(protoRune.Slot.Color));
                    tierBox.RuneIconBox.Panel.IsInteractive = false;
                    GuiHelper.LoadCachedRuneTexture(protoRune.UX.Icon, tierBox.RuneIconBox.RuneTexture);
                }

                idx++;
            }
        }

        // Trimming from the end keeps lower indices valid; with no tiers idx stays 0 and every
        // child is removed.
        for (var removeIdx = TierPanel.Controls.Count - 1; removeIdx >= idx; removeIdx--)
        {
            TierPanel.RemoveControl(TierPanel.Controls[removeIdx]);
        }

        GuiHelper.SetVisible(TierPanel, true);
        // Height is a base of 167 plus 50 per tier row, for example 3 tiers give 317, and the
        // whole row takes that height.
        TierPanel.Height = 167 + 50 * TierPanel.Controls.Count;
        Panel.Height = TierPanel.Height;
    }

    /// <summary>
    /// Re-checks materials for SelectedTier and greys the title when they are lacking; does nothing
    /// until a tier is set.
    /// </summary>
    public void Refresh()
    {
        if (SelectedTier != null)
        {
            GuiHelper.SetText(Title, Hammer.Sim.Player.HasMaterialsForRune(SelectedTier) ? SelectedTier.UX.FriendlyName : "[color gray]" + SelectedTier.UX.FriendlyName);
        }
    }

    /// <summary>
    /// Restores the size-based height before hiding the tier panel.
    /// </summary>
    private void HideSubSelection()
    {
        SetHeight();
        GuiHelper.SetVisible(TierPanel, false);
    }

    private void SetColor(Color color)
    {
        GuiHelper.SetColor(CategoryBG, color);
    }

    public void SetSelected(bool selected)
    {
        if (_selected == selected)
        {
            return;
        }

        GuiHelper.SetVisible(SelectedPanel, selected);
        _selected = selected;
    }

    /// <summary>
    /// Ignored before Setup, when the state has neither callback, or when the owning dialog is
    /// missing or has input disabled.
    /// </summary>
    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if (_state == null)
        {
            return;
        }

        if (_state.OnClick == null && _state.OnToggled == null)
        {
            return;
        }

        if (_state.BaseDialog == null || !_state.BaseDialog.InputEnabled)
        {
            return;
        }

        // Clicks on the row itself toggle the tier panel (with HasSubSelection) and then fire
        // OnClick; clicks on Button fire only OnClick; clicks from other children do nothing.
        if (args_.Source.gameObject == gameObject)
        {
            if (_state.HasSubSelection)
            {
                if (_toggled)
                {
                    HideSubSelection();
                }
                else
                {
                    ShowSubSelection();
                }

                // Flipped after showing or hiding, so OnToggled receives the new state.
                _toggled = !_toggled;

                if (_state.OnToggled != null)
                {
                    _state.OnToggled(_state.RuneCategory, _toggled);
                }
            }

            if (_state.OnClick != null)
            {
                _state.OnClick();
            }
        }
        else if (args_.Source == Button)
        {
            if (_state.OnClick != null)
            {
                _state.OnClick();
            }
        }
    }
}
