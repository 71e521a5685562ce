using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Guilds;
using EVVONEX.Hammer;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Displays a player's profile information
/// </summary>
[ProtoName("player_profile")]
public class PlayerProfileDialog : DialogBase, IScriptInspectable
{
    private static MethodInfo _ScriptMethod_Subscribe_info_;
    private ScriptFunction _ScriptMethod_Subscribe;

    public dfSlicedSprite DarkBG;
    public dfButton CloseButton;
    public PopIn PopIn;
    public TabViewController TabVC;
    public PlayerProfileInfo InfoPage;
    public PlayerProfileCurrency CurrencyPage;
    public PlayerProfileOptions OptionsPage;

    // Info Page

    [Header("Player Info")]
    public dfPanelFlowLayout InfoFlowLayout;
    public dfLabel NameLabel;
    public dfLabel TitleLabel;

    private Dictionary<string, PlayerProfileTabContentContainer> TabsMap;
    private PlayerProfileTabContentContainer VisibleTab;
    private SetupState _state;
    private bool _refreshPending = false;
    private string _currentTab;
    public SetupState State { get { return _state; } }
    private static Player LocalPlayer { get { return Hammer.Sim == null ? null : Hammer.Sim.Player; } }
    private bool IsLocalPlayer { get { return _state.ProfileData.BFID == LocalPlayer.BFID; } }
    private string CurrentTab { get { return _currentTab; } }

    private ScriptFunction ScriptMethod_Subscribe
    {
        get
        {
            // The method info is shared by all instances and looked up once; the script function
            // is cached per instance because it is bound to this dialog.
            if (_ScriptMethod_Subscribe_info_ == null)
            {
                _ScriptMethod_Subscribe_info_ = MemberReferenceExtensions.GetMethod<Func<IScriptInspectable, Expression[], IBindable>>(
                    GetType(), "Subscribe", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            }

            if (_ScriptMethod_Subscribe == null)
            {
                _ScriptMethod_Subscribe = ScriptFunction.Create(this, _ScriptMethod_Subscribe_info_, false, false);
            }

            return _ScriptMethod_Subscribe;
        }
    }

    /// <summary>
    /// Looks up a script-visible value of this dialog by key.
    /// </summary>
    private bool TryGetOwnScriptValue(string key_, out object result_)
    {
        switch (key_)
        {
            case "current_tab": result_ = CurrentTab; return true;
            case "input_enabled": result_ = _scriptInputEnabled; return true;
            case "is_focused": result_ = _scriptFocused; return true;
            case "is_local_player": result_ = IsLocalPlayer; return true;
            case "is_showing": result_ = _scriptShowing; return true;
            case "name": result_ = Name; return true;
            case "pending_asset_requests": result_ = PendingAssetRequests; return true;
            case "resources": result_ = ResourceWidgets; return true;
            case "shown_before": result_ = ShownBefore; return true;
            case "subscribe": result_ = ScriptMethod_Subscribe; return true;
            case "ux_dialog": result_ = UXDialog; return true;
        }

        result_ = null;
        return false;
    }

    private static bool IsOwnScriptKey(string key_)
    {
        switch (key_)
        {
            case "current_tab":
            case "input_enabled":
            case "is_focused":
            case "is_local_player":
            case "is_showing":
            case "name":
            case "pending_asset_requests":
            case "resources":
            case "shown_before":
            case "subscribe":
            case "ux_dialog":
                return true;
        }

        return false;
    }

    public object ScriptGet(object key_)
    {
        object result;
        // A null key becomes a null string, which matches no own key and goes to the default
        // lookup.
        if (TryGetOwnScriptValue(key_ != null ? key_.ToString() : null, out result))
        {
            return result;
        }

        return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
    }

    public bool ScriptIsSet(object key_)
    {
        if (IsOwnScriptKey(key_ != null ? key_.ToString() : null))
        {
            return true;
        }

        // Own keys always count as set, even when their current value is null.
        return ScriptDefault != null && ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
    }

    public bool ScriptTryGet(object key_, out object result_)
    {
        if (TryGetOwnScriptValue(key_ != null ? key_.ToString() : null, out result_))
        {
            return true;
        }

        IScriptInspectable fallback = ScriptDefault.AsScriptInspectable();
        if (fallback != null)
        {
            return fallback.ScriptTryGet(key_, out result_);
        }

        result_ = null;
        return false;
    }

    private struct ProfileData
    {
        public PlayerFriendData SocialData;
        public ExternalProfileData ExternalData;
        public EVVONEX.Guilds.GuildData GuildData;
    }

    public class SetupState
    {
        public string openToTab;
        public ProtoVIPRank showVIPRankInfo;
        public PlayerFriendData FriendData;
        public ExternalProfileData ProfileData;
        public EVVONEX.Guilds.GuildData GuildData;

        public static SetupState Create(PlayerFriendData friendData_, ExternalProfileData profileData_, EVVONEX.Guilds.GuildData guildData_, string tab_ = "profile")
        {
            return new SetupState
            {
                openToTab = tab_,
                FriendData = friendData_,
                ProfileData = profileData_,
                GuildData = guildData_,
            };
        }
    }

    /// <summary>
    /// Brings up a "Messaging Server" connection oriented popup that is used when trying to request a player's
    /// profile information.
    /// </summary>
    /// <param name="message_"></param>
    public static void ShowProfileConnectingPopUp(string message_ = null)
    {
        // The title and the default message are localized; a message passed in replaces only the
        // message.
        UIManager.Instance.ShowConnectingPopUp(RPGData.LocString("dialog_profile_request_title"), message_ != null ? message_ : RPGData.LocString("dialog_profile_request_updating").ToString(), 0.25f, 0.0f);
    }

    /// <summary>
    /// Dismiss the "Messaging Server" connection popup if it's currently being displayed.
    /// </summary>
    public static void HideProfileConnectingPopUp()
    {
        UIManager.Instance.HideConnectingPopUp();
    }

    /// <summary>
    /// Shows a player profile for the local player in the current simulation.
    /// </summary>
    /// <param name="tab_"></param>
    public static void ShowProfileForLocal(string tab_ = "profile")
    {
        ShowProfileForPlayer(new LocalProfileResolver(LocalPlayer), tab_);
    }

    /// <summary>
    /// Shows a player profile for a remotely-loaded friend's profile.
    /// </summary>
    /// <param name="friendData_"></param>
    /// <param name="tab_"></param>
    public static void ShowProfileForFriend(PlayerFriendData friendData_, string tab_ = "profile")
    {
        ShowProfileForPlayer(new RemoteProfileResolver(friendData_), tab_);
    }

    /// <summary>
    /// Loads the profile data for the requested bfid, then displays the profile in a dialog
    /// </summary>
    /// <param name="bfid_"></param>
    /// <param name="tab_"></param>
    public static void ShowProfileForPlayer(long bfid_, string tab_ = "profile")
    {
        ShowProfileForPlayer(new RemoteProfileResolver(bfid_), tab_);
    }

    private interface IProfileDataResolver
    {
        void Resolve(Action<ProfileData> onResolved_, Action onError_);
    }

    /// <summary>
    /// Attempts to load all the data required to display a profile for the requested player. In the event data cannot
    /// be loaded, we're going to set the dialog's state with whatever information we collected.
    /// </summary>
    private static void ShowProfileForPlayer(IProfileDataResolver profileResolver_, string tab_ = "profile")
    {
        if (profileResolver_ == null)
        {
            throw new ArgumentNullException("profileResolver_");
        }

        // Profiles cannot be opened while a dungeon sim is running; the player gets a message box
        // instead of the waiting popup.
        if (Hammer.UX.DungeonSim != null)
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RPGData.LocString("profile_cant_open_dungeon_title"), RPGData.LocString("profile_cant_open_dungeon_text"));
            return;
        }

        // Display a connecting pop-up
        ShowProfileConnectingPopUp();

        // Both outcomes hide the waiting popup first, so it never stays on screen once the
        // resolver reports back.
        profileResolver_.Resolve((profileData) =>
        {
            // Hide the connecting pop up
            HideProfileConnectingPopUp();

            // Create the dialog and push it to the UI Manager
            UIManager.Instance.PushDialog<PlayerProfileDialog>(
                SetupState.Create(
                    profileData.SocialData,
                    profileData.ExternalData,
                    profileData.GuildData,
                    tab_
                )
            );
        }, () =>
        {
            // Hide the connecting pop up and show an error message to the player
            HideProfileConnectingPopUp();
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RPGData.LocString("dialog_profile_request_error_title"), RPGData.LocString("dialog_profile_request_error"));
        });
    }

    void OnDestroy()
    {
        // LocalPlayer is null when there is no sim, and IsLocalPlayer would throw reading its
        // BFID.
        if (LocalPlayer != null && IsLocalPlayer)
        {
            var localProfileValue = LocalPlayer.ScriptGetAs<IBindable>("profile");
            localProfileValue.OnChange -= OnLocalProfileChanged;

            // Must reach the same team value that Setup subscribed to, or the handler stays
            // attached after the dialog is gone.
            var localTeamValue = Hammer.Sim.RPGDungeon.Children.First.Value.ScriptGetAs<IBindable>("team");
            localTeamValue.OnChange -= OnLocalProfileChanged;
        }
    }

    /// <summary>
    /// Sets up the Player Profile Dialog from a callstack that isn't using the SetupState object directly.
    /// </summary>
    /// <param name="state_"></param>
    /// <param name="callback_"></param>
    public override void Setup(object state_, Action callback_)
    {
        // Generic entry point from the dialog stack; any state that is not a SetupState is
        // rejected, not ignored.
        if (state_ is SetupState)
        {
            Setup(state_ as SetupState, callback_);
        }
        else
        {
            throw new InvalidOperationException("object is not valid Setup State");
        }
    }

    /// <summary>
    /// Sets up the player's profile dialog.
    /// </summary>
    /// <param name="state_"></param>
    private void Setup(SetupState state_, Action callback_)
    {
        if (state_ == null)
        {
            throw new ArgumentNullException("state_");
        }

        _state = state_;

        // set tabs
        if (_state.ProfileData.BFID == -1 || _state.ProfileData.BFID == LocalPlayer.BFID)
        {
            TabsMap = new Dictionary<string, PlayerProfileTabContentContainer> {
                { "profile", InfoPage },
                { "currency", CurrencyPage },
                { "options", OptionsPage },
            };
        }
        else
        {
            TabsMap = new Dictionary<string, PlayerProfileTabContentContainer> {
                { "profile", InfoPage }
            };
        }

        GuiHelper.SetText(NameLabel, _state.ProfileData.Name);
        if (_state.FriendData != null)
            GuiHelper.SetText(TitleLabel, _state.FriendData.TitleProto.GetDisplayName());

        // setup tabs
        foreach (var pair in TabsMap)
            pair.Value.SetupTab();

        // Subscribes to the local profile and team values so the info page reloads extended data;
        // OnDestroy removes these same two handlers under the same condition.
        if (IsLocalPlayer)
        {
            var localProfileValue = LocalPlayer.ScriptGetAs<IBindable>("profile");
            localProfileValue.OnChange += OnLocalProfileChanged;

            var localTeamValue = Hammer.Sim.RPGDungeon.Children.First.Value.ScriptGetAs<IBindable>("team");
            localTeamValue.OnChange += OnLocalProfileChanged;
        }

        InfoPage.SetData(_state.ProfileData, _state.FriendData, _state.GuildData);

        callback_.SafeInvoke();
    }

    public override void PreShow(System.Action callback)
    {
        base.PreShow(callback);
        DarkBG.GetComponent<Fader>().FadeIn();
    }

    public override void Show()
    {
        base.Show();

        // An empty or null tab request falls back to the "profile" tab, which exists for every
        // player.
        _currentTab = _state.openToTab.IsNullOrEmpty() ? "profile" : _state.openToTab;

        // setup tabs
        if (TabVC.GetTabs().Count == 0)
        {
            TabVC.GetTabDisplayName = (x) =>
            {
                // Tab labels come from localization keys built from the tab key, such as
                // "dialog_profile_tab_currency".
                return RPGData.LocString("dialog_profile_tab_" + x);
            };
            TabVC.OnTabSelected = OnTabSelected;
            TabVC.CreateTabs(TabsMap.Keys);

            TabVC.SwitchToTab(_currentTab, true, true);
        }

        // Runs the refresh that was skipped while the dialog was inactive.
        if (_refreshPending)
        {
            OnLocalProfileChanged();
        }

        // play pop-in
        PopIn.Play();

        // The title handler is added on every Show and removed on every Hide, so each show and
        // hide pair must match to avoid a double subscription.
        if (IsLocalPlayer)
        {
            var localPlayerTitle = LocalPlayer.ScriptGetAs<IBindable>("active_title");
            localPlayerTitle.OnChange += OnLocalTitleChanged;
        }
    }

    public bool OnTabSelected(string oldTab, string newTab)
    {
        // Rejecting an unknown or empty tab keeps the current tab visible; a false return tells
        // the tab controller the switch was refused.
        if (!TabsMap.ContainsKey(newTab) || TabsMap[newTab] == null)
        {
            return false;
        }

        if (VisibleTab != null)
        {
            // The hide event for the old tab goes out before the new tab is shown, so listeners
            // see hide then show.
            PublishHideDialogEvent(oldTab);
            VisibleTab.gameObject.SetActive(false);
        }

        VisibleTab = TabsMap[newTab];

        if (VisibleTab != null)
        {
            _currentTab = newTab;

            VisibleTab.ShowTab();
            PublishShowDialogEvent(newTab);
        }

        return true;
    }

    public override void Hide()
    {
        // play pop-out
        PopIn.PlayOut();

        base.Hide();

        if (IsLocalPlayer)
        {
            var localPlayerTitle = LocalPlayer.ScriptGetAs<IBindable>("active_title");
            localPlayerTitle.OnChange -= OnLocalTitleChanged;
        }
    }

    public override bool OnHardwareBackButtonClicked()
    {
        // The back button goes through the same close-button click, so the input-enabled check in
        // OnClick still applies.
        UIManager.Instance.Click(CloseButton);
        return true;
    }

    // Handle Clicks (returns true if clicked)
    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if (!InputEnabled)
        {
            return;
        }

        // Clicks on tabs are consumed by the tab controller before the close button is checked.
        if (TabVC.OnClick(control_, args_))
        {
            return;
        }

        if (args_.Source == CloseButton)
        {
            UIManager.Instance.PopDialog(this);
        }
    }

    void OnLocalTitleChanged()
    {
        ProtoSimObject currentTitle = LocalPlayer.ScriptGetAs<ProtoSimObject>("active_title");

        // A title counts as shown only when it has a UX part; otherwise the label is hidden and
        // the layout reflows without it.
        bool hasTitle = currentTitle != null && currentTitle.UX != null;

        GuiHelper.SetActive(TitleLabel, hasTitle);

        if (hasTitle)
        {
            GuiHelper.SetText(TitleLabel, currentTitle.GetDisplayName());
        }

        // Relayout is needed because showing, hiding or retitling the label changes the row sizes.
        InfoFlowLayout.PerformLayout();
    }

    /// <summary>
    /// Required to prevent the loading of extended data from firing more than once.
    /// 
    /// Init Checkin -> OnLocalProfileChanged -> GetExtendedProfileData()
    /// Init Avatar will reward -> OnLocalProfileChanged -> GetExtendedProfileData() again
    /// 
    /// Ideally, we need to work on minimizing the number of cascading events on init and resulting in a call to
    /// have to reload extended data.
    /// </summary>
    private void OnLocalProfileChanged()
    {
        // Change events can arrive while the dialog is inactive; the refresh is deferred and
        // replayed from Show, so a hidden dialog never issues a fetch.
        if (!isActiveAndEnabled)
        {
            _refreshPending = true;
            return;
        }
        _refreshPending = false;

        // The fetched data replaces ProfileData, so the BFID used for later refreshes comes from
        // the latest fetched copy. The profile has changed, so it is fetched anew, not the cached copy.
        var id = _state.ProfileData.BFID;
        FriendDataManager.Instance.RefetchExtendedProfileData(id, (fetchedProfileData) =>
        {
            _state.ProfileData = fetchedProfileData;
            InfoPage.SetData(_state.ProfileData, _state.FriendData, _state.GuildData);
        });
    }

    /// <summary>
    /// Resolves all the profile data from data that exists locally.
    /// </summary>
    private class LocalProfileResolver : IProfileDataResolver
    {
        private readonly Player _localPlayer;
        private Action<ProfileData> _onResolved;
        private bool _fetched;
        private Action _onError;

        public LocalProfileResolver(Player localPlayer_)
        {
            if (localPlayer_ == null)
            {
                throw new ArgumentNullException("localPlayer_");
            }

            _localPlayer = localPlayer_;
        }

        public void Resolve(Action<ProfileData> onResolved_, Action onError_)
        {
            _onResolved = onResolved_;
            _onError = onError_;

            // A failed friend fetch is not treated as an error; it falls back to the player's
            // locally stored social parameters. Only a failed extended profile fetch invokes an
            // error.
            FriendDataManager.Instance.GetFriendData(_localPlayer.BFID, OnFriendDataResolved, (errorString) =>
            {
                OnFriendDataResolved(null);
            });
        }

        private void OnFriendDataResolved(PlayerFriendData socialData_)
        {
            if (socialData_ == null)
            {
                socialData_ = PlayerFriendData.CreateFromDictionary(_localPlayer.ScriptGetAs<BFScriptValue>("social_parameters").CastOrDefault<Dictionary<string, object>>());
            }

            // The immediate variant returns whatever is cached now and can be null; the dialog
            // later refreshes through OnLocalProfileChanged when the profile changes.
            ExternalProfileData externalData_ = FriendDataManager.Instance.GetExtendedProfileDataImmediate(_localPlayer.BFID);
            // None cached while the profile is fetched anew (it has changed): resolved once it has arrived.
            if (externalData_ == null && !_fetched)
            {
                _fetched = true;
                FriendDataManager.Instance.GetExtendedProfileData(_localPlayer.BFID, data_ => OnFriendDataResolved(socialData_), error_ => _onError.SafeInvoke());
                return;
            }

            _onResolved.Invoke(new ProfileData
            {
                SocialData = socialData_,
                ExternalData = externalData_,
                GuildData = GuildManager.Instance.Guild != null ? new GuildData(GuildManager.Instance.Guild.ExternalValues) : null
            });
        }
    }

    /// <summary>
    /// Resolves all the profile data by requesting it remotely.
    /// </summary>
    private class RemoteProfileResolver : IProfileDataResolver
    {
        /// <summary>
        /// Bit flags so independent fetches can each mark their part. FullyResolved needs all three
        /// resolved bits, and InError is checked separately.
        /// </summary>
        [Flags]
        private enum State
        {
            None = 0,
            SocialResolved = 1 << 0,
            ExternalResolved = 1 << 1,
            GuildResolved = 1 << 2,

            InError = 1 << 3,

            FullyResolved = SocialResolved | ExternalResolved | GuildResolved
        }

        private readonly long _bfid;
        private State _currentState;
        private ProfileData _profileData;
        private Action<ProfileData> _onResolved;
        private Action _onError;

        public RemoteProfileResolver(long bfid_)
        {
            _bfid = bfid_;
        }

        /// <summary>
        /// Prefilled social data lets ResolveSocialData skip the fetch and go straight to the guild
        /// lookup.
        /// </summary>
        public RemoteProfileResolver(PlayerFriendData socialData_)
        {
            _bfid = socialData_.BFID;
            _profileData.SocialData = socialData_;
        }

        private bool IsInErrorState { get { return (_currentState & State.InError) == State.InError; } }
        private bool IsFullyResolved { get { return (_currentState & State.FullyResolved) == State.FullyResolved; } }

        public void Resolve(Action<ProfileData> onResolved_, Action onError_)
        {
            _onError = onError_;
            _onResolved = onResolved_;

            // Social and extended fetches start together. The guild fetch is chained off the
            // social result because it needs the guild id, so completion order between the
            // branches is not fixed.
            ResolveSocialData();
            ResolveExternalData();
        }

        /// <summary>
        /// Resolves the social data for the player profile
        /// </summary>
        private void ResolveSocialData()
        {
            if (_profileData.SocialData != null)
            {
                MarkState(State.SocialResolved);
                ResolveGuildData();
                return;
            }

            // Retrieve a local copy of the PlayerFriendData
            FriendDataManager.Instance.GetFriendData(_bfid, (friendData) =>
            {
                _profileData.SocialData = friendData;
                MarkState(State.SocialResolved);
                ResolveGuildData();
            }, (errorString) =>
            {
                // A failed social fetch marks guild as resolved too, since no guild id can be read
                // without social data. The profile can still resolve if the extended data arrives.
                MarkState(State.SocialResolved | State.GuildResolved);
            });
        }

        private void ResolveExternalData()
        {
            if (_profileData.ExternalData != null)
            {
                MarkState(State.ExternalResolved);
                return;
            }

            FriendDataManager.Instance.GetExtendedProfileData(_bfid, (externalData) =>
            {
                _profileData.ExternalData = externalData;
                MarkState(State.ExternalResolved);
            }, (errorString) =>
            {
                MarkState(State.InError);
            });
        }

        private void ResolveGuildData()
        {
            // Any earlier error, or missing social data, ends the chain here with InError rather
            // than fetching a guild.
            if (_profileData.SocialData == null || IsInErrorState)
            {
                MarkState(State.InError);
                return;
            }

            // A negative guild id means no guild, so the guild part counts as resolved with
            // GuildData left null.
            if (_profileData.GuildData != null || _profileData.SocialData.GuildId < 0)
            {
                MarkState(State.GuildResolved);
                return;
            }

            // load the guild info
            GuildManager.Instance.FetchGuild(_profileData.SocialData.GuildId, (guildData) =>
            {
                _profileData.GuildData = guildData;
                MarkState(State.GuildResolved);
            }, (errorString) =>
            {
                // deal with error scenario
                MarkState(State.InError);
            });
        }

        /// <summary>
        /// Latches state bits as each fetch finishes. InError wins over completion, so error is
        /// checked first. Each callback is cleared after it fires, so a later completion or error
        /// cannot invoke it twice, and resolution never follows an error.
        /// </summary>
        private void MarkState(State state)
        {
            _currentState |= state;

            if (IsInErrorState)
            {
                _onError.SafeInvoke();
                _onError = null;
                return;
            }

            if (IsFullyResolved)
            {
                _onResolved.SafeInvoke(_profileData);
                _onResolved = null;
            }
        }
    }
}
