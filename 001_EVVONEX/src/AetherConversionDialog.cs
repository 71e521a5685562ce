using System;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Core;
using EVVONEX.Stats;
using UnityEngine;

//------------------------------------------------------------------------------
//
//
// Dialog for the Aether Conversion System
//
//
//------------------------------------------------------------------------------

[ProtoName("aether_conversion")]
public class AetherConversionDialog : DialogBase
{
    #region Inspector assigned fields

    [Header("Generics")]                                                // Header for Dialog Generic Controls
    public dfLabel Title;
    public dfLabel Blurb;
    public dfButton CloseButton;
    public SlideIn SlideIn;
    public dfPanel LeftPanel;
    public dfPanel RightPanel;
    public dfPanel VisiblePanel;

    [Header("ConversionCards")]                                             // Header for Conversion Card Scroller
    public BFScrollPanel ScrollPanel;                                       // Scroll Panel
    public GameObject AetherConversionCard;                                 // Conversion Card
    public dfButton ActionButton;
    public dfLabel ConvertAllQuantityLabel;
    public dfLabel ConvertAllLabel;
    public dfLabel NoTokensLabel;
    #endregion Inspector assigned fields

    #region Dialog Setup

    /// <summary>
    /// Carries the dialog's inputs. Each ExcessTierPoints entry is keyed by a proto sim object id,
    /// and its array holds tier points at index 0 and the aether value at index 1, as Setup reads
    /// them.
    /// </summary>
    public class SetupState
    {
        public Dictionary<int, int[]> ExcessTierPoints;
        public Action OkCallback;
        public Action CloseCallback;
        public bool HideLineItems;

        /// <summary>
        /// Returns a ready SetupState unchanged and translates a ScriptSetupState's Params and
        /// Callbacks into one. Anything else, including null, gets the default with an empty
        /// dictionary, so the typed Setup never receives null from here.
        /// </summary>
        public static SetupState FromObject(object obj)
        {
            var setupState = obj as SetupState;
            if (setupState != null)
            {
                return setupState;
            }

            var scriptState = obj as ScriptSetupState;
            if (scriptState != null)
            {
                // The default is returned before Callbacks are read, so a script state without
                // Params also loses its ok and close effects.
                if (scriptState.Params == null)
                {
                    return CreateDefault();
                }

                setupState = new SetupState
                {
                    ExcessTierPoints = scriptState.Params.GetOrDefaultAs<Dictionary<int, int[]>>("excess_tier_points") ?? new Dictionary<int, int[]>(),
                    HideLineItems = scriptState.Params.GetOrDefaultAs<bool>("hide_line_items")
                };

                var okEffects = scriptState.Callbacks.GetOrDefault("ok");
                if (okEffects != null)
                {
                    // The lambda captures scriptState, so the effects run later with that Context
                    // when the dialog invokes the callback, not during conversion.
                    setupState.OkCallback = () => okEffects.Execute(scriptState.Context);
                }

                var closeEffects = scriptState.Callbacks.GetOrDefault("close");
                if (closeEffects != null)
                {
                    setupState.CloseCallback = () => closeEffects.Execute(scriptState.Context);
                }

                return setupState;
            }

            return CreateDefault();
        }

        public static SetupState CreateDefault()
        {
            return new SetupState { ExcessTierPoints = new Dictionary<int, int[]>() };
        }
    }


    /// <summary>
    /// Turns the untyped state into a SetupState before running the typed overload.
    /// </summary>
    public override void Setup(
            object state_,
            System.Action callback_ = null)
    {
        Setup(SetupState.FromObject(state_), callback_);
    }

    private void Setup(SetupState state_,
        System.Action callback_)
    {
        if(state_ == null)
            throw new ArgumentNullException("state_");

        // Show, Close and OnClick all read _state, so Setup has to run before any of them.
        _state = state_;

        Blurb.Text = RPGData.LocString("aether_conversion_blurb");
        Title.Text = RPGData.LocString("aether_conversion_title");
        NoTokensLabel.Text = RPGData.LocString("aether_conversion_notokens");
        ConvertAllLabel.Text = RPGData.LocString("aether_convert_ok");

        // Builds one card state per entry. The key must exist in ProtoSimObjects and the array
        // needs at least two elements. The `as` cast leaves Character null when the object is not
        // a ProtoRPGCharacter.
        _conversionCardSetupStates = _state.ExcessTierPoints.BFSelect(et => new AetherConversionCard.SetupState
                    {
                        Character = RPGData.LoadedData.ProtoSimObjects[et.Key] as ProtoRPGCharacter,
                        TierPoints = et.Value[0],
                        AetherValue = et.Value[1],
                        OnClick = OnClickCharacter,
                    });
        // Reset so that calling Setup again does not add to the previous total. For example,
        // aether values 1200 and 300 sum to 1500, which N0 formats with group separators, such as
        // "1,500".
        _sum = 0;

        foreach (var state in _conversionCardSetupStates)
        {
            _sum += state.AetherValue;
        }
        
        // update the ConvertAllQuantityLabel
        ConvertAllQuantityLabel.Text = RPGData.LocStringFormat("aether_total_quantity",_sum.ToString("N0"));

        // switch appearance depending on whether there are any tokens
        var controls = GetComponentsInChildren<ControlAppearanceChanger>(true);
        foreach(var control in controls)
        {
            // Passing true to GetComponentsInChildren includes inactive children. Every changer
            // gets the same state, chosen only by whether there are any entries at all.
            control.GotoState(_conversionCardSetupStates.Count == 0 ? "no_tokens" : "has_tokens");
        }

        // initialize the ScrollPanel
        ScrollPanel.Init<AetherConversionCard.SetupState>(AetherConversionCard,
            _conversionCardSetupStates, (control, state) => 
            {
                var card = control.GetComponent<AetherConversionCard>();
                card.Setup(state);
            });

        // Runs only after the labels, appearance and cards are in place.
        if (callback_ != null)
        {
            callback_();
        }
    }

    public override void Show()
    {
        base.Show();

        // With line items hidden, the left panel is deactivated, the right panel is re-anchored to
        // the top centre, and the visible width is fixed at 830.
        if (_state.HideLineItems)
        {
            GuiHelper.SetActive(LeftPanel, false);
            RightPanel.Anchor = dfAnchorStyle.Top | dfAnchorStyle.CenterHorizontal;
            VisiblePanel.Width = 830;
        }

        SlideIn.Init();
        SlideIn.PlayIn();

        StatsTracking.LogAetherUI("open", _sum);
    }

    /// <summary>
    /// Treats the back button like the close button and returns true.
    /// </summary>
    public override bool OnHardwareBackButtonClicked()
    {
        Close();

        return true;
    }

    /// <summary>
    /// Logs the close with the total and invokes CloseCallback. Nothing here hides the dialog
    /// itself, so dismissal depends on the callback that was supplied.
    /// </summary>
    private void Close()
    {
        StatsTracking.LogAetherUI("closed", _sum);
        
        if (_state.CloseCallback != null)
        {
            _state.CloseCallback();
        }
    }

    public void OnClick(dfControl control_,
                        dfMouseEventArgs args_)
    {
        // Clicks are ignored while input is disabled.
        if (!InputEnabled)
            return;

        if (args_.Source == CloseButton)
        {
            Close();
        }
        else if (args_.Source == ActionButton)
        {
            // The action button only runs OkCallback. It does not log a close or call Close.
            if (_state.OkCallback != null)
            {
                _state.OkCallback();
            }
        }
    }
    #endregion Dialog Setup

    private void OnClickCharacter(ProtoRPGCharacter character_)
    {
        // if input to this dialog not enabled, or state not setup, don't do anything
        if (!InputEnabled || _state == null)
            return;

    }

    #region Private class and function members

    private SetupState _state;

    /// <summary>
    /// The total aether value across all cards, reported to stats tracking when the dialog opens
    /// and closes.
    /// </summary>
    private int _sum; //for stats

    private List<AetherConversionCard.SetupState> _conversionCardSetupStates;

    #endregion Private class and function members
}
