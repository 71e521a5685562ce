/*
 * Runs the town hub screen: it turns clicks on its buttons into pushed dialogs, keeps badges,
 * labels and effects in step with player sim data, and runs a slide-out accordion of special
 * offers with a one-second countdown. Start creates the two offer collections and loads the
 * background square, and UpdateSpecialOffers needs those collections to exist before it clears
 * them. Show re-subscribes to player bindables, UX events, the chat listener and the guild
 * listener, and then refreshes every widget; Hide removes those same subscriptions. OnFocused
 * refreshes the widgets again when the screen comes back on top. Scripts read a fixed set of keys
 * through ScriptGet, ScriptIsSet and ScriptTryGet.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EVVONEX.Core;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Core.BFScript;
using EVVONEX.Guilds;
using EVVONEX.Core.Events;
using EVVONEX.Server;
using EVVONEX.Hammer;
using EVVONEX.Core.Localization;
using EVVONEX.Unity;

[EVVONEX.PELMEVEL.ProtoData.ProtoName ( "town_dialog" )]
public class TownDialogAlt : DialogBase, IScriptInspectable, IEventHandler {
	public dfPanel FullInputCapture;
	
	[Header ("Main Buttons")]
	public dfButton PVEButton;
	public dfButton MyDungeonButton;
	public dfSprite MyDungeonButtonSprite;
	public dfSprite MyDungeonLockSprite;
	public dfLabel MyDungeonRaidsLabel;
	public dfButton CollectionButton;
	public dfSprite CollectionNoticeSprite;
	public dfButton ShopButton;
	public dfButton SlotsButton;
	public dfSprite SlotsNoticeSprite;
	public dfLabel PlayerName;
	public dfSprite PlayerNameContainer;
	public dfLabel VIPLabel;
	public dfSprite VIPBadgeBG;
	public dfPanel ChatPanel;
	public dfPanel TownButtons;

	[Header("Left Accordion")]
	public dfPanel LeftAccordionPanel;
	public SpecialOfferIcon LeftAccordionIconTemplate;
	public BFScrollPanel LeftAccordionScroll;
	
	[Header("ExtraButtons")]
	public dfButton CraftButton;
	public dfButton EventsButton;
	public dfButton DailyRewardsButton;
	public dfButton MailButton;
	public dfButton FriendsButton;
	public dfButton GuildButton;
	public dfButton TowerButton;
	public dfButton AetherStoreButton;
	public dfSprite TowerAvailableNotice;
	public dfButton LeadersButton;
	
	public dfSprite UnreadMessageCountIcon;
	public dfLabel UnreadMessageCountLabel;


	public dfSprite QuestsCountIcon;
	public dfLabel QuestsCountLabel;
	public dfButton QuestsButton;
	public dfButton SpecialsButton;
	public dfLabel SpecialsCountLabel;
	public dfLabel SpecialsTimerLabel;
	public dfButton AdOfferButton;
	public dfLabel AdOfferLabel;
	public dfTextureSprite AdOfferIcon;
	
	[Header("FX")]
	public GameObject QuestsRewardFX;
	public GameObject PortalButtonFX;
	public GameObject DailyRewardFX;

	private ChatBoxMini _chatBoxMini;
	private SlideIn _leftAccordionSlider;
	private Fader _leftAccordionFader;
	/// <summary>
	/// The scroll panel's data source; the slide-in callback captures this instance, so it is
	/// cleared and refilled in place rather than replaced.
	/// </summary>
	private List<SpecialOfferIcon.AnySpecialOffer> _specialOffers;
	/// <summary>
	/// Maps each spawned offer icon's button to its icon, so OnClick can route clicks and the
	/// countdown can tick each icon; cleared whenever offers are rebuilt or the accordion opens or
	/// closes.
	/// </summary>
	private Dictionary<dfControl,SpecialOfferIcon> _activeAccordionOffers;
	/// <summary>
	/// Soonest queued removal time among active offers; while it has a value the countdown
	/// coroutine keeps looping, and setting it to null ends that loop.
	/// </summary>
	private DateTime? _cachedOfferEnd;
	
	/// <summary>
	/// Starts at -1 so that a first assignment of 0 still differs from it and clears the label
	/// instead of returning early.
	/// </summary>
	private int _questBadgeNumber = -1;
	private string _questBadgeSprite = "Mail_Stamp";
	
	/// <summary>
	/// Offer shown on the previous update, compared by reference to skip reloading visuals, and
	/// bought when the ad button is clicked.
	/// </summary>
	private EVVONEX.PELMEVEL.RPG.ProtoShopItem _lastAdOfferItem;
	/// <summary>
	/// Pending icon load; cancelled before a new load or when the offer goes away, and nulled once
	/// it completes.
	/// </summary>
	private IAssetRequest _adOfferIconRequest;
	/// <summary>
	/// Keeps repeated back presses from stacking several quit boxes.
	/// </summary>
	private bool _quitConfirmationVisible = false;

	private const int MinutesBetweenUnreadMessageUpdates = 5;

	/// <summary>
	/// Exposed to scripts as unread_mail_count; reads the session's cached count, or 0 with no
	/// session, and RefreshUnreadMessageToaster fires its OnChange.
	/// </summary>
	public BindableGetter<long> UnreadMailCount = new BindableGetter<long> ( () => Hammer.Session != null ? Hammer.Session.CachedUnreadMailCount : 0 );
	
	private static MethodInfo _ScriptMethod_Subscribe_info_;
	private ScriptFunction _ScriptMethod_Subscribe;
	private ScriptFunction ScriptMethod_Subscribe { get {
		// The MethodInfo sits in a static field, so the lookup of Subscribe with this signature
		// runs once for all instances; the ScriptFunction bound to this instance is built lazily
		// on first access.
		_ScriptMethod_Subscribe_info_ = _ScriptMethod_Subscribe_info_ ?? GetType (  ).GetMethod<Func<IScriptInspectable, EVVONEX.Core.BFScript.Expression[], IBindable>> ( "Subscribe", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
		_ScriptMethod_Subscribe = _ScriptMethod_Subscribe ?? ScriptFunction.Create ( this, _ScriptMethod_Subscribe_info_ ); 
		return _ScriptMethod_Subscribe; } }
	private GetterSetter<int> _QuestBadgeNumber_GetterSetter;
	/// <summary>
	/// Built lazily; script writes go through the QuestBadgeNumber setter, so the label and FX
	/// update as well.
	/// </summary>
	private GetterSetter<int> QuestBadgeNumber_GetterSetter { get { return _QuestBadgeNumber_GetterSetter ?? ( _QuestBadgeNumber_GetterSetter = new GetterSetter<int> ( (Func<int>) ( (  ) => QuestBadgeNumber ), (Action<int>) ( ( v ) => { QuestBadgeNumber = v.CastToType<int> (  ); } ), "UX", true ) ); } }
	private GetterSetter<string> _QuestBadgeSprite_GetterSetter;
	private GetterSetter<string> QuestBadgeSprite_GetterSetter { get { return _QuestBadgeSprite_GetterSetter ?? ( _QuestBadgeSprite_GetterSetter = new GetterSetter<string> ( (Func<string>) ( (  ) => QuestBadgeSprite ), (Action<string>) ( ( v ) => { QuestBadgeSprite = v.CastToType<string> (  ); } ), "UX", true ) ); } }
	/// <summary>
	/// Unknown keys fall through to ScriptDefault, which gives null when there is none; a null key
	/// also reaches default. The badge keys return the getter/setter wrappers, not raw values, so
	/// scripts can write them.
	/// </summary>
	public object ScriptGet ( object key_ ) { switch ( key_ != null ? key_.ToString (  ) : null ) { case "input_enabled": return /* READ */ _scriptInputEnabled;
			case "is_focused": return /* READ */ _scriptFocused;
			case "is_showing": return /* READ */ _scriptShowing;
			case "name": return /* READ */ Name;
			case "pending_asset_requests": return /* READ */ PendingAssetRequests;
			case "quest_badge_number": return QuestBadgeNumber_GetterSetter;
			case "quest_badge_sprite": return QuestBadgeSprite_GetterSetter;
			case "resources": return /* READ */ ResourceWidgets;
			case "shown_before": return /* READ */ ShownBefore;
			case "subscribe": return ScriptMethod_Subscribe;
			case "unread_mail_count": return UnreadMailCount;
			case "ux_dialog": return /* READ */ UXDialog;
			default: return ScriptDefault.AsScriptInspectable (  )?.ScriptGet ( key_ );
		}
	}
	/// <summary>
	/// True for each key handled explicitly; any other key counts as set only if ScriptDefault
	/// exists and reports it.
	/// </summary>
	public bool ScriptIsSet ( object key_ ) {
		switch ( key_ != null ? key_.ToString (  ) : null ) { case "input_enabled": return true;
			case "is_focused": return true;
			case "is_showing": return true;
			case "name": return true;
			case "pending_asset_requests": return true;
			case "quest_badge_number": return true;
			case "quest_badge_sprite": return true;
			case "resources": return true;
			case "shown_before": return true;
			case "subscribe": return true;
			case "unread_mail_count": return true;
			case "ux_dialog": return true;
			default: return ScriptDefault != null && ScriptDefault.AsScriptInspectable (  ).ScriptIsSet ( key_ );
		}
	}
	/// <summary>
	/// Uses the same key table as ScriptGet and ScriptIsSet, so a new key has to be added to all
	/// three.
	/// </summary>
	public bool ScriptTryGet ( object key_, out object result_ ) {
		switch ( key_ != null ? key_.ToString (  ) : null ) { case "input_enabled":
				result_ = _scriptInputEnabled;
				return true;
			case "is_focused":
				result_ = _scriptFocused;
				return true;
			case "is_showing":
				result_ = _scriptShowing;
				return true;
			case "name":
				result_ = Name;
				return true;
			case "pending_asset_requests":
				result_ = PendingAssetRequests;
				return true;
			case "quest_badge_number":
				result_ = QuestBadgeNumber_GetterSetter;
				return true;
			case "quest_badge_sprite":
				result_ = QuestBadgeSprite_GetterSetter;
				return true;
			case "resources":
				result_ = ResourceWidgets;
				return true;
			case "shown_before":
				result_ = ShownBefore;
				return true;
			case "subscribe":
				result_ = ScriptMethod_Subscribe;
				return true;
			case "unread_mail_count":
				result_ = UnreadMailCount;
				return true;
			case "ux_dialog":
				result_ = UXDialog;
				return true;
			default:
				// With no default inspectable the lookup fails with a null result.
				var sid_ = ScriptDefault.AsScriptInspectable (  );
				if ( sid_ != null ) { return sid_.ScriptTryGet ( key_, out result_ ); }
				else {
					result_ = null;
					return false;
				}
		}
	}

	protected override bool checkForNewSessionRequested { get { return true; } }

	/// <summary>
	/// The collections must exist before the first UpdateSpecialOffers call, which clears both.
	/// </summary>
	protected override void Start (  ) {
		base.Start (  );
		_specialOffers = new List<SpecialOfferIcon.AnySpecialOffer>();
		_activeAccordionOffers = new Dictionary<dfControl, SpecialOfferIcon>();
		// The town square behind the town, where the player's heroes stroll.
		DialogAssetRequest<TownSquareView>( "UI/BackgroundScenes/TownSquare", square_ => _townSquare = Instantiate( square_.asset.gameObject ) );
	}

	/// <summary>
	/// Holds the instance made in Start's load callback; stays null if that load never finished.
	/// </summary>
	GameObject _townSquare;

	/// <summary>
	/// Removes the background square as well, since the square is a separate instance from this
	/// dialog.
	/// </summary>
	void OnDestroy (  ) {
		if ( _townSquare != null ) Destroy ( _townSquare );
	}

	/// <summary>
	/// Always returns true, so every back press is consumed. With input enabled it opens one quit
	/// box; Yes sends the Android task to the background rather than quitting, and elsewhere it
	/// only closes the box. Both buttons clear the guard flag.
	/// </summary>
	public override bool OnHardwareBackButtonClicked() {
		if(!InputEnabled)
			return true; //Eat everything if the screen is currently locked
		Action cancelCallback = delegate() {
			_quitConfirmationVisible = false;
		};
		Action okCallback = delegate() {
			_quitConfirmationVisible = false;
			// moveTaskToBack is queued on the activity's UI thread through runOnUiThread.
			if (Application.platform == RuntimePlatform.Android) {
				AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
	    		AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
	    		activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>{
	    			activity.Call<bool>("moveTaskToBack", true);
				}));
			}
		};
		if(!_quitConfirmationVisible) {
			_quitConfirmationVisible = true;
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RPGData.LocString("quit_confirmation_title"), RPGData.LocString("quit_confirmation_body"), RPGData.LocString("yes"), okCallback, cancelCallback);
		}
		return true;
	}

	/// <summary>
	/// Turns all three effects off before showing; the quest badge setter and UpdateDailyRewards
	/// switch theirs back on when needed.
	/// </summary>
	public override void PreShow ( Action callback_ ) {
		base.PreShow ( callback_ );

		if ( QuestsRewardFX != null ) { QuestsRewardFX.SetActive ( false ); }
		if ( DailyRewardFX != null ) { DailyRewardFX.SetActive ( false ); }
		if ( PortalButtonFX != null ) { PortalButtonFX.SetActive ( false ); }
	}

	private void UpdateDailyRewards() {
		if ( DailyRewardFX != null )
		{
			DailyRewardFX.SetActive( Hammer.Sim.Player.EligableForAnyDailyReward );
		}
	}

	/// <summary>
	/// Does nothing when unchanged. A positive value shows the number and the reward FX; zero or
	/// less empties the label and hides the FX, so 3 gives "3" with FX and 0 gives "" without it.
	/// </summary>
	private int QuestBadgeNumber {
		get { return _questBadgeNumber; }
		set {
			if ( value == _questBadgeNumber ) { return; }
			_questBadgeNumber = value;
			var labelText_ = _questBadgeNumber > 0 ? _questBadgeNumber.ToString (  ) : string.Empty;
			GuiHelper.SetText ( QuestsCountLabel, labelText_ );
			if ( QuestsRewardFX != null ) { QuestsRewardFX.SetActive ( _questBadgeNumber > 0 ); }
		}
	}
	/// <summary>
	/// The icon is shown for any non-empty sprite name and hidden for an empty one.
	/// </summary>
	private string QuestBadgeSprite {
		get { return _questBadgeSprite; }
		set {
			if ( value == _questBadgeSprite ) { return; }
			_questBadgeSprite = value;
			GuiHelper.SetSprite ( QuestsCountIcon, value );
			bool visible_ = !value.IsNullOrEmpty (  );
			GuiHelper.SetVisible ( QuestsCountIcon, visible_ );
		}
	}
	
	private void CheckQuestRewards() {
		// Only queues the command; nothing here waits for its result.
		Hammer.UX.QueueUserCommand ( new NamedCommand ( "update_player_rewards" ) );
	}

	private void CheckDailyRewardsCommand()
	{
		//We have to call this every time we show because it updates the not-logged-in state
		Hammer.UX.QueueUserCommand ( new NamedCommand ( "check_daily_rewards" ) );
	}
	
	private void UpdateMyDungeonButton()
	{
		// A missing value counts as false, so the button stays locked with the lock sprite shown.
		bool rpgDungeonAvailable = Hammer.Sim.Player.ScriptGetOrDefault<bool>( "rpg_dungeon_enabled", false );
		GuiHelper.SetEnabled( MyDungeonButton, rpgDungeonAvailable );
		GuiHelper.SetVisible( MyDungeonButtonSprite, rpgDungeonAvailable );
		GuiHelper.SetVisible( MyDungeonLockSprite, !rpgDungeonAvailable );

		int numRaids = Hammer.Sim.Player.ScriptGetAs<int>( "raid_tickets", 0 );
		GuiHelper.SetText( MyDungeonRaidsLabel, numRaids );
		if ( MyDungeonRaidsLabel != null && MyDungeonRaidsLabel.Parent != null )
		{
			// The raid counter needs both conditions: unlocked with 0 tickets hides it, and locked
			// with 2 tickets also hides it.
			GuiHelper.SetVisible( MyDungeonRaidsLabel.Parent, rpgDungeonAvailable && numRaids > 0 );
		}
	}

	/// <summary>
	/// Runs every frame, but a fetch starts only once five minutes have passed since the session
	/// last cached the count.
	/// </summary>
	protected override void Update (  ) {
		base.Update (  );
		//Update unread messages
		if ( IsTimeToRefreshUnreadMailToaster (  ) ) { Hammer.Session.GetInboxUnreadSize ( RefreshUnreadMessageToaster ); }
	}
	
	/// <summary>
	/// Notifies bindable listeners first, then sets the label and shows the icon only when the
	/// count is above zero.
	/// </summary>
	public void RefreshUnreadMessageToaster() {
		UnreadMailCount.OnChange.Invoke (  );
		var count_ = Hammer.Session.CachedUnreadMailCount;
		GuiHelper.SetText ( UnreadMessageCountLabel, count_ );
		GuiHelper.SetVisible ( UnreadMessageCountIcon, count_ > 0 );
	}
	/// <summary>
	/// The timestamp is compared with UtcNow: cached 4m59s ago gives false, 5m ago gives true.
	/// </summary>
	private bool IsTimeToRefreshUnreadMailToaster (  ) { return DateTime.UtcNow.Subtract ( Hammer.Session.LastTimeCachedUnreadMailCount ).TotalMinutes >= MinutesBetweenUnreadMessageUpdates; }

	private void UpdatePlayerName()
	{
		var player = Hammer.Sim.Player;
		
		GuiHelper.SetText( PlayerName, player.Name );
		GuiHelper.SetVisible( PlayerNameContainer, player.HasName );
		
		// The leaders button's container shows only for players with a name.
		if(LeadersButton != null && LeadersButton.Parent != null)
			GuiHelper.SetActive(LeadersButton.Parent, player.HasName);
	}
	
	public override void Show ()
	{
		// Read before base.Show so the first-show check uses the state from before this call.
		var firstShown_ = !ShownBefore;
		base.Show ();

		if ( firstShown_ ) {
			// The first show wires up the accordion, and that step refreshes the offers itself;
			// later shows only refresh.
			SetupSpecialSlideouts ( LeftAccordionPanel, LeftAccordionScroll );
		}
		else {
			UpdateSpecialOffers (  );
		}
		
		var sim_ = Hammer.Sim;
		// Hide removes this handler; Show adds it on every show, so each Show needs a matching
		// Hide or handlers stack.
		sim_.Player.ScriptGetAs<IBindable>( "rpg_dungeon_enabled", null ).OnChange += UpdateMyDungeonButton;

		// The chat listener resumes here and is suspended in Hide; the panel is active only when
		// chat_enabled is true.
		if (ChatPanel != null)
		{
			_chatBoxMini = ChatPanel.GetComponent<ChatBoxMini>();
			if(_chatBoxMini != null)
				_chatBoxMini.ResumeChatListener();
			
			var chatEnabled = Hammer.Sim.Player.ScriptGetOrDefault<bool>( "chat_enabled", false );
			if (chatEnabled)
				EVVONEX.Chat.ChatManager.Instance.CheckForNewChatMessages();

			GuiHelper.SetActive(ChatPanel, chatEnabled);
		}

		EVVONEX.Stats.StatsTracking.LogMainMenuShown();
		
		RefreshUnreadMessageToaster ();
		
		UpdatePlayerName();
		SetPlayerVIPLabel();
		var eventMotdsAvailable = Hammer.Sim.Player.ScriptGetAs<IBindable>("event_motds_available", null);
		if(EventsButton != null && EventsButton.Parent != null)
		{
			//Update whether the button is enabled or not, based on the "active" value of event_motds_avaialable
			GuiHelper.BindActive(EventsButton.Parent, eventMotdsAvailable, null, "active");
		}

		// The accordion always starts closed when the screen shows.
		CloseLeftAccordionMenu();
		
		sim_.Player.ScriptGetAs<IBindable>("active_offers", null).OnChange +=
			UpdateSpecialOffers;
		
		// Same check as Update, so a stale count starts refreshing on show without waiting a
		// frame.
		if ( IsTimeToRefreshUnreadMailToaster (  ) ) { Hammer.Session.GetInboxUnreadSize ( RefreshUnreadMessageToaster ); }
		
		UpdateMyDungeonButton();
		UpdateDailyRewards ();
		UpdateAdOffer ();
		
		if ( TowerAvailableNotice != null ) {
			// Re-checked every 10 seconds: the notice shows when the player has a tower object or
			// meets can_start_tower.
			GuiHelper.Poll (
				TowerAvailableNotice,
				TimeSpan.FromSeconds(10d),
				s => { 
					GuiHelper.SetVisible(
						s,
						sim_.Player.ScriptGetAs<SimObject>("tower", null) != null ||
						sim_.Player.EvaluateRequirement("can_start_tower")
					);
				}
			);
		}

		// Hidden until GuildManager reports the initial guild state, when UpdateGuildButtonEnabled
		// shows it; Hide removes the listener.
		GuiHelper.SetActive(GuildButton, false);
		GuildManager.Instance.AddInitialGuildStateListener(UpdateGuildButtonEnabled);
		
		var ux_ = Hammer.UX.Manager;
		// These names are the ones OnEvent checks; RemoveHandler in Hide drops all four.
		ux_.AddSubscriber( "vip_rank_changed", this );
		ux_.AddSubscriber( "eligible_offers_updated", this );
		ux_.AddSubscriber( "end_shop_purchase", this );
		ux_.AddSubscriber( "shop_stock_updated", this );
		
		bool hasAetherStore = Hammer.Sim.ScriptInvoke<bool>( "show_aether_store_button" );
		if( AetherStoreButton != null && AetherStoreButton.Parent != null )
		{
			GuiHelper.SetActive(AetherStoreButton.Parent, hasAetherStore );
		}
	}
	
	/// <summary>
	/// Only active when ads are enabled. The item from the sim is shown only if both requirement
	/// checks pass, and its visuals are rebuilt only when the reference differs from the last item.
	/// </summary>
	private void UpdateAdOffer () {
		if ( Hammer.UX.AreAdsEnabled ) {
			var adOfferItem_ = Hammer.Sim.ScriptInvoke<EVVONEX.PELMEVEL.RPG.ProtoShopItem> ( "get_town_ad_offer_item" );
			List<LocalizedString> unmetRequirementReasons_ = null;
			if ( adOfferItem_ != null && adOfferItem_.RequirementsMet ( unmetRequirementReasons_ ) && adOfferItem_.PrePurchaseRequirementsMet ( unmetRequirementReasons_ ) ) {
				//Update the visuals, but only if it's different from before
				if ( _lastAdOfferItem != adOfferItem_ ) {
					// Drops the load for the previous item first, so its late callback can't
					// replace the new icon.
					CancelDialogAssetRequest ( _adOfferIconRequest );
					_adOfferIconRequest = null;
					
					if ( AdOfferLabel != null ) { GuiHelper.SetText ( AdOfferLabel, adOfferItem_.FriendlyName ); }
					if ( !String.IsNullOrEmpty (adOfferItem_.IconName) && AdOfferIcon != null ) {
						// The icon's container is activated only in the load callback, so the icon
						// appears once its texture has arrived.
						_adOfferIconRequest = DialogAssetRequest <Texture2D>( adOfferItem_.IconName, ( req ) => {
							AdOfferIcon.Texture = req.asset;
							GuiHelper.SetActive (AdOfferIcon.Parent, true);
							_adOfferIconRequest = null;
						} );
					}
				}
			}
			else {
				// No offer, or failed requirements: cancel the load, hide the icon and clear the
				// item, so a click buys nothing and the next valid offer rebuilds the visuals.
				CancelDialogAssetRequest ( _adOfferIconRequest );
				_adOfferIconRequest = null;
				adOfferItem_ = null;
				if ( AdOfferIcon != null && AdOfferIcon.Parent != null ) {
					GuiHelper.SetActive ( AdOfferIcon.Parent, false );
				}
			}
			
			// Recorded on both branches; null when no offer qualified.
			_lastAdOfferItem = adOfferItem_;
		}
		else if ( AdOfferIcon != null && AdOfferIcon.Parent != null ) { GuiHelper.SetActive ( AdOfferIcon.Parent, false );	}
	}

	/// <summary>
	/// Finds the slider and fader under the panel. Icons are built from _specialOffers only when a
	/// slide-in completes, not when the list changes.
	/// </summary>
	private void SetupSpecialSlideouts ( dfPanel panel_, BFScrollPanel scrollPanel_ ) {
		_leftAccordionSlider = panel_.GetComponentInChildren<SlideIn> (  );
		_leftAccordionFader = panel_.GetComponentInChildren<Fader> (  );
		
		//Setup the accordion for when it pops out
		_leftAccordionSlider.OnSlideInComplete = () => scrollPanel_.Init<SpecialOfferIcon.AnySpecialOffer>(LeftAccordionIconTemplate.gameObject,
		                                                     _specialOffers,
		                                                    (itm, data) =>
		{
				var newIcon = itm.GetComponent<SpecialOfferIcon>();
				newIcon.Initialize(data);

				// This registration is what lets OnClick recognise the icon's button and the
				// countdown tick it.
				_activeAccordionOffers[newIcon.Button] = newIcon;
		});

		//Populate will refresh on slide in
		UpdateSpecialOffers();
	}
	
	/// <summary>
	/// The first name that matches wins, in the order checked; UpdateMyDungeonButton runs for every
	/// event, named or not.
	/// </summary>
	void IEventHandler.OnEvent(IEventScope[] scopes_, EVVONEX.Core.Events.Event event_) {
		var ne_ = event_ as NamedEvent;
		if ( ne_ != null ) {
			if ( ne_.Names.Contains ( "vip_rank_changed" ) ) {
				SetPlayerVIPLabel (  );
			}
			else if ( ne_.Names.Contains ( "eligible_offers_updated" ) ) {
				UpdateSpecialOffers (  );
			}
			else if ( ne_.Names.Contains ( "end_shop_purchase" ) || ne_.Names.Contains ( "shop_stock_updated" ) ) {
				UpdateAdOffer (  );
			}
		}
		
		UpdateMyDungeonButton();
	}
	
	private void SetPlayerVIPLabel()
	{
		var player = Hammer.Sim.Player;
		// The label is written only when a rank exists; otherwise only the badge background is
		// turned off.
		if (player.HasVIPRank())
		{
			GuiHelper.SetText( VIPLabel, Hammer.Sim.Player.VIPRank.Rank.ToString() );
			GuiHelper.SetActive(VIPBadgeBG, true);
		}
		else
		{
			GuiHelper.SetActive(VIPBadgeBG, false);
		}
	}

	private void UpdateSpecialOffers() {
		// Notes whether a countdown was already running before the end time is recomputed below.
		bool shouldRetriggerCoroutine_ = _cachedOfferEnd.HasValue;
		_cachedOfferEnd = null;
		
		// Cleared because the scroll panel rebuilds the icons, and they register again.
		_activeAccordionOffers.Clear();
		var offers = Hammer.UX.PlayerUX.ScriptInvoke<List<object>>("determine_town_visible_offers");
		
		_specialOffers.Clear();
		for(int i = 0; i < offers.Count; ++i)
		{
			var obj = offers[i];
			SimObject activeToInit = null;
			ProtoSimObject pendingToInit = null;
			
			// Results that are neither SimObject nor ProtoSimObject are dropped.
			if((activeToInit = obj as SimObject) != null)
				_specialOffers.Add(new SpecialOfferIcon.AnySpecialOffer() {ActiveOffer = activeToInit});
			else if((pendingToInit = obj as ProtoSimObject) != null)
				_specialOffers.Add(new SpecialOfferIcon.AnySpecialOffer() {PendingOffer = pendingToInit});
		}
		
		//Check viewed status for all icons
		var player = Hammer.Sim.Player;
		// Offers that fail the has_offer_been_viewed_pending check go into one command; for
		// example, three offers with one failing send one id.
		var toMarkViewed = new List<int>();
		for(int i = 0; i < _specialOffers.Count; ++i)
		{
			var itmOffer = _specialOffers[i].ProtoOffer;
			if(!player.ScriptInvoke<bool>("has_offer_been_viewed_pending", itmOffer))
				toMarkViewed.Add(itmOffer.ProtoID);
		}
		
		if(toMarkViewed.Count > 0)
			Hammer.UX.QueueUserCommand(new NamedCommand("mark_offers_as_viewed", "offer_ids", toMarkViewed));
		
		// With no offers the specials button is hidden and the accordion closes.
		bool anyToShow_ = _specialOffers.Count > 0;
		GuiHelper.SetActive(SpecialsButton, anyToShow_);

		if(anyToShow_)
		{
			GuiHelper.SetText(SpecialsCountLabel, _specialOffers.Count.ToString());
			
			//Update the countdown timer
			var activeOfferLifetimes = _specialOffers
				.BFSelect(offer => offer.IsActive ? Hammer.Sim.GetQueuedRemovalTime(offer.ActiveOffer) : null)
					.BFWhere(lifetime => lifetime != null)
					.BFSelect(lifetime => lifetime.GetValueOrDefault());
			
			bool anyActiveOffers_ = activeOfferLifetimes.Count > 0;
			GuiHelper.SetActive(SpecialsTimerLabel, anyActiveOffers_);
			
			if(anyActiveOffers_)
			{
				// Ascending sort, so for removals at 10:05 and 10:02 the 10:02 one drives the
				// label.
				activeOfferLifetimes.Sort();
				_cachedOfferEnd = activeOfferLifetimes[0];
			}

			// Rebuilds icons only while the accordion is in or sliding in; otherwise the slide-in
			// callback builds them next time.
			if(_leftAccordionSlider != null && _leftAccordionSlider.IsCurrentlyInOrSlidingIn && LeftAccordionScroll != null)
				LeftAccordionScroll.Refresh();
		}
		else {
			CloseLeftAccordionMenu();
		}

		// A coroutine that is already running reads the new end time on its next tick, so one
		// starts only when none was running.
		if(!shouldRetriggerCoroutine_ && _cachedOfferEnd != null)
			StartCoroutine ( UpdateOfferCountdown (  ) );
	}
	
	/// <summary>
	/// Once a second it writes the clamped remaining time, formatted by script, and ticks each
	/// accordion icon; it stops when _cachedOfferEnd is null.
	/// </summary>
	private IEnumerator UpdateOfferCountdown ()
	{
		while(_cachedOfferEnd != null)
		{
			var timeLeft_ = _cachedOfferEnd.GetValueOrDefault() - Hammer.Sim.Now;
			// An end 30 seconds in the past shows zero, not a negative span.
			timeLeft_ = timeLeft_ > TimeSpan.Zero ? timeLeft_ : TimeSpan.Zero;
			string remainingString_ = Hammer.UX.ScriptInvoke<string>( "format_timespan", timeLeft_ );
			
			GuiHelper.SetText(SpecialsTimerLabel, remainingString_);
			
			foreach(var kvp in _activeAccordionOffers)
				kvp.Value.UpdateTime();
			
			yield return new WaitForSeconds(1);
		}
	}

	public override void Hide()
	{
		base.Hide();
		
		// Nulling this ends the countdown loop on its next check.
		_cachedOfferEnd = null;

		var player = Hammer.Sim.Player;
		player.ScriptGetAs<IBindable>("rpg_dungeon_enabled", null).OnChange -= UpdateMyDungeonButton;
		player.ScriptGetAs<IBindable>("active_offers", null).OnChange -= UpdateSpecialOffers;

		if(_chatBoxMini != null)
			_chatBoxMini.SuspendChatListener();
		
		Hammer.UX.Manager.RemoveHandler( this );
		GuildManager.Instance.RemoveInitialGuildStateListener(UpdateGuildButtonEnabled);
	}

	public override void OnFocused()
	{
		// Refreshes the widgets that screens above may have changed, and queues the reward checks
		// again.
		base.OnFocused();
		SetPlayerVIPLabel();
		UpdatePlayerName();
		// Back on top: the raid count as spent or refilled on the screens above.
		UpdateMyDungeonButton();
		UpdateDailyRewards();
		CheckQuestRewards();
		GuiHelper.SetVisible(CollectionNoticeSprite, Hammer.Sim.Player.HasUpgradeableCharacter());
		//Always do the daily rewards check. This is to handle when the player goes to the profile to login.check.
		CheckDailyRewardsCommand();
		
		Hammer.BlockAndDownloadContent ();
	}
	
	private void UpdateGuildButtonEnabled()
	{
		// Only ever activates the button; Show is what hides it.
		GuiHelper.SetActive(GuildButton, true);
	}
	
	private void OpenAccordionMenu(dfPanel panel_, Fader fader_, SlideIn slider_)
	{
		// Activates the panel before the fade and slide play.
		GuiHelper.SetActive(panel_, true);
		if(fader_ != null)
			fader_.FadeIn();
		if(slider_ != null)
			slider_.PlayIn();
	}
	
	private void CloseAccordionMenu(dfPanel panel_, Fader fader_, SlideIn slider_)
	{
		// Snaps the animations out before deactivating the panel.
		if(slider_ != null)
			slider_.SetOut();
		if(fader_ != null)
			fader_.SetOut();
		GuiHelper.SetActive(panel_, false);
	}
	
	private void OpenLeftAccordionMenu()
	{
		if(LeftAccordionPanel != null)
			OpenAccordionMenu(LeftAccordionPanel, _leftAccordionFader, _leftAccordionSlider);
		
		// Icons register again once the slide-in completes and the scroll panel builds them.
		_activeAccordionOffers.Clear();
	}
	
	private void CloseLeftAccordionMenu()
	{
		if(LeftAccordionPanel != null)
		{
			CloseAccordionMenu(LeftAccordionPanel, _leftAccordionFader, _leftAccordionSlider);
			// Also empties the scroll contents, so the next slide-in builds them fresh.
			LeftAccordionScroll.Clear();
		}
		
		_activeAccordionOffers.Clear();
	}
	
	/// <summary>
	/// A press outside the open accordion closes it, and so does a press with no source.
	/// SpecialsButton is exempt because its click in OnClick does the toggling.
	/// </summary>
	public void OnMouseDown(dfControl control_, dfMouseEventArgs args_)
	{
		if(LeftAccordionPanel != null && LeftAccordionPanel.gameObject.activeSelf)
		{
			if(args_.Source == null || args_.Source != SpecialsButton && !Utility.IsChild(LeftAccordionPanel.gameObject.transform, args_.Source.gameObject.transform))
				CloseLeftAccordionMenu();
		}
	}
	
	private void OpenGuildDialog()
	{
		// Players in a guild get the guild dialog; others get the create-or-search dialog.
		GuildDialog.HideGuildConnectingPopUp();

		var guild = GuildManager.Instance.Guild;
		if(guild != null)
		{
			var guildData = new GuildData(guild.ExternalValues);
			UIManager.Instance.PushDialog<GuildDialog>( new GuildDialog.SetupState(guildData) );
		}
		else
		{
			UIManager.Instance.PushDialog<GuildCreateOrSearchDialog>();
		}
	}
	
	/// <summary>
	/// Ignored while input is disabled. Many branches disable input before pushing, and that also
	/// makes the back button handler swallow presses.
	/// </summary>
	public void OnClick(dfControl control_, dfMouseEventArgs args_)
	{
		var sim_ = Hammer.Sim;
		if(!InputEnabled || args_.Source == null)
			return;

		if(args_.Source == GuildButton)
		{
			if(!Hammer.Sim.Player.IsEligableForGuildButton())
			{
				var state = new MessageBox.SetupState(true)
				{
					btnState = MessageBox.ButtonState.CheckOnly,
					title = (string)RPGData.LocString("guilds_locked_title"),
					message = (string)RPGData.LocString("guilds_locked_message"),
					charPose = "frown"
				};

				UIManager.Instance.PushDialog<MessageBox>( state );
			}
			else
			{
				GuildDialog.ShowGuildConnectingPopUp();
				// Both the success and the error callback open the dialog; a false return opens it
				// at once.
				if(GuildManager.Instance.AttemptThrottledSync(OpenGuildDialog, (err) => { OpenGuildDialog(); }) == false)
				{
					OpenGuildDialog();
				}
			}
		}
		else if(args_.Source == CollectionButton)
		{
			InputEnabled = false;
			UIManager.Instance.PushCharacterCollectionDialog();
		}
		else if(args_.Source == TowerButton)
		{
			UIManager.Instance.AttemptPushTowerDialog();
		}
		else if(args_.Source == SpecialsButton)
		{
			if(LeftAccordionPanel != null && LeftAccordionPanel.gameObject.activeSelf)
				CloseLeftAccordionMenu();
			else
				OpenLeftAccordionMenu();

		}
		else if(_activeAccordionOffers.ContainsKey(args_.Source))
		{
			// Buttons are keys only for icons built during the current slide-in.
			var specialIcon = _activeAccordionOffers[args_.Source];
			Hammer.UX.PlayerUX.Execute("display_offer", "offer", specialIcon.ProtoOffer);
		}
		else if(args_.Source.name == "PlayerPanel" || args_.Source.name == "VIPBadgeBG")
		{
			//Go to profile dialog
			InputEnabled = false;
			PlayerProfileDialog.ShowProfileForLocal("profile");
		}
		else if(args_.Source == SlotsButton)
		{
			InputEnabled = false;
			UIManager.Instance.PushDialog<SlotsDialog>();
		}
		else if (args_.Source == CraftButton)
		{
			InputEnabled = false;
			//If the player can't use crafting yet, show a popup. Otherwise, go to Crafting Evos screen.
			if(sim_.Player.EvaluateRequirement("can_combine_evos"))
				UIManager.Instance.PushDialog<CraftingDialog>(new CraftingDialog.SetupState{InitialCraftState = CraftingDialog.CraftState.Evos });
			else
				UIManager.Instance.ShowMessageBox( new MessageBox.SetupState(true)
				{
					btnState = MessageBox.ButtonState.CheckOnly,
					message = (string)RPGData.LocString("crafting_locked"),
					charPose = "frown"
				});
		}
		else if(args_.Source == PVEButton)
		{
			InputEnabled = false;
			GoToWorldMap();
		}
		else if(args_.Source == ShopButton)
		{
			InputEnabled = false;
			var setupState_ = new ShopDialog.SetupState ( "town" ) { sourceTag = "ShopButton" };
			UIManager.Instance.PushShopDialog ( setupState_ );
		}
		else if(args_.Source == AetherStoreButton)
		{
			InputEnabled = false;
			var setupState_ = new ShopDialog.SetupState ( "town_aether" ) { sourceTag = "AetherShopButton" };
			UIManager.Instance.PushShopDialog ( setupState_ );
		}
		else if(args_.Source == MyDungeonButton || (MyDungeonButton != null && args_.Source == MyDungeonButton.Parent))
		{
			UIManager.Instance.GoToMyDungeon();
		}
        else if (args_.Source == FriendsButton)
        {
            UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState { Sim = sim_, SocialMed = new SocialMediator(sim_.Player, sim_.PlayerFriendList, sim_.IgnoreList, Hammer.Session) });
        }
		else if(args_.Source == MailButton)
		{
			UIManager.Instance.PushDialog<MailDialog>();
		}
		else if(args_.Source == LeadersButton)
		{
			// Without loaded leaderboards the click does nothing.
			if ( RPGData.LoadedData.Leaderboards != null )
				UIManager.Instance.PushDialog<RankingsDialog>( new RankingsDialog.SetupState() );
		}
		else if(args_.Source == DailyRewardsButton)
		{
			UIManager.Instance.PushDialog<DailyRewardDialog>( DailyRewardDialog.BuildForPlayer( Hammer.Sim.Player ) );
		}
		else if(args_.Source == QuestsButton)
		{
			InputEnabled = false;

			GuildDialog.ShowGuildConnectingPopUp();

			// Declared null first so the lambda can refer to itself and remove itself, so it runs
			// only once.
			Action onGuildStateKnown = null;
			onGuildStateKnown = () =>
			{
				GuildManager.Instance.RemoveInitialGuildStateListener(onGuildStateKnown);

				GuildDialog.HideGuildConnectingPopUp();

				var state = QuestsDialog.SetupState.CreateDefault();
				state.startingCategory = Hammer.UX.ScriptInvoke<string>("get_quest_start_category_for_entry", "town");
				state.restrictToCategories = Hammer.UX.ScriptInvoke<string[]>("get_quest_categories_for_entry", "town");
				UIManager.Instance.PushDialog<QuestsDialog>( state );
			};
			GuildManager.Instance.AddInitialGuildStateListener(onGuildStateKnown);
		}
		else if(args_.Source == AdOfferButton && _lastAdOfferItem != null) {
			_lastAdOfferItem.AttemptPurchase ( sim_.Context );
		}
	}

	public void GoToWorldMap()
	{
		// Passes the last entered campaign dungeon id, or 0 if there is none, as
		// last_played_dungeon_id.
		UIManager.Instance.PushDialog<WorldMapDialog>(new WorldMapDialog.SetupState{Params = NamedValues.Create("last_played_dungeon_id", Hammer.Sim.Player.ScriptGetAs<int>("last_entered_campaign_dungeon_id", 0))} );
	}
}
