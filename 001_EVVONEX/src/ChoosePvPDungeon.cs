/*
 * Lists PvP opponents as banners, lets the player refresh that list or refill raid tickets, and
 * opens a scouting dialog for the chosen opponent. Setup turns the incoming state (a SetupState or
 * a script-supplied ScriptSetupState) into _state, hooks raid ticket changes to UpdateButtons and
 * configures both action buttons; banners are not built there. SetupOpponents builds banners only
 * while the dialog is showing, so Show builds them on first display or when _opponentsPending
 * records a change made while hidden. Assigning Opponents, from scripts or after a refresh
 * command, rebuilds banners and button visibility. A scout button click finds its opponent in
 * _buttonInfos and pushes ScoutPvPDungeonDialog, whose accept callback hands that opponent to
 * _state.OnSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.PELMEVEL.RPG.Generated;
using static EVVONEX.PELMEVEL.RPG.RPGSim;
using EVVONEX.Core;
using EVVONEX.Core.Values;
using EVVONEX.Hammer;
using EVVONEX.Stats;
using Underscore = System.Linq.Enumerable;
using UnityEngine;
using Object = UnityEngine.Object;








/// <summary>
/// The ProtoName attribute ties this dialog class to the name choose_pvp_dungeon.
/// </summary>
[EVVONEX.PELMEVEL.ProtoData.ProtoName("choose_pvp_dungeon")]
public class ChoosePvPDungeon : DialogBase, IScriptInspectable
{
    /// <summary>
    /// Carries the opponent list and selection callback into the dialog; to scripts it exposes only
    /// DEBUG_opponent.
    /// </summary>
    public class SetupState : IScriptInspectable
    {
        // Debug Values...
        public string       DEBUGOpponent;

        /// <summary>
        /// May be null; SetupOpponents then builds no banners and UpdateButtons hides the refresh
        /// button.
        /// </summary>
        public List<PVPDungeonInfo> Opponents;
        /// <summary>
        /// Receives the opponent when the scouting dialog is accepted; while null, OnClick ignores
        /// every click except the back button.
        /// </summary>
        public Action<PVPDungeonInfo> OnSelect;

        public object ScriptGet(object key_)
        {
            // A null key becomes the empty string, which matches no case and ends in the
            // ArgumentException below with "<null>" as its message.
            switch (key_?.ToString() ?? "")
            {
                case "DEBUG_opponent":  return DEBUGOpponent;
            }

            throw new ArgumentException(key_?.ToString() ?? "<null>");
        }

        public bool ScriptIsSet(object key_)
        {
            // Reports true for DEBUG_opponent even when DEBUGOpponent holds null; every other key
            // reports false.
            switch (key_?.ToString() ?? "")
            {
                case "DEBUG_opponent":  return true;
            }

            return false;
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString() ?? "")
            {
                case "DEBUG_opponent":  result_ = DEBUGOpponent; return true;
            }

            result_ = null;
            return false;
        }

        /// <summary>
        /// Returns a SetupState unchanged; a ScriptSetupState is converted by reading its
        /// "opponents" parameter (null when absent) and building OnSelect from its "select"
        /// callback; any other input, null included, yields null.
        /// </summary>
        public static SetupState FromObject(object state_)
        {
            var state = state_ as SetupState;
            if (state == null)
            {
                var scriptState = state_ as ScriptSetupState;
                if (scriptState != null)
                {
                    state = new SetupState() {
                        Opponents   = scriptState.Param<List<PVPDungeonInfo>>("opponents", null),
                        OnSelect    = scriptState.Callback<PVPDungeonInfo>("select", "opponent")
                    };
                }
            }

            return state;
        }
    }

    /// <summary>
    /// The setter runs in a fixed order: refresh the refresh button, store the list, rebuild
    /// banners (or mark them pending while hidden), then recompute button visibility, which depends
    /// on the new list's count.
    /// </summary>
    public List<PVPDungeonInfo> Opponents
    {
        get { return _state.Opponents; }

        set
        {
            RefreshOpponents.Refresh();
            _state.Opponents = value;
            SetupOpponents(_state.Opponents);
            UpdateButtons();
        }
    }

    /// <summary>
    /// Built lazily by ScriptMethod_Subscribe and reused afterwards.
    /// </summary>
    private ScriptFunction _ScriptMethod_Subscribe;
    /// <summary>
    /// Created on the first "opponents" lookup and reused, so repeated lookups return the same
    /// object; its setter goes through the Opponents property, so script writes also rebuild
    /// banners.
    /// </summary>
    private GetterSetter<List<PVPDungeonInfo>> _Opponents_GetterSetter;

    /// <summary>
    /// Known keys are answered here; any other key goes to ScriptDefault's inspectable, and the
    /// result is null when ScriptDefault gives none.
    /// </summary>
    public object ScriptGet(object key_)
    {
        switch (key_?.ToString())
        {
            case "input_enabled":           return _scriptInputEnabled;
            case "is_focused":              return _scriptFocused;
            case "is_showing":              return _scriptShowing;
            case "name":                    return Name;
            case "opponents":               return _Opponents_GetterSetter ?? (_Opponents_GetterSetter = new GetterSetter<List<PVPDungeonInfo>>(() => Opponents, v => Opponents = v.CastToType<List<PVPDungeonInfo>>(), "UX", true));
            case "pending_asset_requests":  return PendingAssetRequests;
            case "resources":               return ResourceWidgets;
            case "shown_before":            return ShownBefore;
            case "state":                   return _state;
            case "subscribe":               return ScriptMethod_Subscribe;
            case "ux_dialog":               return this.UXDialog;
        }

        return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
    }

    public bool ScriptIsSet(object key_)
    {
        switch (key_?.ToString())
        {
            case "input_enabled":           return true;
            case "is_focused":              return true;
            case "is_showing":              return true;
            case "name":                    return true;
            case "opponents":               return true;
            case "pending_asset_requests":  return true;
            case "resources":               return true;
            case "shown_before":            return true;
            case "state":                   return true;
            case "subscribe":               return true;
            case "ux_dialog":               return true;
        }

        // False when ScriptDefault is null, otherwise its answer decides.
        return ScriptDefault != null && ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
    }

    /// <summary>
    /// Same keys as ScriptGet, but reports through the return value whether the key was found
    /// instead of returning null.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_?.ToString())
        {
            case "input_enabled":           result_ = _scriptInputEnabled; return true;
            case "is_focused":              result_ = _scriptFocused; return true;
            case "is_showing":              result_ = _scriptShowing; return true;
            case "name":                    result_ = Name; return true;
            case "opponents":               result_ = _Opponents_GetterSetter ?? (_Opponents_GetterSetter = new GetterSetter<List<PVPDungeonInfo>>(() => Opponents, v => Opponents = v.CastToType<List<PVPDungeonInfo>>(), "UX", true)); return true;
            case "pending_asset_requests":  result_ = PendingAssetRequests; return true;
            case "resources":               result_ = ResourceWidgets; return true;
            case "shown_before":            result_ = ShownBefore; return true;
            case "state":                   result_ = _state; return true;
            case "subscribe":               result_ = ScriptMethod_Subscribe; return true;
            case "ux_dialog":               result_ = this.UXDialog; return true;
        }

        var inspectable = ScriptDefault.AsScriptInspectable();
        if (inspectable != null)
            return inspectable.ScriptTryGet(key_, out result_);

        result_ = null;
        return false;
    }

    /// <summary>
    /// Static, so the reflection lookup of Subscribe happens once for all instances, while the
    /// ScriptFunction bound to this instance is cached per dialog.
    /// </summary>
    private static System.Reflection.MethodInfo _ScriptMethod_Subscribe_info_;
    private ScriptFunction ScriptMethod_Subscribe
    {
        get
        {
            _ScriptMethod_Subscribe_info_ = _ScriptMethod_Subscribe_info_ 
                ?? GetType().GetMethod<Func<IScriptInspectable, Expression[], IBindable>>("Subscribe", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);

            _ScriptMethod_Subscribe = _ScriptMethod_Subscribe ?? ScriptFunction.Create(this, _ScriptMethod_Subscribe_info_, false, false);
            return _ScriptMethod_Subscribe;
        }
    }

    [Header("Prefabs")]
    public CharacterIconBox             DefenderPrefab;
    /// <summary>
    /// One instance of this prefab is added to OpponentPanel for each opponent; if it is unset the
    /// panel stays empty.
    /// </summary>
    public GameObject                   OpponentBannerPrefab;

    [Header("Buttons")]
    public dfButton                     BackButton;
    /// <summary>
    /// Shown only while raid tickets remain and the opponent list is non-empty.
    /// </summary>
    public ProtoActionButton            RefreshOpponents;
    /// <summary>
    /// Shown only when the raid ticket count is zero.
    /// </summary>
    public ProtoActionButton            RefreshRaidTickets;

    [Header("Labels")]
    public dfLabel                      CostResetLabel;

    [Header("Layouts")]
    public dfPanel                      OpponentPanel;

    ///////////////// Private Variables /////////////////

    // Button Infos
    readonly Dictionary<dfButton, PVPDungeonInfo>   _buttonInfos = new Dictionary<dfButton, PVPDungeonInfo>();

    // Setup Data
    // Why don't we just take the season info?  You can't do that one or else the dialog doesn't really know when
    //  to refresh the opponents it is displaying.
    // But we do need this setup state at the very least.
    SetupState        _state;

    // Rewards	
    IBindable   _raidTickets;

    // Set when the opponents change while hidden, so Show() rebuilds the banners
    bool        _opponentsPending;

    /// <summary>
    /// base.Setup receives null so the caller's callback_ fires only at the end of this method.
    /// </summary>
    public override void Setup(object state_, Action callback_)
    {
        var sim = Hammer.Sim;
        var ux  = Hammer.UX;

        base.Setup(state_, null);

        // Validation...
        _state = SetupState.FromObject(state_);

        // Raid ticket tracking for buttons...
        if (_raidTickets != null)
            _raidTickets.OnChange -= UpdateButtons;
        // The previous binding's handler is removed just above, so calling Setup again does not
        // stack UpdateButtons handlers on old or new bindables.
        _raidTickets = sim.Player.ScriptGetAs<IBindable>("raid_tickets");
        if (_raidTickets != null)
            _raidTickets.OnChange += UpdateButtons;

        // Runs only after _state and _raidTickets are assigned, because UpdateButtons reads both.
        UpdateButtons();

        // Reset info
        GuiHelper.SetText(CostResetLabel, TimeSpan.FromSeconds(1), () =>
            RPGData.LocStringFormat("cost_reset", ux.ScriptInvoke("format_timespan", sim.GameDayRemaining)));

        // Setup refresh button...
        RefreshOpponents.Setup(new ProtoActionButton.State() {
            ProtoAction     = RPGData.LoadedData.RPGSimCommands.GetOrDefault("refresh_pvp_opponents"),
            Context         = sim.Context,
            Prefix          = RPGData.LocString("refresh"),
            ZeroCostString  = RPGData.LocString("pvp_free_refresh"),
            // The season holds the opponents the refresh drew (OnClick reads them there too).
            OnProcessed     = (s) => Opponents = sim.Player.ScriptGet("pvp_season").ScriptGetOrDefault<List<PVPDungeonInfo>>("opponents"),
            PreProcess      = (process) => {
                // Confirm...
                var resetProcess = new Action(() => {
                    // Clearing the list first removes the banners and hides the refresh button
                    // before the command runs; OnProcessed then installs the season's new
                    // opponents.
                    Opponents = null;
                    process.SafeInvoke();
                });

                // With a win streak of 3 the message box asks first and resetProcess is passed as
                // its handler; a streak of 0, or one that cannot be read as an int (defaulting to
                // 0), runs the refresh at once.
                if (sim.Player.ScriptInspect<BaseValue>("pvp_season", "win_streak").CastOrDefault<int>(0) > 0)
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RPGData.LocString("entry_recommandation_title"), RPGData.LocString("pvp_refresh_opponents_warning"), resetProcess, null);
                else
                    resetProcess();
            },
        }, this);

        // Setup refill button...
        RefreshRaidTickets.Setup(new ProtoActionButton.State() {
            ProtoAction     = RPGData.LoadedData.RPGSimCommands.GetOrDefault("refill_pvp_raids"),
            Context         = sim.Context,
            OnProcessed     = (s) => UpdateButtons()
        }, this);

        // Refresh the battle finder when a new day in the game starts...
        Subscribe("new_game_day", RefreshOpponents.Refresh);

        // Invoke the callback AFTER finishing the setup...
        callback_.SafeInvoke();
    }

    void SetupOpponents(List<PVPDungeonInfo> opponents_)
    {
        // While hidden, nothing is built; Show() builds the banners the first time the dialog
        // appears, or when the opponents changed while it was hidden.
        if (IsShowing == false)
        {
            _opponentsPending = true;
            return;
        }

        // Cleared here so the next Show does not rebuild the same list again.
        _opponentsPending = false;

        if (OpponentPanel != null)
        {
            // Old banners are destroyed on every rebuild, so the panel only ever shows the current
            // list.
            OpponentPanel.DestroyAllChildren();

            if (OpponentBannerPrefab == null)
                return;

            // Banner pop-in delays step by 0.3 seconds from 0.2: the first at 0.2, second at 0.5,
            // third at 0.8.
            var showDelay = 0.2f;

            // A null list skips the loop, leaving the panel empty.
            for (var i = 0; opponents_ != null && i < opponents_.Count; ++i)
            {
                var prefab = OpponentPanel.AddPrefab(OpponentBannerPrefab);
                // The event uses the first room's team power as its label and the 1-based
                // position, so index 0 logs "option_1" and the player's rank index plus one.
                if (SetupOpponentPrefab(prefab.gameObject, opponents_[i], i))
                {
                    // If a new prefab banner was setup, track the level based on the team power...
                    StatsTracking.LogEvent(
                        HammerValueExtensions.ScriptInvokeOrDefault<int>(Hammer.UX, "team_power", opponents_[i].Rooms[0].Defenders).ToString(), 
                        0, Hammer.Sim.Player.Rank.Index + 1, "my_dungeon", "raid_open", "option_" + (i + 1),
                        new[] { "basic", "player", "economy" }, null);
                }

                // Setup some delays on each banner...
                var popIn = prefab.GetComponent<PopIn>();
                    popIn.delay = showDelay;

                showDelay += 0.3f;
            }

            // Layout runs once after all banners are added so the flow layout positions them
            // together.
            var panelLayout = OpponentPanel.GetComponent<dfPanelFlowLayout>();
            if (panelLayout != null)
                panelLayout.PerformLayout();
        }
    }

    /// <summary>
    /// Fills one banner's named child controls from info_ and returns true; when info_ is null the
    /// banner is destroyed and false is returned. index_ is the banner's position, used to ask the
    /// season for its trophy reward.
    /// </summary>
    bool SetupOpponentPrefab(GameObject go_, PVPDungeonInfo info_, int index_)
    {
        if (info_ == null || go_ == null)
        {
            // I guess kill the prefab?
            if (go_ != null)
            {
                Destroy(go_);
                return false;
            }
        }

        // Just in case they aren't actually active...
        if (go_.activeSelf == false)
            go_.SetActive(true);

        // Setup contents...
        var ux              = Hammer.UX;
        var sim             = Hammer.Sim;
        var player          = sim.Player;
        var season          = player.ScriptGet("pvp_season");
        var opponentName    = go_.GetNamedChild<dfLabel>("OpponentName");
        var rankValue       = go_.GetNamedChild<dfLabel>("RankValue");
        var powerLabel      = go_.GetNamedChild<dfLabel>("PowerLabel");
        var defenderPanel   = go_.GetNamedChild<dfPanel>("DefenderAnchor");
        // The defender icon is added before knowing whether any defender exists; it is hidden
        // further down when none is found.
        var defenderPrefab  = defenderPanel.AddPrefab(DefenderPrefab.gameObject).GetComponent<CharacterIconBox>();
        var goldReward      = go_.GetNamedChild<dfLabel>("GoldLabel");
        var trophyReward    = go_.GetNamedChild<dfLabel>("TrophyLabel");
        var scoutButton     = go_.GetNamedChild<dfButton>("ScoutButton");

        GuiHelper.SetText(opponentName, info_.Name);
        GuiHelper.SetText(rankValue, info_.Rank.ToString());
        // Team power comes from the first room's defenders only, while the portrait below searches
        // every room.
        GuiHelper.SetText(powerLabel, ux.ScriptInvokeOrDefault<int>("team_power", info_.Rooms[0].Defenders));

        // Attach tooltip for rank
        var rankPanel = go_.GetNamedChild<dfPanel>("RankWidget");
        rankPanel.AddTooltip(RPGData.LocString("tooltip_my_dungeon_scout_level_title"), RPGData.LocStringFormat("tooltip_my_dungeon_scout_level", info_.Name, info_.Rank), ToolTip.Align.Top);

        // Gold is one season value shared by every banner; trophies vary with the banner's
        // position.
        var rewardGold          = season.ScriptInspect<int>("rewards", "attack_gold");
        var rewardTrophies      = season.ScriptInvoke<int>("get_attack_trophies", index_);

        GuiHelper.SetText(goldReward, ux.ScriptInvoke<string>("format_delta", rewardGold));
        GuiHelper.SetText(trophyReward, ux.ScriptInvoke<string>("format_delta", rewardTrophies));

        if (defenderPrefab != null)
        {
            // The first defender found is always taken, whatever its power; later ones replace it
            // only when strictly stronger, so ties keep the earlier one. Powers 120, 300, 300
            // select the second defender.
            GeneratedCharacter bestDefender = null;
            long maxPower = 0;

            // Get the best power
            for (int j = 0; j < info_.Rooms.Count; ++j)
            {
                var roomInfo = info_.Rooms[j];

                for (int k = 0; k < roomInfo.Defenders.Count; ++k)
                {
                    var def = roomInfo.Defenders[k];

                    var power = ux.ScriptInvoke<long>("generated_char_power", def);

                    if (bestDefender == null || power > maxPower)
                    {
                        bestDefender = def;
                        maxPower = power;
                    }
                }
            }
            
            if (bestDefender != null)
            {
                // Resets the icon to the anchor's origin before filling it.
                defenderPrefab.GetComponent<dfControl>().RelativePosition = Vector3.zero;
                defenderPrefab.Init(bestDefender);
                defenderPrefab.AddTooltip(null, RPGData.LocStringFormat("tooltip_my_dungeon_scout_portrait", defenderPrefab.ProtoCharacter.GetFancyName(), info_.Name), ToolTip.Align.Top);
            }
            else
            {
                // Reached when no room has any defender.
                defenderPrefab.gameObject.SetActive(false);
            }
        }

        // Track for the scout button...
        if (scoutButton != null)
            _buttonInfos[scoutButton] = info_;

        // The scout button, when present, is mapped to info_ in _buttonInfos just above, which is
        // how OnClick finds the opponent.
        return true;
    }

    /// <summary>
    /// Recomputes visibility of both action buttons from the ticket count and the current opponent
    /// list; called from Setup, Show, the Opponents setter, ticket changes and a finished refill.
    /// </summary>
    void UpdateButtons()
    {
        // Raids can't be refilled if there are tickets...
        var raidTicketCount = _raidTickets.ScriptGetAs<int>("value", 0);
        // With 2 tickets and 3 opponents the refresh button shows; with 2 tickets and an empty or
        // null list it hides; with 0 tickets it hides and the refill button shows instead.
        GuiHelper.SetVisible(RefreshOpponents, raidTicketCount > 0 && _state.Opponents != null && _state.Opponents.Count > 0);
        // Buttons are refreshed only while visible.
        if (RefreshOpponents.IsVisible)
            RefreshOpponents.Refresh();

        // Raid ticket refresh is visible only if you don't have any tickets...
        GuiHelper.SetVisible(RefreshRaidTickets, raidTicketCount == 0);
        if (RefreshRaidTickets.IsVisible)
            RefreshRaidTickets.Refresh();
    }

    /// <summary>
    /// SetupOpponents defers building while IsShowing is false, so it runs here after base.Show.
    /// </summary>
    public override void Show()
    {
        base.Show();

        UpdateButtons();

        // If shown for the first time, setup...
        if (ShownBefore == false || _opponentsPending)
            SetupOpponents(_state.Opponents);
    }

    /// <summary>
    /// Detaches the handler so the ticket bindable stops calling UpdateButtons on a destroyed
    /// dialog.
    /// </summary>
    void OnDestroy()
    {
        if (_raidTickets != null)
            _raidTickets.OnChange -= UpdateButtons;
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if (args_.Source == BackButton)
        {
            UIManager.Instance.PopDialog(this);
            return;
        }
        else if (_state.OnSelect == null)
        {
            return;
        }

        var scoutButton = args_.Source as dfButton;
        // Clicks from controls that are not tracked scout buttons find no opponent and are
        // ignored.
        var info        = _buttonInfos.GetOrDefault(scoutButton);
        if (info == null)
            return;

        var sim         = Hammer.Sim;
        var season      = sim.Player.ScriptGet("pvp_season");
        var opponents   = season.ScriptGetOrDefault<List<PVPDungeonInfo>>("opponents");
        // The index comes from the season's current list; a null list gives 0, and an opponent
        // missing from the list gives -1 from IndexOf.
        var index       = opponents == null ? 0 : opponents.IndexOf(info);

        var rewards     = season.ScriptGet("rewards");

        // Accepting the scout dialog passes the opponent to OnSelect; this dialog is not popped
        // here.
        UIManager.Instance.PushDialog<ScoutPvPDungeonDialog>(new ScoutPvPDungeonDialog.SetupState() {
            Info        = info,
            Sim         = sim,
            Gold        = rewards.ScriptGetAs<int>("attack_gold"),
            Honor       = rewards.ScriptGetAs<int>("attack_honor"),
            Trophies    = season.ScriptInvoke<int>("get_attack_trophies", index),

            OnAccept    = () => _state.OnSelect.Invoke(info)
        });
    }
}
