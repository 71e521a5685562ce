/*
 * Shows a guild's member roster as a scrollable list that can be re-sorted, with buttons to mail
 * the whole guild and to invite a player. Setup stores the board rows and the owning dialog and
 * builds the sort labels, and SetupView sets button visibility and the membership count before
 * fading out old content and calling FetchAndFill. FetchAndFill asks the guild manager for the
 * guild first if the roster keys are not loaded, and otherwise maps each member id to the score
 * from the matching board row. Fill then sorts the keys by the chosen option and feeds them to the
 * scroll panel. The sort button cycles the option and calls Fill again without rebuilding the
 * score map.
 */
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Guilds;
using EVVONEX.Hammer;
using EVVONEX.Hammer.UI;
using EVVONEX.Session;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using BFScript = EVVONEX.Core.BFScript;

/// <summary>
/// The three Script methods let script code read fields by fixed snake_case keys; all three accept
/// the same fourteen keys, and the sort state and score map are not reachable through them.
/// </summary>
public class GuildDialogRosterPanel : GuildDialogPanel, BFScript.IScriptInspectable
{
    /// <summary>
    /// Declaration order matters: each value doubles as its key in mSortByOptions and as the
    /// position the sort button cycles through, so the values must stay contiguous from zero.
    /// </summary>
    private enum RosterSortOption
    {
        Rank,
        Name,
        Level,
        Activity,
        Crowns,
        Trophies,
        Power
    }

    [Header("Controls")]
    public dfControl SendMailButtonRoot;

    public dfControl InviteButtonRoot;

    public dfControl SortButtonRoot;

    [Header("Labels")]
    public dfLabel SendMailButtonLabel;

    public dfLabel InviteButtonLabel;

    public dfLabel SortButtonLabel;

    public dfLabel MembershipLabel;

    [Header("Buttons")]
    public dfButton SendMailButton;

    public dfButton InviteButton;

    public dfButton SortButton;

    [Header("ScrollPanels")]
    public BFScrollPanel ScrollPanel;

    [Header("Prefabs")]
    public GameObject MemberPrefab;

    [Header("Faders")]
    public Fader ContentFader;

    /// <summary>
    /// Board rows as passed to Setup; FetchAndFill reads each row's "id" and "score" entries.
    /// </summary>
    private List<Dictionary<string, object>> _boardData;

    /// <summary>
    /// Member id to that member's "score" from the board rows, rebuilt by every FetchAndFill and
    /// used by the Crowns sort and when setting up each list item.
    /// </summary>
    private Dictionary<long, int> _crownToRosterData;

    private DialogBase mRootDialog;

    /// <summary>
    /// Localized sort labels keyed by RosterSortOption value; because the keys run 0 to 6, a key
    /// and its index are the same number.
    /// </summary>
    private SortedList<int, string> mSortByOptions;

    /// <summary>
    /// Starts as Rank, the enum's zero value, and keeps its value across later Setup calls.
    /// </summary>
    private RosterSortOption mSelectedSortOption;

    /// <summary>
    /// The key is matched through ToString, so any object whose text equals a known key works; an
    /// unknown or null key throws ArgumentException naming it.
    /// </summary>
    public object ScriptGet(object key_)
    {
        string text = (key_ != null) ? key_.ToString() : null;
        if ((text != null))
        {
            switch (text)
            {
                case "board_data":
                    return _boardData;
                case "content_fader":
                    return ContentFader;
                case "invite_button":
                    return InviteButton;
                case "invite_button_label":
                    return InviteButtonLabel;
                case "invite_button_root":
                    return InviteButtonRoot;
                case "member_prefab":
                    return MemberPrefab;
                case "membership_label":
                    return MembershipLabel;
                case "scroll_panel":
                    return ScrollPanel;
                case "send_mail_button":
                    return SendMailButton;
                case "send_mail_button_label":
                    return SendMailButtonLabel;
                case "send_mail_button_root":
                    return SendMailButtonRoot;
                case "sort_button":
                    return SortButton;
                case "sort_button_label":
                    return SortButtonLabel;
                case "sort_button_root":
                    return SortButtonRoot;
            }
        }
        throw new ArgumentException((key_ != null) ? key_.ToString() : "<null>");
    }

    /// <summary>
    /// Returns true for exactly the keys ScriptGet accepts, whatever the field's current value,
    /// including null.
    /// </summary>
    public bool ScriptIsSet(object key_)
    {
        string text = (key_ != null) ? key_.ToString() : null;
        if ((text != null))
        {
            switch (text)
            {
                case "board_data":
                case "content_fader":
                case "invite_button":
                case "invite_button_label":
                case "invite_button_root":
                case "member_prefab":
                case "membership_label":
                case "scroll_panel":
                case "send_mail_button":
                case "send_mail_button_label":
                case "send_mail_button_root":
                case "sort_button":
                case "sort_button_label":
                case "sort_button_root":
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same lookup as ScriptGet, but an unknown or null key sets the result to null and returns
    /// false instead of throwing.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_)
    {
        string text = (key_ != null) ? key_.ToString() : null;
        if ((text != null))
        {
            switch (text)
            {
                case "board_data":
                    result_ = _boardData;
                    return true;
                case "content_fader":
                    result_ = ContentFader;
                    return true;
                case "invite_button":
                    result_ = InviteButton;
                    return true;
                case "invite_button_label":
                    result_ = InviteButtonLabel;
                    return true;
                case "invite_button_root":
                    result_ = InviteButtonRoot;
                    return true;
                case "member_prefab":
                    result_ = MemberPrefab;
                    return true;
                case "membership_label":
                    result_ = MembershipLabel;
                    return true;
                case "scroll_panel":
                    result_ = ScrollPanel;
                    return true;
                case "send_mail_button":
                    result_ = SendMailButton;
                    return true;
                case "send_mail_button_label":
                    result_ = SendMailButtonLabel;
                    return true;
                case "send_mail_button_root":
                    result_ = SendMailButtonRoot;
                    return true;
                case "sort_button":
                    result_ = SortButton;
                    return true;
                case "sort_button_label":
                    result_ = SortButtonLabel;
                    return true;
                case "sort_button_root":
                    result_ = SortButtonRoot;
                    return true;
            }
        }
        result_ = null;
        return false;
    }

    private void OnEnable()
    {
        // Content starts hidden whenever the panel is enabled, so SetupView takes the direct
        // FetchAndFill branch and Fill ends by fading the list in.
        ContentFader.SetOut();
    }

    public override void Setup(RPGSim sim_, GuildData guildData_, List<Dictionary<string, object>> boardData_)
    {
        _boardData = boardData_;
        base.Setup(sim_, guildData_, boardData_);
        // OnClick reads mRootDialog.InputEnabled, so the panel must sit under a DialogBase;
        // without one Setup stops here with an exception.
        mRootDialog = base.gameObject.FindInAncestors<DialogBase>();
        if ((mRootDialog == null))
        {
            throw new Exception("mRootDialog == null");
        }
        SetSortByOptions();
    }

    private void SetSortByOptions()
    {
        mSortByOptions = new SortedList<int, string>();
        // Each label is the "guild_sort_by" format filled with the localized option name.
        mSortByOptions.Add((int)RosterSortOption.Rank, RPGData.LocStringFormat("guild_sort_by", RPGData.LocString("guild_sort_rank")));
        mSortByOptions.Add((int)RosterSortOption.Name, RPGData.LocStringFormat("guild_sort_by", RPGData.LocString("guild_sort_name")));
        mSortByOptions.Add((int)RosterSortOption.Level, RPGData.LocStringFormat("guild_sort_by", RPGData.LocString("guild_sort_level")));
        mSortByOptions.Add((int)RosterSortOption.Activity, RPGData.LocStringFormat("guild_sort_by", RPGData.LocString("guild_sort_active")));
        mSortByOptions.Add((int)RosterSortOption.Crowns, RPGData.LocStringFormat("guild_sort_by", RPGData.LocString("guild_sort_crowns")));
        mSortByOptions.Add((int)RosterSortOption.Trophies, RPGData.LocStringFormat("guild_sort_by", RPGData.LocString("guild_sort_trophies")));
        mSortByOptions.Add((int)RosterSortOption.Power, RPGData.LocStringFormat("guild_sort_by", RPGData.LocString("guild_sort_power")));
        // Shows the label for the current option, so a repeated Setup keeps the user's choice
        // rather than resetting to Rank.
        GuiHelper.SetText(SortButtonLabel, mSortByOptions[(int)mSelectedSortOption]);
    }

    protected override void SetupView()
    {
        GuiHelper.SetVisible(SendMailButtonRoot, mViewType.IsOfficerOrLeader());
        // Invite is shown to guild members who are officers or leaders, or to any member when the
        // guild is open-invite.
        GuiHelper.SetVisible(InviteButtonRoot, mViewType.IsMemberOfGuild() && (mViewType.IsOfficerOrLeader() || mGuildData.IsOpenInvite));
        GuiHelper.SetText(MembershipLabel, RPGData.LocStringFormat("guild_roster_membership", mGuildData.Size, mGuildData.Capacity));
        // When content is showing, the refill waits until the fade-out finishes, so old rows are
        // not replaced while still visible.
        if (ContentFader.showing)
        {
            ContentFader.FadeOut(FetchAndFill);
        }
        else
        {
            FetchAndFill();
        }
    }

    private void FetchAndFill()
    {
        ScrollPanel.Clear();
        List<long> rosterKeys_ = mGuildData.GetRosterKeys();
        _crownToRosterData = new Dictionary<long, int>();
        if ((rosterKeys_ == null))
        {
            // The connecting pop-up is hidden on both the success and error paths of the fetch.
            GuildDialog.ShowGuildConnectingPopUp();
            GuildManager.Instance.FetchGuild(mGuildData.GuildId, delegate (GuildData guildData)
            {
                GuildDialog.HideGuildConnectingPopUp();
                mGuildData = guildData;
                // The this != null check uses Unity's destroyed-object test, so a fetch that
                // returns after the panel is destroyed stores the guild data but draws nothing; a
                // result still without roster keys also ends here.
                if ((this != null) && (mGuildData.GetRosterKeys() != null))
                {
                    FetchAndFill();
                }
            }, delegate (Error error)
            {
                GuildDialog.HideGuildConnectingPopUp();
                GuildUXUtil.MessageBoxForError("guild_fetch", error);
            });
        }
        // When the roster keys are null this block is skipped and Fill returns early. The fetch
        // callback then runs FetchAndFill again, which rebuilds _crownToRosterData before filling.
        if ((_boardData != null) && (rosterKeys_ != null))
        {
            // Every member is compared with every row, so the cost is members times rows; members
            // with no matching row get no entry and count as zero in the Crowns sort.
            foreach (long item in rosterKeys_)
            {
                foreach (Dictionary<string, object> boardDatum in _boardData)
                {
                    long rowId = boardDatum.GetOrDefaultAs("id", 0);
                    if ((item == rowId))
                    {
                        int crowns = boardDatum.GetOrDefaultAs("score", 0);
                        // An id may appear in at most one row, since Dictionary.Add throws when
                        // the same member id is added twice.
                        _crownToRosterData.Add(item, crowns);
                    }
                }
            }
        }
        Fill();
    }

    private void Fill()
    {
        // Fill can run from callbacks after the panel was destroyed or hidden; in both cases it
        // does nothing and the fader stays as it was.
        if ((this == null) || !base.gameObject.activeInHierarchy)
        {
            return;
        }
        ScrollPanel.Clear();
        List<long> rosterKeys = mGuildData.GetRosterKeys();
        if ((rosterKeys == null))
        {
            // With no roster keys the list stays empty and the content is not faded in.
            return;
        }
        // Each comparer puts members whose data is found ahead of those without it, and treats two
        // missing members as equal.
        if ((mSelectedSortOption == RosterSortOption.Rank))
        {
            // Rank sorts ascending by the roster entry's Rank value.
            rosterKeys.Sort((long a, long b) => {
                GuildData.RosterEntry rosterEntry = mGuildData.GetRosterEntryByBFID(a);
                GuildData.RosterEntry rosterEntry2 = mGuildData.GetRosterEntryByBFID(b);
                return rosterEntry != null ? (rosterEntry2 != null ? rosterEntry.Rank.CompareTo(rosterEntry2.Rank) : -1) : (rosterEntry2 != null ? 1 : 0);
            });
        }
        else if ((mSelectedSortOption == RosterSortOption.Name))
        {
            rosterKeys.Sort((long a, long b) => {
                PlayerFriendData friendDataImmediate = FriendDataManager.Instance.GetFriendDataImmediate(a);
                PlayerFriendData friendDataImmediate2 = FriendDataManager.Instance.GetFriendDataImmediate(b);
                return friendDataImmediate != null ? (friendDataImmediate2 != null ? friendDataImmediate.Name.CompareTo(friendDataImmediate2.Name) : -1) : (friendDataImmediate2 != null ? 1 : 0);
            });
        }
        else if ((mSelectedSortOption == RosterSortOption.Level))
        {
            // Level compares the second member's friend-data Rank with the first's, so higher
            // values come first.
            rosterKeys.Sort((long a, long b) => {
                PlayerFriendData friendDataImmediate = FriendDataManager.Instance.GetFriendDataImmediate(a);
                PlayerFriendData friendDataImmediate2 = FriendDataManager.Instance.GetFriendDataImmediate(b);
                return friendDataImmediate != null ? (friendDataImmediate2 != null ? friendDataImmediate2.Rank.CompareTo(friendDataImmediate.Rank) : -1) : (friendDataImmediate2 != null ? 1 : 0);
            });
        }
        else if ((mSelectedSortOption == RosterSortOption.Activity))
        {
            // Activity, Trophies and Power likewise compare in reverse order so the largest
            // LastLogin, TrophiesWon or RosterPower comes first.
            rosterKeys.Sort((long a, long b) => {
                PlayerFriendData friendDataImmediate = FriendDataManager.Instance.GetFriendDataImmediate(a);
                PlayerFriendData friendDataImmediate2 = FriendDataManager.Instance.GetFriendDataImmediate(b);
                return friendDataImmediate != null ? (friendDataImmediate2 != null ? friendDataImmediate2.LastLogin.CompareTo(friendDataImmediate.LastLogin) : -1) : (friendDataImmediate2 != null ? 1 : 0);
            });
        }
        else if ((mSelectedSortOption == RosterSortOption.Crowns))
        {
            rosterKeys.Sort((long a, long b) => {
                GuildData.RosterEntry rosterEntry = mGuildData.GetRosterEntryByBFID(a);
                GuildData.RosterEntry rosterEntry2 = mGuildData.GetRosterEntryByBFID(b);
                // Crowns needs roster entries only to place members without one last; the order
                // itself comes from the score map, highest first, with absent ids read as 0.
                // Example: a scores 120 and b scores 80, so 80.CompareTo(120) returns -1 and a is
                // placed before b.
                return rosterEntry != null ? ((rosterEntry2 == null) ? (-1) : _crownToRosterData.GetOrDefault(b, 0).CompareTo(_crownToRosterData.GetOrDefault(a, 0))) : (rosterEntry2 != null ? 1 : 0);
            });
        }
        else if ((mSelectedSortOption == RosterSortOption.Trophies))
        {
            rosterKeys.Sort((long a, long b) => {
                PlayerFriendData friendDataImmediate = FriendDataManager.Instance.GetFriendDataImmediate(a);
                PlayerFriendData friendDataImmediate2 = FriendDataManager.Instance.GetFriendDataImmediate(b);
                return friendDataImmediate != null ? (friendDataImmediate2 != null ? friendDataImmediate2.TrophiesWon.CompareTo(friendDataImmediate.TrophiesWon) : -1) : (friendDataImmediate2 != null ? 1 : 0);
            });
        }
        else if ((mSelectedSortOption == RosterSortOption.Power))
        {
            rosterKeys.Sort((long a, long b) => {
                PlayerFriendData friendDataImmediate = FriendDataManager.Instance.GetFriendDataImmediate(a);
                PlayerFriendData friendDataImmediate2 = FriendDataManager.Instance.GetFriendDataImmediate(b);
                return friendDataImmediate != null ? (friendDataImmediate2 != null ? friendDataImmediate2.RosterPower.CompareTo(friendDataImmediate.RosterPower) : -1) : (friendDataImmediate2 != null ? 1 : 0);
            });
        }
        ScrollPanel.UseScrollMomentum = true;
        // The callback runs for each list item with its member id and sets it up from the guild
        // data and that member's score from the map.
        ScrollPanel.Init(MemberPrefab, rosterKeys, delegate (GameObject obj, long data)
        {
            GuildMemberSubItem component = obj.GetComponent<GuildMemberSubItem>();
            if ((component != null) && (_crownToRosterData != null))
            {
                component.Setup(mGuildData, _crownToRosterData.GetOrDefault(data), data);
            }
        });
        ContentFader.FadeIn();
    }

    public override void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        // All clicks are ignored while the root dialog has input disabled.
        if (!mRootDialog.InputEnabled)
        {
            return;
        }
        if ((args_.Source == SendMailButton))
        {
            // Rights are checked again at click time because the view type may have changed since
            // SetupView; if they no longer hold, the button is hidden instead of opening the
            // dialog.
            if (mViewType.IsMemberOfGuild() && mViewType.IsOfficerOrLeader())
            {
                UIManager.Instance.PushDialog<SendMessageDialog>(new SendMessageDialog.SetupState
                {
                    TitleText = RPGData.LocString("send_message_title"),
                    RecipientText = RPGData.LocStringFormat("send_message_to", RPGData.LocString("guild_dialog_default_name")),
                    SubjectText = RPGData.LocString("send_message_input_subject"),
                    MessageText = RPGData.LocString("send_message_input_message"),
                    InputSubject = true,
                    SendCallback = delegate (long user, string subject, string message)
                    {
                        // The recipient argument from the dialog is not used; the message goes to
                        // the whole guild through the session, with a pop-up on success and an
                        // error box on failure.
                        Hammer.Session.SendGuildMessage(subject, message, delegate
                        {
                            UIManager.Instance.ShowFlashyPopup(RPGData.LocString("send_message_sent"));
                        }, delegate (Error error)
                        {
                            ServerErrorHelpers.ShowErrorMessageBox("mail", "all_guild", error, null);
                        });
                    }
                }, null);
            }
            else
            {
                GuiHelper.SetVisible(SendMailButtonRoot, mViewType.IsMemberOfGuild() && mViewType.IsOfficerOrLeader());
            }
        }
        else if ((args_.Source == InviteButton))
        {
            // The entered text is passed to InviteRequest when the input dialog confirms.
            GenericInputDialog.Push("guild_invite_input_message", string.Empty, "guild_invite", InviteRequest);
        }
        else if ((args_.Source == SortButton))
        {
            // The current option is found by matching the label text against the stored labels; a
            // label that matches none gives -1, and the next step then wraps to index 0, Rank.
            int currentIndex = mSortByOptions.IndexOfValue(SortButtonLabel.Text);
            // The index wraps around the seven options; for example, from Power at index 6, (6 +
            // 1) % 7 gives 0, which is Rank.
            int nextIndex = (currentIndex + 1) % mSortByOptions.Count;
            GuiHelper.SetText(SortButtonLabel, mSortByOptions[nextIndex]);
            // The cast is valid because each option's index equals its enum value.
            mSelectedSortOption = (RosterSortOption)nextIndex;
            // Calls Fill rather than FetchAndFill, so the list is re-sorted with the score map
            // already built and without fetching again.
            Fill();
        }
    }

    private void InviteRequest(string invited_)
    {
        // The raw text from the input dialog is handed on unchanged.
        GuildUXUtil.InvitePlayer(invited_);
    }
}
