/*
 * Runs a UI button that evaluates a configured ProtoCommand against a context and shows its first
 * cost, enables itself, and queues the command when clicked or held. Configuration comes either
 * from script parameters in InitFromProtoControl or from a State passed straight to Setup, which
 * stores it and calls Refresh. Refresh is the central step: it re-evaluates requirements and
 * costs, rebinds change subscriptions so that later resource changes trigger it again, updates the
 * label text and sets the enabled flag. Clicks and hold-repeat events go through DoAction, which
 * either queues the command or, on failure, offers a purchase or shows the collected errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Hammer;
using UnityEngine;


public class ProtoActionButton : EVVONEX.PELMEVEL.ProtoData.BFWidget, IScriptInspectable
{
    /// <summary>
    /// Settings for one button, filled by InitFromProtoControl or by a caller of Setup. The
    /// delegates are optional; null ones fall back to defaults in DoAction and SetText.
    /// </summary>
    public class State
    {
        public ProtoCommand ProtoAction;
        public ProtoCommand HoldAction;
        public List<Cost> AdditionalCosts;
        public List<IBindable> AdditionalDependencies;
        public IScriptInspectable Context;
        public Dictionary<string, object> Params;
        public Action<object> OnCostRefreshed;

        public bool LeaveText;
        public bool SupressPopups;
        public bool StayEnabledIfRequirementsNotMet;
        public bool StayEnabledIfCostsNotMet;
        public bool BindRefreshToCostResource = true;
        public TimeSpan RefreshInterval;
        public string RequirementsNotMetString;
        public string Prefix = string.Empty;
        /// <summary>
        /// Outer format for SetText: {0} is Prefix and {1} is the cost text, so Prefix "Buy" with
        /// cost "150" gives "Buy 150".
        /// </summary>
        public string FormatString = "{0} {1}";
        /// <summary>
        /// Used only when the button has no Sprite; {0} receives the cost resource's icon name and
        /// {1} the gold-coloured amount.
        /// </summary>
        public string CostFormatString = "[sprite \"{0}\"] {1}";
        public string ZeroCostString;
        public bool OmitZeroCost;
        public bool AllowHoldPress;
        public float HoldPressInitialDelay = 0.5f;
        public float HoldPressActionFrequency = 0.1f;
        /// <summary>
        /// When set, its result replaces every other text choice in SetText, including the cost and
        /// RequirementsNotMetString.
        /// </summary>
        public Func<State, string> GetText;
        /// <summary>
        /// Receives the code that queues the command and decides whether and when to run it;
        /// DefaultPreProcess simply runs it at once.
        /// </summary>
        public Action<Action> PreProcess;
        public Action<Action> PreHoldProcess;
        public Action<State> OnProcessed;
        public Action<State> OnHoldProcessed;
        public Action OnHoldPressEnd;

        public Color32 LabelColor = Color.white;
    }


    private GetterSetter<string> _Text_GetterSetter;

    /// <summary>
    /// Setup overwrites this and the next two fields from the State or from the action's UX params,
    /// so these initial values matter only before Setup runs.
    /// </summary>
    public float HoldPressInitialDelay = 0.25f;
    public float HoldPressActionFrequency = 0.1f;
    public dfButton Button;
    public dfLabel Label;
    public dfLabel ResourceLabel;
    public dfControl ButtonRoot;
    public dfSprite Sprite;
    public DialogBase ParentDialog;
    public ButtonGlow Glow;

    public bool AllowHoldPress;
    /// <summary>
    /// Null until Setup runs; Refresh, the script accessors and the input handlers check it before
    /// doing anything.
    /// </summary>
    private ProtoActionButton.State _state;
    private List<Cost.Data> _costs;
    private List<IBindable> _costDependencies;
    private List<IBindable> _additionalDependencies;
    private bool _isHoldPressActive;
    private float _nextPressTime;
    private bool _commandQueued;
    /// <summary>
    /// Script-visible wrappers over the matching properties; the EvalResult setter raises their
    /// OnChange so bound script values update after each evaluation.
    /// </summary>
    private BindableGetter<bool> _requirementsMet;
    private BindableGetter<bool> _costsMet;
    private BindableGetter<bool> _canExecute;

    private bool _setEnabled = true;

    private List<LocalizedString> _requirementErrors = new List<LocalizedString>();
    private List<LocalizedString> _costErrors = new List<LocalizedString>();
    private ProtoAction.EvalResult _evalResult;
    private Context _proxyContext;
    /// <summary>
    /// Cleared by DoAction for the length of its own Refresh and queueing, so dependency changes
    /// raised in that window don't start a nested Refresh.
    /// </summary>
    private bool _refreshOnDependencyChanged = true;


    public ProtoActionButton()
    {
        _requirementsMet = new BindableGetter<bool>(() => RequirementsMet);
        _costsMet = new BindableGetter<bool>(() => CostsMet);
        _canExecute = new BindableGetter<bool>(() => CanExecute);
    }


    private GetterSetter<string> Text_GetterSetter
    {
        get
        {
            // Built lazily on first use and then cached, so scripts keep getting the same bindable
            // object for "text".
            return _Text_GetterSetter
                   ?? (_Text_GetterSetter = new GetterSetter<string>(
                       () => Text, v => { Text = v.CastToType<string>(); }, "UX", true));
        }
    }


    #region IScriptInspectable


    public object ScriptGet(object key_)
    {
        // A null key is mapped to a null switch value and falls through to the default branch,
        // which asks the ScriptDefault object instead.
        switch (key_ == null ? null : key_.ToString())
        {
            case "action":
                return Action;
            case "can_execute":
                return _canExecute;
            case "costs_met":
                return _costsMet;
            case "game_object":
                return ScriptDefault;
            case "params":
                return Params;
            case "requirements_met":
                return _requirementsMet;
            case "text":
                return Text_GetterSetter;
            case "ux":
                return UX;
            default:
                return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
        }
    }


    public bool ScriptIsSet(object key_)
    {
        // Reports true for every key this class answers itself; any other key counts as set only
        // if the ScriptDefault object reports it as set.
        switch (key_ == null ? null : key_.ToString())
        {
            case "action":
                return true;
            case "can_execute":
                return true;
            case "costs_met":
                return true;
            case "game_object":
                return true;
            case "params":
                return true;
            case "requirements_met":
                return true;
            case "text":
                return true;
            case "ux":
                return true;
            default:
                return ScriptDefault != null
                       && ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
        }
    }


    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_ == null ? null : key_.ToString())
        {
            case "action":
                result_ = Action;
                return true;
            case "can_execute":
                result_ = _canExecute;
                return true;
            case "costs_met":
                result_ = _costsMet;
                return true;
            case "game_object":
                result_ = ScriptDefault;
                return true;
            case "params":
                result_ = Params;
                return true;
            case "requirements_met":
                result_ = _requirementsMet;
                return true;
            case "text":
                result_ = Text_GetterSetter;
                return true;
            case "ux":
                result_ = UX;
                return true;
            default:
                // Keys this class does not handle are looked up on ScriptDefault; result_ is set
                // to null and false is returned when that object is not inspectable.
                var inspectable = ScriptDefault.AsScriptInspectable();
                if (inspectable != null)
                {
                    return inspectable.ScriptTryGet(key_, out result_);
                }

                result_ = null;
                return false;
        }
    }


    #endregion


    public List<Cost.Data> CostData
    {
        get
        {
            // The cost list is filled only by Refresh, so the first read runs one; it stays null
            // if no State has been set up yet.
            if (_costs == null)
            {
                Refresh();
            }
            return _costs;
        }
    }

    public bool SetEnabled
    {
        private get { return _setEnabled; }
        // Turning the flag on re-runs Refresh, because the real enabled state also depends on
        // requirements and costs; turning it off disables the button directly.
        set
        {
            _setEnabled = value;
            if (_setEnabled)
            {
                Refresh();
            }
            else
            {
               Button.SetEnabled(false);
            }
        }
    }

    public string Text
    {
        get { return Label.Text; }
        // Writes reach the label only while LeaveText is set; otherwise Refresh writes the label
        // from the cost or UX text and would replace anything written here.
        set { if (_state.LeaveText) Label.SetText(value); }
    }


    public bool RequirementsMet
    {
        get { return ProtoActionHelpers.RequirementsMet(EvalResult); }
    }

    public bool CostsMet
    {
        get { return ProtoActionHelpers.CostsMet(EvalResult); }
    }

    public bool CanExecute
    {
        // EvalResult is combined with |= in Refresh, so any failure flag added next to Passed
        // makes this equality false.
        get { return EvalResult == ProtoAction.EvalResult.Passed; }
    }

    public ProtoAction.EvalResult EvalResult
    {
        get { return _evalResult; }
        // Every assignment notifies all three bindable getters, even when the new value equals the
        // old one.
        private set
        {
            _evalResult = value;
            _requirementsMet.OnChange.Invoke();
            _costsMet.OnChange.Invoke();
            _canExecute.OnChange.Invoke();
        }
    }

    public ProtoCommand Action
    {
        get { return _state == null ? null : _state.ProtoAction; }
    }

    public Dictionary<string, object> Params
    {
        get { return _state == null ? null : _state.Params; }
    }

    public bool IsVisible
    {
        get { return ButtonRoot != null && ButtonRoot.IsVisible; }
        set { if (ButtonRoot != null) ButtonRoot.SetVisible(value); }
    }


    protected override void Start()
    {
        base.Start();
        // Start may run before Setup; a button configured without an action or a context starts
        // out disabled.
        if (_state == null) return;
        if (_state.ProtoAction == null || _state.Context == null)
        {
            Button.SetEnabled(false);
        }
    }

    public override void InitFromProtoControl(ProtoControl protoControl_, IScriptInspectable context_)
    {
        base.InitFromProtoControl(protoControl_, context_);

        var widget = protoControl_ as ProtoWidget;
        if (widget == null) return;

        // The initializer is evaluated in a child context where "widget" refers to this button, so
        // parameter expressions can read the button itself.
        var context = new Context(context_);
        context.Set("widget", this);

        var initializer = widget.GetInitializer(context);

        var glow = initializer.Param("glow", false);
        // The glow component is kept only when the "glow" parameter is true; otherwise it is
        // destroyed and Setup skips the glow wiring.
        if (!glow && Glow != null)
        {
            Destroy(Glow);
            Glow = null;
        }

        var state = new ProtoActionButton.State();
        state.ProtoAction = initializer.Param<ProtoCommand>("proto_action")
            ?? RPGData.LoadedData.RPGSimCommands.GetOrDefault(initializer.Param<string>("rpgsim_command"));
        state.AdditionalCosts = initializer.Param("additional_costs", state.AdditionalCosts);
        state.AdditionalDependencies = initializer.Param("depends_on", state.AdditionalDependencies);
        state.Context = initializer.Param("context", EVVONEX.Hammer.Hammer.Sim.Context);
        state.Params = initializer.Param("action_params", state.Params);
        state.LeaveText = initializer.Param("leave_text", state.LeaveText);
        state.SupressPopups = initializer.Param("suppress_popups", state.SupressPopups);
        state.StayEnabledIfRequirementsNotMet = initializer.Param("enabled_if_requirements_unmet", state.StayEnabledIfRequirementsNotMet);
        state.StayEnabledIfCostsNotMet = initializer.Param("enabled_if_costs_unmet", state.StayEnabledIfCostsNotMet);
        state.BindRefreshToCostResource = initializer.Param("bind_to_cost", state.BindRefreshToCostResource);
        state.RequirementsNotMetString = initializer.Param("requirements_not_met_string", state.RequirementsNotMetString);
        state.LabelColor = initializer.Param("label_color", state.LabelColor);
        state.Prefix = initializer.Param("prefix", state.Prefix);
        state.OmitZeroCost = initializer.Param("omit_zero_cost", state.OmitZeroCost);
        state.FormatString = initializer.Param("format_string", state.FormatString);
        state.CostFormatString = initializer.Param("cost_format_string", state.CostFormatString);
        // Giving repeat_delay or repeat_interval turns repeating on by default; an explicit
        // "repeat" parameter still overrides it, for example repeat=false with repeat_delay=1
        // keeps repeating off.
        state.AllowHoldPress = initializer.Param("repeat", state.AllowHoldPress || initializer.HasParam("repeat_delay") || initializer.HasParam("repeat_interval"));
        state.HoldPressInitialDelay = initializer.Param("repeat_delay", state.HoldPressInitialDelay);
        state.HoldPressActionFrequency = initializer.Param("repeat_interval", state.HoldPressActionFrequency);
        // With LeaveText the label is written once here and Refresh leaves it alone; otherwise the
        // fixed text is supplied through GetText, which SetText prefers over the cost text.
        if (initializer.HasParam("text"))
        {
            if (state.LeaveText)
            {
                Label.SetText(initializer.Param<string>("text"));
            }
            else
            {
                state.GetText = s => initializer.Param<string>("text");
            }
        }
        state.OnProcessed = initializer.Effect<State>("on_processed", "state");
        state.OnHoldProcessed = initializer.Effect<State>("on_hold_processed", "state");
        state.OnCostRefreshed = initializer.Effect<object>("cost_refreshed", "amount");

        state.RefreshInterval = initializer.Param("refresh_interval", default(TimeSpan));

        Setup(state);
    }


    public void Setup(ProtoActionButton.State state_, DialogBase parent_ = null)
    {
        ParentDialog = parent_ ?? ParentDialog;
        if (ParentDialog == null)
        {
            // When no parent dialog was given or set before, the transform chain is searched
            // upwards for the nearest DialogBase, whose InputEnabled flag later gates clicks.
            for (var t = transform.parent; ParentDialog == null && t != null; t = t.parent)
            {
                ParentDialog = t.gameObject.GetComponent<DialogBase>();
            }
        }

        _state = state_;
        // The proxy context pairs the action with its context and params; it is used for the
        // additional costs and for purchase lookups.
        _proxyContext = _state.ProtoAction != null
            ? _state.ProtoAction.BuildProxyContext(_state.Context, _state.Params)
            : null;

        var ux = state_.ProtoAction != null
                    && state_.ProtoAction.UX != null ? state_.ProtoAction.UX.Params : null;
        // UX params declared on the action override the State's repeat settings, so the action's
        // own definition wins over widget configuration.
        AllowHoldPress = ux.GetOrDefaultAs("repeat", state_.AllowHoldPress);
        HoldPressActionFrequency = ux.GetOrDefaultAs("repeat_interval", state_.HoldPressActionFrequency);
        HoldPressInitialDelay = ux.GetOrDefaultAs("repeat_delay", state_.HoldPressInitialDelay);
        Label.SetColor(_state.LabelColor);
        // Default click sound is switched off; DoAction plays "ui_error" itself on failures.
        Button.UseDefaultClickSound = false;
        Refresh();

        if (Glow != null)
        {
            RPGUIHelpers.LinkVisibilityToEnabled(Button, Glow.GetComponent<dfControl>());
            // The glow is shown and played only when the button becomes visible while both costs
            // and requirements are met.
            RPGUIHelpers.LinkVisibility(Button, (control, visible) =>
            {
                if (visible && CostsMet && RequirementsMet)
                {
                    Glow.GetComponent<dfControl>().SetVisible(true);
                    Glow.Play();
                }
                else
                {
                    Glow.GetComponent<dfControl>().SetVisible(false);
                }
            });
        }

        // A positive RefreshInterval adds polling, covering changes that do not raise OnChange on
        // any subscribed dependency.
        if (_state.RefreshInterval > TimeSpan.Zero)
        {
            var self = GetComponent<dfControl>();
            self.Poll(_state.RefreshInterval, c =>
            {
                Refresh();
            });
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Refresh();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Handlers added to shared bindables in Refresh are removed here so a destroyed button is
        // not refreshed by later changes.
        if (_costDependencies != null)
        {
            _costDependencies.ForEach(d => d.OnChange -= DependencyChanged);
        }

        if (_additionalDependencies != null)
        {
            _additionalDependencies.ForEach(d => d.OnChange -= DependencyChanged);
        }
    }

    private void DependencyChanged()
    {
        if (_refreshOnDependencyChanged)
        {
            Refresh();
        }
    }

    public void Refresh()
    {
        if (_state == null) return;

        _requirementErrors.Clear();
        _costErrors.Clear();

        // Handlers are removed before being added again further down; without this each Refresh
        // would add another handler and later changes would refresh several times.
        if (_additionalDependencies != null)
        {
            _additionalDependencies.ForEach(d => d.OnChange -= DependencyChanged);
        }

        if (_state.ProtoAction != null && _state.Context != null)
        {
            // Evaluate fills the two error lists that DoAction later joins into a message box.
            EvalResult = _state.ProtoAction.Evaluate(_state.Context, _state.Params, _requirementErrors, _costErrors);

            _additionalDependencies = _state.AdditionalDependencies;
            if (_additionalDependencies != null)
            {
                _additionalDependencies.ForEach(d => d.OnChange += DependencyChanged);
            }

            _costs = _state.ProtoAction.GetCosts(_state.Context, _state.Params);

            if (_state.AdditionalCosts != null)
            {
                // Additional costs are checked against the proxy context; a failure adds the
                // CostsFailed flag and its errors join the action's own cost errors.
                if (!_state.AdditionalCosts.EvaluateAll(_proxyContext, _costErrors))
                {
                    EvalResult |= ProtoAction.EvalResult.CostsFailed;
                }

                _costs = _state.AdditionalCosts.EvaluateCosts(_proxyContext, _costs);
            }

            if (_costs != null && _costs.Count > 0)
            {
                if (_state.BindRefreshToCostResource)
                {
                    // The old cost subscriptions are dropped and the list reused, so only
                    // resources of the current costs trigger Refresh.
                    if (_costDependencies != null)
                    {
                        _costDependencies.ForEach(d => d.OnChange -= DependencyChanged);
                    }
                    else
                    {
                        _costDependencies = new List<IBindable>(_costs.Count);
                    }
                    _costDependencies.Clear();

                    for (var i = 0; i < _costs.Count; ++i)
                    {
                        var bindable = _costs[i].Resource as IBindable;
                        if (bindable != null)
                        {
                            _costDependencies.Add(bindable);
                            bindable.OnChange += DependencyChanged;
                        }
                    }
                }

                // Only the first cost is displayed; its amount is cast to int and shown in red
                // when that cost is not met.
                var icon = (_costs[0].Resource as BaseValue)?.Proto.Icon;
                var costAmt = _costs[0].Amount.CastOrDefault<int>();
                var costString = LocalizedString.FormatNumber(costAmt, true);
                if (!_costs[0].CostMet)
                {
                    costString = "[color red]{0}[/color]".Fmt(costString);
                }

                if (Sprite != null)
                {
                    // A zero cost with OmitZeroCost blanks the sprite and calls SetText(null),
                    // which leaves only the Prefix; any other amount shows the icon and amount.
                    if (costAmt > 0 || !_state.OmitZeroCost)
                    {
                        if (icon != null)
                        {
                            Sprite.SpriteName = icon;
                        }
                        if (!_state.LeaveText)
                        {
                            SetText(costString);
                        }
                    }
                    else if (!_state.LeaveText)
                    {
                        Sprite.SpriteName = string.Empty;
                        SetText(null);
                    }
                }
                else if (!_state.LeaveText)
                {
                    if (icon != null)
                    {
                        // Without a sprite the icon is embedded in the text: with the default
                        // format this gives the sprite markup for the icon followed by the amount
                        // in gold, which SetText then joins with the Prefix.
                        costString = _state.CostFormatString.Fmt(icon, "[color gold]" + costString + "[/color]");
                    }
                    if (Label != null)
                    {
                        Label.ColorizeSymbols = true;
                    }
                    SetText((costAmt > 0 || !_state.OmitZeroCost) ? costString : null);
                }

                // Shows the current amount of the first cost's resource, not the price.
                ResourceLabel.SetText(_costs[0].Resource.Get().CastToType<int>().ToString());

                // ZeroCostString is written straight to the label after SetText, so it overrides
                // the cost text and ignores Prefix, GetText and LeaveText.
                if (costAmt == 0 && _state.ZeroCostString != null)
                {
                    Label.SetText(_state.ZeroCostString);
                }

                if (_state.OnCostRefreshed != null)
                {
                    _state.OnCostRefreshed(_costs[0].Amount);
                }
            }
            else if (!_state.LeaveText)
            {
                var ux = _state.ProtoAction.UX;
                // Without costs the label takes the action's "button_text" UX string, or the
                // built-in empty string when no UX exists or the key is missing.
                SetText((string)(ux != null ? ux.Strings.GetOrDefault(
                    "button_text", BuiltInStrings.Instance.EMPTY_STRING) : BuiltInStrings.Instance.EMPTY_STRING));
            }
            // Enabled only while SetEnabled is true and each of requirements and costs is either
            // met or explicitly allowed to fail; the cost check here asks the action directly
            // rather than using CostsMet.
            Button.SetEnabled(_setEnabled && ((_state.StayEnabledIfRequirementsNotMet || RequirementsMet)
                && (_state.StayEnabledIfCostsNotMet || Action.CostsMetWithoutPurchaseFlow(_state.Context, _state.Params))));

            // Written last and without the prefix, so this message replaces the cost or UX text
            // whenever requirements fail.
            if (!RequirementsMet && _state.RequirementsNotMetString != null)
            {
                SetText(_state.RequirementsNotMetString, false);
            }
        }
        else
        {
            Button.SetEnabled(false);
        }
    }

    private void SetText(string cost, bool usePrefix = true)
    {
        // Choice order: GetText if set; Prefix alone when the cost text is empty; the bare cost
        // when the prefix is skipped; FormatString when both apply; otherwise empty. Example:
        // usePrefix false with an empty cost gives an empty string.
        var str = _state.GetText != null ? _state.GetText(_state)
                : usePrefix && cost.IsNullOrEmpty() ? _state.Prefix
                : !usePrefix && !cost.IsNullOrEmpty() ? cost
                : usePrefix && !cost.IsNullOrEmpty() ? string.Format(_state.FormatString, _state.Prefix, cost)
                : string.Empty;

        if (Label != null)
        {
            // Markup parsing is enabled so the color and sprite tags built in Refresh are
            // rendered.
            Label.ProcessMarkup = true;
            Label.SetText(str);
        }
        else
        {
            Button.SetText(str);
        }
    }

    private bool DisplayInsufficientResourceIfSupported()
    {
        // Only the first unmet cost is offered for purchase.
        var cost = _costs.First(c => !c.CostMet);
        var items = RPGUIHelpers.GetShopItems(cost.Cost, _proxyContext, true);
        // Returns false when no shop item can cover that cost, which makes DoAction fall back to
        // the error popup.
        if (items == null || items.Count == 0) return false;

        EVVONEX.Hammer.Hammer.AttemptCostPurchase(cost.Cost, _proxyContext, status =>
        {
            // The action is retried only after a successful purchase and while the button's game
            // object still exists.
            if (this.gameObject != null && status == ProtoShopItem.PurchaseStatus.Succeeded)
            {
                DoAction(false);
            }
        }, true);

        return true;
    }


    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if (_state == null || !Button.IsEnabled) return;

        // The event is consumed before the dialog check, so a click on a disabled dialog is still
        // used up but does nothing.
        args_.Use();

        if (ParentDialog != null && !ParentDialog.InputEnabled) return;

        DoAction(false);
    }


    public void OnMouseHover(dfControl control_, dfMouseEventArgs args_)
    {
        if (!AllowHoldPress) return;

        if (_state == null || !Button.IsEnabled) return;

        // The first hover event only arms the timer; the action fires on later hover events once
        // HoldPressInitialDelay has passed, then at most once per HoldPressActionFrequency.
        // Example: delay 0.25 and interval 0.1 give the first repeat at 0.25 s and the next ones
        // 0.1 s apart.
        if (!_isHoldPressActive)
        {
            _isHoldPressActive = true;
            _nextPressTime = Time.realtimeSinceStartup + HoldPressInitialDelay;
            return;
        }

        _isHoldPressActive = true;
        if (Time.realtimeSinceStartup < _nextPressTime) return;

        _nextPressTime = Time.realtimeSinceStartup + HoldPressActionFrequency;
        args_.Use();

        if (ParentDialog != null && !ParentDialog.InputEnabled) return;

        DoAction(true);
    }

    public void OnMouseUp(dfControl control_, dfMouseEventArgs args_)
    {
        if (!AllowHoldPress) return;

        if (_state == null || !Button.IsEnabled) return;

        // Only a press that actually started repeating triggers OnHoldPressEnd; a plain click
        // returns here.
        if (!_isHoldPressActive) return;

        _isHoldPressActive = false;

        _state.OnHoldPressEnd.SafeInvoke();
    }

    private void DefaultPreProcess(Action action_)
    {
        action_();
    }

    private void DoAction(bool isHoldAction)
    {
        _refreshOnDependencyChanged = false;
        // Refreshing first makes the checks below use current requirements, costs and enabled
        // state instead of values from the last refresh.
        Refresh();

        if (RequirementsMet && CostsMet)
        {
            // _commandQueued blocks a second queue until the completion callback of the first
            // command clears it, which matters for fast hold-repeats.
            if (!_commandQueued && Button.IsEnabled)
            {
                if (isHoldAction)
                {
                    (_state.PreHoldProcess ?? _state.PreProcess ?? DefaultPreProcess)(() =>
                    {
                        _commandQueued = true;
                        // Hold presses use HoldAction, PreHoldProcess and OnHoldProcessed when set
                        // and fall back to the normal ones otherwise.
                        EVVONEX.Hammer.Hammer.UX.QueueUserCommand(_state.HoldAction ?? _state.ProtoAction, _state.Params, () =>
                        {
                            (_state.OnHoldProcessed ?? _state.OnProcessed).SafeInvoke(_state);
                            Refresh();
                            _commandQueued = false;
                        });
                    });
                }
                else
                {
                    (_state.PreProcess ?? DefaultPreProcess)(() =>
                    {
                        _commandQueued = true;
                        EVVONEX.Hammer.Hammer.UX.QueueUserCommand(_state.ProtoAction, _state.Params, () =>
                        {
                            _state.OnProcessed.SafeInvoke(_state);
                            Refresh();
                            _commandQueued = false;
                        });
                    });
                }
            }
        }
        else if (!RequirementsMet || !DisplayInsufficientResourceIfSupported())
        {
            // SupressPopups only silences requirement failures with a sound; cost failures still
            // show the message box.
            if (_state.SupressPopups && !RequirementsMet)
            {
                AudioController.Play("ui_error");
            }
            else
            {
                var errors = new List<LocalizedString>(_requirementErrors.Count + _costErrors.Count);
                errors.AddRange(_requirementErrors);
                errors.AddRange(_costErrors);
                // When neither list holds an error, no sound or message is shown.
                if (errors.Count > 0)
                {
                    AudioController.Play("ui_error");
                    UIManager.Instance.ShowMessageBox(
                        MessageBox.ButtonState.CheckOnly,
                        string.Empty,
                        errors.Join("\n").ToString());
                }
            }
        }
        // Restores dependency-driven refreshing; the queued command's completion callback runs its
        // own Refresh.
        _refreshOnDependencyChanged = true;
    }
}
