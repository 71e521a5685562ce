/*
 * Shows a guild in a dialog with Summary, Roster and Pending tabs, either the player's own guild
 * or another guild fetched from the server. The static InspectGuild is the entry point: it either
 * fetches a remote guild or syncs the local one, then pushes the dialog with a SetupState that
 * wraps the GuildData. Setup stores that state, hides the panels and requests the crown
 * leaderboard rows before it finishes the base setup. Show subscribes Refresh to guild value
 * updates, builds the view and opens the Summary tab, and Hide unsubscribes. Each tab panel gets
 * the same sim, guild data and crown rows, and the three Script methods expose named widgets to
 * scripts by string key.
 */
using UnityEngine;

using EVVONEX.Guilds;
using EVVONEX.Core.BFScript;
using EVVONEX.Server;
using System.Collections.Generic;
using EVVONEX.Session;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Stats;
using EVVONEX.Hammer;

public class GuildDialog : DialogBase, IScriptInspectable
{
    public static readonly Color32 COLOR_LIGHT_GREEN = new Color32(41, 236, 60, 255);
    public static readonly Color32 COLOR_DARK_GREEN = new Color32(26, 195, 42, 255);
    public static readonly Color32 COLOR_GRADIENT_BOTTOM_GREEN = new Color32(5, 39, 10, 255);
    public static readonly Color32 COLOR_LIGHT_ORANGE = new Color32(245, 117, 18, 255);
    public static readonly Color32 COLOR_DARK_ORANGE = new Color32(172, 80, 9, 255);
    public static readonly Color32 COLOR_GREY = new Color32(108, 108, 108, 255);
    public static readonly Color32 COLOR_LIGHT_BLUE = new Color32(40, 115, 189, 255);
    public static readonly Color32 COLOR_DARK_BLUE = new Color32(19, 79, 139, 255);

    [Header("Tab Buttons")]
    public dfButton SummaryButton;
    public dfButton RosterButton;
    public dfButton PendingButton;
    public dfPanelFlowLayout TabFlowLayout;

    [Header("Tab Panels")]
    public GuildDialogPanel SummaryPanel;
    public GuildDialogPanel RosterPanel;
    public GuildDialogPanel PendingPanel;

    [Header("Misc")]
    public dfLabel GuildName;
    public dfButton CloseButton;
    public ParticleSystem GuildNameChangeEffect;
    public PopIn PopIn;
    // Shown to a player in no guild looking at a guild: joins it (the guild's invite or an open guild lets them in).
    public dfButton JoinButton;
    public dfLabel JoinLabel;

    /// <summary>
    /// Set by RequestCrownData only when the crown event exists and has a scoreboard that can
    /// display. Otherwise it is left unchanged, and the leaderboard request is then sent without
    /// parameters.
    /// </summary>
    private ScheduledEventData mCrownData;
    /// <summary>
    /// Rows from the "board" entry of the leaderboard response. These rows are passed unchanged to
    /// every panel's Setup. They stay null if the response data is not a dictionary.
    /// </summary>
    private List<Dictionary<string, object>> mCrownBoardData;

    /// <summary>
    /// SetupView chooses Pending only when the player has a pending invite entry. GetGuildStatus
    /// returns only Open, Maxed or Closed. The chosen value picks the Join button's label.
    /// </summary>
    public enum GuildStatus
    {
        Open,
        Pending,
        Maxed,
        Closed,
    }

    /// <summary>
    /// Holds the crown event found by RequestCrownData, which reads only SchedulerInstanceID and
    /// Scoreboard to build its request parameters. The one instance built in this class sets
    /// EventData and Leaderboard to null.
    /// </summary>
    public class ScheduledEventData : IScriptInspectable
    {
        public string SchedulerInstanceID;
        public object EventData;
        public ProtoScheduledEvent ProtoEvent;
        public ProtoScoreboard Scoreboard;
        public ProtoLeaderboard Leaderboard;

        /// <summary>
        /// A null key matches no case because the switch is on null. Unknown and null keys throw an
        /// ArgumentException that carries the key text, or "&lt;null&gt;".
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "event_data":
                    return EventData;
                case "leaderboard":
                    return Leaderboard;
                case "proto_event":
                    return ProtoEvent;
                case "scheduler_instance_id":
                    return SchedulerInstanceID;
                case "scoreboard":
                    return Scoreboard;
                default:
                    throw new System.ArgumentException(key_ != null ? key_.ToString() : "<null>");
            }
        }

        /// <summary>
        /// Reports true for each of the five keys even when the field holds null, and false for
        /// anything else. Scripts can use it to probe a key without triggering the exception that
        /// ScriptGet throws.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "event_data":
                    return true;
                case "leaderboard":
                    return true;
                case "proto_event":
                    return true;
                case "scheduler_instance_id":
                    return true;
                case "scoreboard":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Covers the same five keys as ScriptGet. For any other key, result_ is set to null and
        /// the method returns false instead of throwing.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "event_data":
                    {
                        result_ = EventData;
                        return true;
                    }
                case "leaderboard":
                    {
                        result_ = Leaderboard;
                        return true;
                    }
                case "proto_event":
                    {
                        result_ = ProtoEvent;
                        return true;
                    }
                case "scheduler_instance_id":
                    {
                        result_ = SchedulerInstanceID;
                        return true;
                    }
                case "scoreboard":
                    {
                        result_ = Scoreboard;
                        return true;
                    }
                default:
                    {
                        result_ = null;
                        return false;
                    }
            }
        }
    }

    /// <summary>
    /// Carries the guild being displayed. Refresh replaces the whole object whenever new guild
    /// values arrive.
    /// </summary>
    public class SetupState
    {
        public GuildData _guildData;

        /// <summary>
        /// Being private, it makes every caller supply a GuildData.
        /// </summary>
        private SetupState() {}
        public SetupState(GuildData guildData_)
        {
            _guildData = guildData_;
        }

        /// <summary>
        /// Recomputed on every read from the current sim player's BFID. A rank change therefore
        /// shows up the next time SetupView or ShouldShowRename reads it, without building a new
        /// SetupState.
        /// </summary>
        public GuildManager.GuildRank ViewType
        {
            get
            {
                int playerRank = _guildData.GetPlayerRank(Hammer.Sim.Player.BFID);
                return GuildManager.GuildRankFromInt(playerRank);
            }
        }
    }

    /// <summary>
    /// Static, so the reflection lookup for Subscribe is done once and shared by every dialog
    /// instance.
    /// </summary>
    private static System.Reflection.MethodInfo _ScriptMethod_Subscribe_info_;

    private ScriptFunction _ScriptMethod_Subscribe;

    /// <summary>
    /// On first access, the getter resolves the public instance Subscribe method and wraps it in a
    /// ScriptFunction bound to this dialog. Later reads of the "subscribe" key return that same
    /// cached function object.
    /// </summary>
    private ScriptFunction ScriptMethod_Subscribe {
        get
        {
            _ScriptMethod_Subscribe_info_ = _ScriptMethod_Subscribe_info_ ?? GetType().GetMethod<System.Func<IScriptInspectable, Expression[], EVVONEX.Core.Values.IBindable>>("Subscribe",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
            _ScriptMethod_Subscribe = _ScriptMethod_Subscribe ?? ScriptFunction.Create(this, _ScriptMethod_Subscribe_info_, false, false);

            return _ScriptMethod_Subscribe;
        }
    }

    /// <summary>
    /// Keys map to this dialog's widgets and base-class state. Any other key is passed to
    /// ScriptDefault's inspectable, and the result is null if ScriptDefault yields no inspectable.
    /// The key set must stay the same in ScriptGet, ScriptIsSet and ScriptTryGet, so adding a key
    /// means editing all three.
    /// </summary>
    public object ScriptGet(object key_)
    {
        switch (key_ != null ? key_.ToString() : null)
        {
            case "close_button":
                return CloseButton;
            case "guild_name":
                return GuildName;
            case "input_enabled":
                return _scriptInputEnabled;
            case "is_focused":
                return _scriptFocused;
            case "is_showing":
                return _scriptShowing;
            case "name":
                return Name;
            case "pending_asset_requests":
                return PendingAssetRequests;
            case "pending_button":
                return PendingButton;
            case "pending_panel":
                return PendingPanel;
            case "resources":
                return ResourceWidgets;
            case "roster_button":
                return RosterButton;
            case "roster_panel":
                return RosterPanel;
            case "shown_before":
                return ShownBefore;
            case "subscribe":
                return ScriptMethod_Subscribe;
            case "summary_button":
                return SummaryButton;
            case "summary_panel":
                return SummaryPanel;
            case "tab_flow_layout":
                return TabFlowLayout;
            case "ux_dialog":
                return UXDialog;
            default:
                return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
        }
    }

    /// <summary>
    /// The fallback is true only when ScriptDefault is non-null and its inspectable reports the key
    /// as set.
    /// </summary>
    public bool ScriptIsSet(object key_)
    {
        switch (key_ != null ? key_.ToString() : null)
        {
            case "close_button":
                return true;
            case "guild_name":
                return true;
            case "input_enabled":
                return true;
            case "is_focused":
                return true;
            case "is_showing":
                return true;
            case "name":
                return true;
            case "pending_asset_requests":
                return true;
            case "pending_button":
                return true;
            case "pending_panel":
                return true;
            case "resources":
                return true;
            case "roster_button":
                return true;
            case "roster_panel":
                return true;
            case "shown_before":
                return true;
            case "subscribe":
                return true;
            case "summary_button":
                return true;
            case "summary_panel":
                return true;
            case "tab_flow_layout":
                return true;
            case "ux_dialog":
                return true;
            default:
                {
                    var inspectable_ = ScriptDefault;
                    return inspectable_ != null && inspectable_.AsScriptInspectable().ScriptIsSet(key_);
                }
        }
    }

    /// <summary>
    /// Mirrors ScriptGet. An unknown key returns false with a null result when ScriptDefault has no
    /// inspectable.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_ != null ? key_.ToString() : null)
        {
            case "close_button":
                {
                    result_ = CloseButton;
                    return true;
                }
            case "guild_name":
                {
                    result_ = GuildName;
                    return true;
                }
            case "input_enabled":
                {
                    result_ = _scriptInputEnabled;
                    return true;
                }
            case "is_focused":
                {
                    result_ = _scriptFocused;
                    return true;
                }
            case "is_showing":
                {
                    result_ = _scriptShowing;
                    return true;
                }
            case "name":
                {
                    result_ = Name;
                    return true;
                }
            case "pending_asset_requests":
                {
                    result_ = PendingAssetRequests;
                    return true;
                }
            case "pending_button":
                {
                    result_ = PendingButton;
                    return true;
                }
            case "pending_panel":
                {
                    result_ = PendingPanel;
                    return true;
                }
            case "resources":
                {
                    result_ = ResourceWidgets;
                    return true;
                }
            case "roster_button":
                {
                    result_ = RosterButton;
                    return true;
                }
            case "roster_panel":
                {
                    result_ = RosterPanel;
                    return true;
                }
            case "shown_before":
                {
                    result_ = ShownBefore;
                    return true;
                }
            case "subscribe":
                {
                    result_ = ScriptMethod_Subscribe;
                    return true;
                }
            case "summary_button":
                {
                    result_ = SummaryButton;
                    return true;
                }
            case "summary_panel":
                {
                    result_ = SummaryPanel;
                    return true;
                }
            case "tab_flow_layout":
                {
                    result_ = TabFlowLayout;
                    return true;
                }
            case "ux_dialog":
                {
                    result_ = UXDialog;
                    return true;
                }
            default:
                {
                    var inspectable_ = ScriptDefault.AsScriptInspectable();
                    if (inspectable_ != null)
                    {
                        return inspectable_.ScriptTryGet(key_, out result_);
                    }
                    else
                    {
                        result_ = null;
                        return false;
                    }
                }
        }
    }

    private GuildStatus mStatus;

    private SetupState mSetupState;

    /// <summary>
    /// The base class calls this with an untyped state. The `as` cast turns any object that is not
    /// a SetupState into null before the typed overload runs.
    /// </summary>
    public override void Setup(object state_, System.Action callback_)
    {
        Setup(state_ as SetupState, callback_);
    }

    // This is actually called from the parent class with object state_, but we'll just overload it
    //  inside each derived class. It'll be a little gross since we're still hitting that base class,
    //  but cleaner and avoids casting all over the place
    void Setup(SetupState state_, System.Action callback_)
    {
        // Must be stored before RequestCrownData, which reads the guild id from it to build the
        // group_id parameter.
        mSetupState = state_;

        mRPGSim = Hammer.Sim;

        // All three panels start hidden. Show later activates exactly one of them through
        // SelectPanel.
        RosterPanel.SetActive(false);
        SummaryPanel.SetActive(false);
        PendingPanel.SetActive(false);

        // base.Setup, and with it the caller's callback, runs only after the leaderboard response
        // arrives. This means mCrownBoardData is filled before setup completes. It still runs when
        // the response data is not a dictionary.
        RequestCrownData((Response res) =>
                         {
                             var data = res.Data.CastToType<Dictionary<string, object>>();
                             if (data != null)
                             {
                                 mCrownBoardData = data.GetOrDefault("board", null).CastToType<List<Dictionary<string, object>>>();
                             }
                             base.Setup(null, callback_);
                         });
    }

    public override void Show()
    {
        base.Show();
        // Hide removes this handler. Each Show must therefore be matched by a Hide, or Refresh
        // would be subscribed twice.
        GuildManager.Instance.OnGuildValuesUpdated += Refresh;
        SetupView();

        GuiHelper.SetText(GuildName, GetDisplayName());

        // When the dialog is shown again with Summary already the viewing panel, SelectPanel
        // returns early, so that panel is not set up again here.
        TabButton.Focus(SummaryButton);
        SelectPanel(SummaryPanel);
        PopIn.Play();

        // For the owner of an unnamed guild, the rename prompt opens right away.
        if (ShouldShowRename())
        {
            RenameGuild();
        }

        StatsTracking.LogGuildScreenOpened();
    }

    public override void Hide()
    {
        GuildManager.Instance.OnGuildValuesUpdated -= Refresh;
        PopIn.PlayOut();
        base.Hide();
        
        StatsTracking.LogGuildScreenClosed();
    }

    private bool ShowingPlayersGuild()
    {
        // Compares against the player's guild "gid" value, which defaults to 0 when it is missing.
        // For example, a displayed GuildId of 42 with gid 42 gives true, and having no guild at
        // all gives false.
        return GuildManager.Instance.Guild != null &&
                mSetupState._guildData.GuildId == GuildManager.Instance.Guild.ExternalValues.ScriptGetAs("gid", 0L);
    }

    /// <summary>
    /// Handles OnGuildValuesUpdated. Non-null data rebuilds the state from the new values, redraws
    /// the view and sets up the current panel again. Null data closes the dialog.
    /// </summary>
    public void Refresh(Dictionary<string, object> newData_)
    {
        if (newData_ != null)
        {
            mSetupState = new SetupState(new GuildData(newData_));

            // The label is compared with the new display name so that the particle effect plays
            // only when the name actually changes.
            if (GuildName.Text != GetDisplayName())
            {
                if (GuildNameChangeEffect != null)
                {
                    GuildNameChangeEffect.Play();
                }
                GuiHelper.SetText(GuildName, GetDisplayName());
            }

            SetupView();

            // mViewingPanel is assigned by SelectPanel during Show. This line therefore relies on
            // Show having run before the first update arrives.
            mViewingPanel.Setup(mRPGSim, mSetupState._guildData, mCrownBoardData);
        }
        else
        {
            Close();
        }
    }

    private void RequestCrownData(System.Action<Response> callBack)
    {
        RPGSim sim = Hammer.Sim;
        // Asks the sim context's script layer for the "guild_crown_scoreboard" event. A null
        // result skips the scoreboard search.
        ScheduledEvent guildEvent = sim.Context.ScriptInvoke<ScheduledEvent>("get_event", "guild_crown_scoreboard");
        if (guildEvent != null)
        {
            ProtoScheduledEvent proto = guildEvent.ScheduledEventProto;
            // The loop exits at the first scoreboard that can display, and that scoreboard is the
            // one stored.
            foreach (var sb in proto.Scoreboards.Values.Where((ProtoScoreboard sb) => sb.CanDisplay))
            {
                mCrownData = new ScheduledEventData()
                {
                    SchedulerInstanceID = guildEvent.SchedulerInstanceID,
                    EventData = null,
                    ProtoEvent = proto,
                    Scoreboard = sb,
                    Leaderboard = null
                };
                break;
            }
        }

        // When a scoreboard was found, the parameters go in flat name and value pairs: event_id,
        // then the scheduler instance id; sb_id, then the scoreboard name; group_id, then the
        // guild id as text. For example, guild 42 gives "42".
        string[] extra = null;
        if (mCrownData != null)
        {
            extra = new[]
            {
                "event_id",
                mCrownData.SchedulerInstanceID,
                "sb_id",
                mCrownData.Scoreboard.Name,
                "group_id",
                mSetupState._guildData.GuildId.ToString()
            };
        }
        // The request is sent even when extra is null. This ensures the callback, and so the
        // setup, always completes.
        Hammer.Session.UserRequest(RPGSession.UserRequestType.Send, "/game/event-group-leaderboard/players", (Response res) =>
        {
            callBack(res);
        }, extra);
    }

    /// <summary>
    /// An unnamed guild that is the player's own gets the localized default name. All other guilds,
    /// named or not, use GuildData's own display name.
    /// </summary>
    public string GetDisplayName()
    {
        if (mSetupState._guildData.Name.IsNullOrEmpty() && ShowingPlayersGuild())
        {
            return (string)RPGData.LocStringFormat("guild_dialog_default_name");
        }

        return mSetupState._guildData.GetDisplayName();
    }

    private bool ShouldShowRename()
    {
        // True only for an owner-level rank viewing a guild whose name is null or empty.
        return GuildDialogExtension.IsGuildOwner(mSetupState.ViewType) && 
               mSetupState._guildData.Name.IsNullOrEmpty();
    }

    void RenameGuild()
    {
        // The prompt is prefilled with the player's current guild name and limited to
        // GuildManager.MaxNameLength characters. Cancelling closes the whole dialog. On error,
        // RenameGuild and Close are passed as the follow-up actions, so the prompt can be
        // reopened.
        GenericInputDialogWide.Push("guild_rename_initial", GuildManager.Instance.Guild.Name, "guild_update", GuildManager.MaxNameLength, true, inputText => 
        {
            ShowGuildConnectingPopUp();
            GuildManager.Instance.ChangeName(inputText,
                () =>
                {
                    HideGuildConnectingPopUp();
                },
                (error) =>
                {
                    HideGuildConnectingPopUp();
                    GuildUXUtil.MessageBoxForError("guild_rename", error, RenameGuild, Close);
                });
        }, onCancel:Close);
    }

    void SetupView()
    {
        // Only a member-level rank sees the Pending tab.
        bool hasPermission = GuildDialogExtension.IsMemberOfGuild(mSetupState.ViewType);
        GuiHelper.SetActive(PendingButton, hasPermission );
        // Joining is offered only to a viewer who is not a member and who belongs to no guild at
        // all.
        bool canJoin = !hasPermission && GuildManager.Instance.Guild == null;
        GuiHelper.SetActive(JoinButton, canJoin);
        if (canJoin)
        {
            // A pending invite for the player overrides the guild's own status. For example, a
            // full guild with an invite shows the Pending label, while a closed guild without one
            // shows Closed.
            var status = mSetupState._guildData.GetPendingInviteEntryByBFID(Hammer.Sim.Player.BFID) != null ? GuildStatus.Pending : GetGuildStatus(mSetupState._guildData);
            GuiHelper.SetText(JoinLabel, RPGData.LocString(status.GetActionLabel()));
        }
        // The layout runs after the button visibility changes so the tab row closes any gaps. Each
        // TabButton then resets its initial position against the new layout.
        TabFlowLayout.PerformLayout();

        var tabButtons = TabFlowLayout.GetComponentsInChildren<TabButton>();
        foreach (TabButton button in tabButtons)
        {
            button.ResetInitialPosition();
        }

    }

    public override bool OnHardwareBackButtonClicked()
    {
        // The hardware back button goes through a simulated click on CloseButton, so it follows
        // the same path as tapping the button.
        UIManager.Instance.Click(CloseButton);
        return true;
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        // Clicks are dropped while the dialog's input is disabled. Otherwise the click's source
        // picks the action.
        if (!InputEnabled)
        {
            return;
        }

        if (args_.Source == CloseButton)
        { 
            Close();
        }
        else if (args_.Source == SummaryButton)
        {
            SelectPanel(SummaryPanel);
        }
        else if (args_.Source == RosterButton)
        {
            SelectPanel(RosterPanel);
        }
        else if (args_.Source == PendingButton)
        {
            SelectPanel(PendingPanel);
        }
        else if (args_.Source == JoinButton)
        {
            Join();
        }
    }

    // The joined guild's values arrive through OnGuildValuesUpdated, which refreshes this dialog as a member's.
    void Join()
    {
        long guildId = mSetupState._guildData.GuildId;
        ShowGuildConnectingPopUp();
        GuildManager.Instance.Join(guildId, () =>
        {
            HideGuildConnectingPopUp();
            StatsTracking.LogGuildJoin(guildId);
        }, error =>
        {
            HideGuildConnectingPopUp();
            GuildUXUtil.MessageBoxForError("guild_join", error);
        });
    }

    /// <summary>
    /// Null until the first SelectPanel call, which happens in Show.
    /// </summary>
    GuildDialogPanel mViewingPanel;

    /// <summary>
    /// Selecting the panel already shown does nothing, so its Setup is not rerun. Switching hides
    /// the old panel, then shows the new one and sets it up with the current data.
    /// </summary>
    void SelectPanel(GuildDialogPanel selectPanel_)
    {
        if (selectPanel_ == mViewingPanel)
        {
            return;
        }

        if (mViewingPanel != null)
        {
            mViewingPanel.SetActive(false);
        }

        mViewingPanel = selectPanel_;
        mViewingPanel.SetActive(true);

        mViewingPanel.Setup(mRPGSim, mSetupState._guildData, mCrownBoardData);
    }

    /// <summary>
    /// If the player now has a guild, for example right after joining, the guild create or search
    /// dialog is popped as well.
    /// </summary>
    private void Close()
    {
        UIManager.Instance.PopDialog(this);

        if (GuildManager.Instance.Guild != null)
        {
            UIManager.Instance.PopDialog<GuildCreateOrSearchDialog>();
        }
    }

    /// <summary>
    /// Assigned in Setup and passed to every panel's Setup.
    /// </summary>
    RPGSim mRPGSim;
    SocialMediator mSocialMed;

    /// <summary>
    /// With no message given, it uses the localized "guild_request_updating" text under the guild
    /// request title.
    /// </summary>
    public static void ShowGuildConnectingPopUp(string message_ = null)
    {
        UIManager.Instance.ShowConnectingPopUp((string)RPGData.LocString("guild_request_title"),
                                               message_ == null ? RPGData.LocString("guild_request_updating").ToString() : message_);
    }

    public static void HideGuildConnectingPopUp()
    {
        UIManager.Instance.HideConnectingPopUp();
    }

    /// <summary>
    /// Full is checked first, so a full guild with open invites counts as Maxed. A guild that is
    /// neither full nor open counts as Closed.
    /// </summary>
    public static GuildStatus GetGuildStatus(GuildData guild_)
    {
        if (guild_.Full)
        {
            return GuildStatus.Maxed;
        }

        if (guild_.IsOpenInvite)
        {
            return GuildStatus.Open;
        }

        return GuildStatus.Closed;
    }
    
    public static void InspectGuild(long guildId_)
    {
        // A negative id opens nothing, while 0 passes this check.
        if (guildId_ < 0)
        {
            return;
        }
        
        if (Hammer.UX.DungeonSim != null)
        {
            // Don't allow viewing the roster/other guild pages while inside a dungeon.
            return;
        }

        // Any guild other than the player's own is fetched from the server. The player's own guild
        // is shown from local values, after a sync when one is due.
        Guild playerGuild = GuildManager.Instance.Guild;

        // First check to see if this is the rpg sim's guild. 
        if (playerGuild == null || playerGuild.GuildID != guildId_)
        {
            OpenRemoteGuildDialog(guildId_);
        }
        else
        {
            ShowGuildConnectingPopUp();

            // If we need to do a sync before opening to make sure all the values are up to date, do it.
            if (GuildManager.Instance.AttemptThrottledSync(() =>
            {
                OpenLocalGuildDialog(guildId_);
            },
            (err) =>
            {
                OpenLocalGuildDialog(guildId_);
            }) == false)
            {
                OpenLocalGuildDialog(guildId_);
            }
        }
    }
    
    /// <summary>
    /// On success the dialog is pushed with the fetched data. On failure the player sees an error
    /// box and no dialog is pushed.
    /// </summary>
    private static void OpenRemoteGuildDialog(long guildId_)
    {
        ShowGuildConnectingPopUp();
        GuildManager.Instance.FetchGuild(guildId_, (GuildData guildData) =>
        {   // success
            HideGuildConnectingPopUp();
            UIManager.Instance.PushDialog<GuildDialog>(new SetupState(guildData));
        },
        (Error error) =>
        {   // failure
            HideGuildConnectingPopUp();
            GuildUXUtil.MessageBoxForError("guild_fetch", error);
        });
    }

    private static void OpenLocalGuildDialog(long guildId_)
    {
        HideGuildConnectingPopUp();
        // If the player lost their guild during the sync, this falls back to a remote fetch, which
        // shows the connecting popup again.
        if (GuildManager.Instance.Guild == null)
        {
            OpenRemoteGuildDialog(guildId_);
            return;
        }

        // Builds the GuildData from the player's guild's ExternalValues, which is the same
        // dictionary ShowingPlayersGuild reads "gid" from.
        UIManager.Instance.PushDialog<GuildDialog>(new SetupState(new GuildData(GuildManager.Instance.Guild.ExternalValues)));
    }
}
