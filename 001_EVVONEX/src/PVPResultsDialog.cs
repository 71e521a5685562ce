/*
 * Plays the post-match PvP results sequence as a timed state machine. Init reads the setup state,
 * fills reward slots from loot, records the player's current trophies and division ranks, and
 * enters Initialized. Each frame, Update counts down mRemainingStateTime, and when it runs out,
 * the dialog moves through trophy pop-in, trophy combining, an optional rank-up with rewards, and
 * a final Complete state that waits for a tap. SetState does the entry work for each state and
 * sets its duration, while OnClick zeroes the timer and sets shortcut flags so the remaining steps
 * run one per frame without animation. The WaitTask from the setup state is released by a tap in
 * Complete or by Cleanup.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Hammer;
using UnityEngine;

public class PVPResultsDialog : DialogBase {
    /// <summary>
    /// States in the order Update normally reaches them; SuggestedFriendPrompt passes straight to
    /// Complete inside SetState, and the trophy and reward states repeat until their counters reach
    /// the earned totals.
    /// </summary>
    private enum DisplayState {
        Initialized,
        RankModificationBegin,
        AddTrophy,
        CombineTrophy,
        RankUpRewardsBegin,
        ShowReward,
        SuggestedFriendPrompt,
        Complete
    }

    /// <summary>
    /// Input built by the caller: loot entries fill reward slots, deltaTrophies sets how many
    /// trophies animate, and task is released when the dialog finishes.
    /// </summary>
    public class SetupState {
        public Dictionary<string, object>[] loot;
        public Dungeon dungeon;
        public WaitTask task;
        public int deltaTrophies;
    }
    
    // Widgets
    public dfPanel RankPanel;
    public dfLabel RankUpLabel;
    public dfPanel RankUpRewardPanel;
    /// <summary>
    /// Reward slots filled in order by SetupRewardItems; the array length caps how many loot
    /// rewards can be shown.
    /// </summary>
    public dfPanel[] RankUpRewards;
    public dfLabel PlayerName;
    public dfLabel PlayerRankTitle;
    public dfLabel TrophiesValue;
    public dfLabel TrophiesEarnedLabel;
    public dfLabel TapToContinueLabel;
    /// <summary>
    /// Each entry carries a dfTweenVector2 for its pop-in and a dfTweenVector3 for its combine
    /// animation, fetched with GetComponent in SetState.
    /// </summary>
    public dfControl[] EarnedTrophies;
    public dfLabel Header;

    // Session state/tracking
    private float mRemainingStateTime;
    /// <summary>
    /// Released with Callback on a tap in Complete, in Cleanup, or early when Init cannot find the
    /// tournament.
    /// </summary>
    private WaitTask mWaitTask;

    private int mPreviousTrophies; // stash the value of previous trophy value before dialog display
    private int mTrophiesEarned; // this is delta and therefore can be negative
    private int mNumRewardsEarned;
    /// <summary>
    /// Seconds each reward is shown before the next ShowReward step when rewards are not shortcut.
    /// </summary>
    private float mRewardTime = 0.75f;

    private PlayerFriendData mSuggestedFriend;
    private ProtoDivisionRank mPrevDivisionRank;
    private ProtoDivisionRank mNextDivisionRank; // can be null if the player's rank is already at the top

    private DisplayState mState;

    // Transient state
    private int mNumNewTrophiesDisplayed;
    private int mNumRankUpRewardsShown;
    private int mNumTrophiesCombined;

    /// <summary>
    /// Set by clicks during trophy states; once set, AddTrophy and CombineTrophy use zero durations
    /// and skip widgets, tweens and sounds, though TrophiesValue still counts up one step at a
    /// time.
    /// </summary>
    private bool mShortcutTrophies;
    /// <summary>
    /// Set by clicks in reward states; rewards still become visible, but their sounds and delays
    /// are skipped.
    /// </summary>
    private bool mShortcutRewards;

    public override void Setup(object state, Action callback) {
        // Init reads fields of the result directly, so the state passed in must be a SetupState.
        Setup(state as SetupState, callback);
    }

    private void Setup(SetupState state, Action callback) {
        // Init runs first, and base.Setup then receives null rather than the setup state.
        Init(state);
        base.Setup(null, callback);
    }

    public void Init(SetupState state_) {
        if( Header != null ) Header.Text = RPGData.LocString("dialog_pvp_results_header").ToString();
        SetupRewardItems(state_.loot); // sets mTrophiesEarned
        // The delta from the setup state replaces the trophy sum SetupRewardItems just stored, so
        // it alone sets how many trophies animate.
        mTrophiesEarned = state_.deltaTrophies;
        mWaitTask = state_.task;

        // turn off dynamic widgets
        RankUpLabel.IsVisible = false;
        TrophiesEarnedLabel.IsVisible = false;
        TapToContinueLabel.IsVisible = false;
        
        // turn off all child widgets
        for(int i=0; i<RankUpRewards.Length; ++i) {
            RankUpRewards[i].IsVisible = false;
        }

        for (int i=0; i<EarnedTrophies.Length; ++i) {
            EarnedTrophies[i].IsVisible = false;
        }

        // With no tournament the previous count is zero, but the lookup below then fails and Init
        // stops early.
        mPreviousTrophies = Hammer.Sim.Player.Tournament != null ? (int)Hammer.Sim.Player.Tournament.Trophies : 0;
        ProtoTournament prevTournament = null;
        if (Hammer.Sim.Player.Tournament != null)
        {
            prevTournament = RPGData.LoadedData.PvpTournaments.GetOrDefault(Hammer.Sim.Player.Tournament.Name, null);
        }

        // Without tournament data the rank fields stay unset, so Init releases the wait task and
        // returns before the labels are filled or SetState runs.
        if (prevTournament == null) {
            Debug.LogError("Tournament not found: " + Hammer.Sim.Player.Tournament?.Name);
            mWaitTask?.Callback();
            return;
        }

        var prevDiv = prevTournament.Divisions[Hammer.Sim.Player.Tournament.Division];
        // Both ranks come from the trophies held before this match; the Trophies threshold of
        // mNextDivisionRank later decides whether a rank-up plays.
        mPrevDivisionRank = prevDiv.GetRankForTrophies(mPreviousTrophies);
        mNextDivisionRank = prevDiv.GetNextRankForTrophies(mPreviousTrophies);
        Debug.Log("Init mPreviousTrophies: " + mPreviousTrophies.ToString()
                  + "  prevRank: " + mPrevDivisionRank.FriendlyName + "  count:" + mPrevDivisionRank.Trophies.ToString()
                  + " mTrophiesEarned:"+mTrophiesEarned.ToString()
                  + "  nextRank: " + (mNextDivisionRank != null ? mNextDivisionRank.FriendlyName.ToString() : "Max") + "  count:" + (mNextDivisionRank != null ? mNextDivisionRank.Trophies.ToString() : "--"));

        if (Hammer.Sim.Player.Name != null) {
            PlayerName.Text = Hammer.Sim.Player.Name;
        } else {
            PlayerName.Text = "(null)";
        }
        PlayerRankTitle.Text = (string)mPrevDivisionRank.FriendlyName;
        TrophiesValue.Text = mPreviousTrophies.ToString();
        
        // start animation
        SetState(DisplayState.Initialized);
    }

    private void SetupRewardItems(Dictionary<string, object>[] loot) {
        int trophies = 0;
        int rewardIdx = 0;
        // Stops at the end of loot or once every reward slot is filled, and entries past that
        // point, trophy entries included, are not read. A failed InitFromLootObject leaves
        // rewardIdx unchanged, so the next reward reuses that slot. Example: [trophies 5, item
        // that fails, item that succeeds] gives trophies 5 and one reward in slot 0.
        for(int i=0; i<loot.Length && rewardIdx < RankUpRewards.Length; ++i) {
            Dictionary<string, object> li = loot[i];
            string type = li.GetOrDefaultAs<string>("type", null);
            if( type == "trophies" ) {
                trophies += li.GetOrDefaultAs<int>("value", 0);
            } else {
                RewardSubItem subItem = RankUpRewards[rewardIdx].GetComponent<RewardSubItem>();
                bool success = subItem.InitFromLootObject(li);
                if (success) ++rewardIdx;
            }
        }
        mNumRewardsEarned = rewardIdx;
        mTrophiesEarned = trophies;
    }
    
    /// <summary>
    /// Only does the entry work for a state, resetting its duration and counters; Update decides
    /// which state comes next.
    /// </summary>
    private void SetState(DisplayState state) {
        mState = state;
        switch(mState) {
            case DisplayState.Initialized:
                mRemainingStateTime = 1.0f;
                break;
            case DisplayState.RankModificationBegin:
                mNumNewTrophiesDisplayed = 0;
                mRemainingStateTime = 0.3f;
                TrophiesEarnedLabel.Text = RPGData.LocString("trophies_earned").ToString();
                TrophiesEarnedLabel.IsVisible = true;
                break;
            case DisplayState.AddTrophy:
                if(!mShortcutTrophies) {
                    // mNumNewTrophiesDisplayed is the zero-based index of the widget to show; the
                    // increment below means that after the last AddTrophy it equals the number
                    // shown.
                    EarnedTrophies[mNumNewTrophiesDisplayed].IsVisible = true;
                    EarnedTrophies[mNumNewTrophiesDisplayed].GetComponent<dfTweenVector2>().Play();
                }
                mRemainingStateTime = mShortcutTrophies?0:0.3f;
                mNumNewTrophiesDisplayed++;
                break;
            case DisplayState.CombineTrophy:
                if (!mShortcutTrophies) {
                    // mNumTrophiesCombined indexes the next widget to combine; Update increments
                    // it when the timer runs out.
                    EarnedTrophies[mNumTrophiesCombined].GetComponent<dfTweenVector3>().Play();
                }
                mRemainingStateTime = mShortcutTrophies?0:0.5f;
                break;
            case DisplayState.RankUpRewardsBegin:
                RankUpLabel.Text = RPGData.LocString("rank_up").ToString();
                RankUpLabel.IsVisible = true;
                
                BFAudioManager.PlaySound("ui_stingers_level_up");

                if (mNextDivisionRank != null) {
                    PlayerRankTitle.Text = (string)mNextDivisionRank.FriendlyName;
                    PlayerRankTitle.GetComponent<dfTweenFloat>().Play();
                }

                mNumRankUpRewardsShown = 0;
                int numRewards = mNumRewardsEarned;
                // The panel is 187 units wide per reward, so two rewards make it 374 wide.
                RankUpRewardPanel.Width = (187*numRewards);
                // Three seconds for the rank-up banner before the first reward, or none once
                // rewards have been shortcut.
                mRemainingStateTime = mShortcutRewards?0:3;
                break;
            case DisplayState.ShowReward:
                // Made visible even when shortcut; only the sound and the delay are skipped.
                RankUpRewards[mNumRankUpRewardsShown].IsVisible = true;
                if(!mShortcutRewards) {
                    BFAudioManager.PlaySound(RankUpRewards[mNumRankUpRewardsShown].GetComponent<RewardSubItem>().SoundData);
                }
                mNumRankUpRewardsShown++;
                mRemainingStateTime = mShortcutRewards?0:mRewardTime;
                break;
            case DisplayState.SuggestedFriendPrompt:
                // No prompt is shown; entering this state goes straight to Complete.
                SetState(DisplayState.Complete);
                break;
            case DisplayState.Complete:
                // Three seconds pass before the tap-to-continue label appears, though a tap in
                // Complete releases the task even before that.
                mRemainingStateTime = 3;
                break;
        }
    }
    
    /// <summary>
    /// Each transition returns before the decrement, so a new state's full duration starts on the
    /// next frame; with zero durations, shortcut steps advance one state per frame.
    /// </summary>
    protected override void Update() {
        base.Update();
        switch(mState) {
            case DisplayState.Initialized:
                if(mRemainingStateTime <= 0.0f) {
                    SetState(DisplayState.RankModificationBegin);
                    return;
                }
                break;
            case DisplayState.RankModificationBegin:
                if (mRemainingStateTime <= 0.0f) {
                    // A zero or negative delta skips the animation and shows the final total
                    // directly. For example, 120 previous and -5 earned shows 115, and then the
                    // dialog completes.
                    if (mTrophiesEarned > 0) {
                        SetState(DisplayState.AddTrophy);
                    } else {
                        TrophiesEarnedLabel.IsVisible = false;
                        TrophiesValue.Text = (mPreviousTrophies + mTrophiesEarned).ToString();
                        SetState(DisplayState.SuggestedFriendPrompt);
                    }
                    return;
                }
                break;
            case DisplayState.AddTrophy:
                if (mRemainingStateTime <= 0.0f) {
                    if (!mShortcutTrophies) {
                        BFAudioManager.PlaySound("ui_loot_drop");
                    }

                    // Compares the count already shown against the delta, which is always positive
                    // here since a zero or negative delta skips this state; EarnedTrophies must hold at
                    // least as many entries as the largest delta or the index in AddTrophy goes
                    // out of range.
                    if (mNumNewTrophiesDisplayed >= mTrophiesEarned) {
                        SetState(DisplayState.CombineTrophy);
                    } else {
                        // Loop back to AddTrophy
                        SetState(DisplayState.AddTrophy);
                    }
                    return;
                }
                break;
            case DisplayState.CombineTrophy:
                if (mRemainingStateTime <= 0.0f) {
                    // Disable the popped out star and update trophy value
                    EarnedTrophies[mNumTrophiesCombined].IsVisible = false;
                    mNumTrophiesCombined++;

                    // Counts the total up by one per combined trophy; with 120 previous and a
                    // delta of three it shows 121, 122, then 123.
                    TrophiesValue.Text = (mPreviousTrophies + mNumTrophiesCombined).ToString();

                    if (!mShortcutTrophies) {
                        BFAudioManager.PlaySound("ui_tally_xp");
                    }
                    
                    if (mNumTrophiesCombined >= mTrophiesEarned) {
                        // Finished displaying all trophies earned, go straight to rank up rewards (if applicable) or complete
                        TrophiesEarnedLabel.IsVisible = false;

                        // The rank-up plays only if a next rank exists and the new total reaches
                        // its threshold. For example, 120 previous plus 3 earned against a
                        // threshold of 122 qualifies.
                        if (mNextDivisionRank != null && mPreviousTrophies + mTrophiesEarned >= mNextDivisionRank.Trophies.ToInt()) {
                            SetState(DisplayState.RankUpRewardsBegin);
                        } else {
                            SetState(DisplayState.SuggestedFriendPrompt);                        
                        }
                    } else {
                        SetState(DisplayState.CombineTrophy);
                    }
                    return;
                }
                break;
            case DisplayState.RankUpRewardsBegin:
                if(mRemainingStateTime <= 0.0f) {
                    // A rank-up with no rewards still shows the banner for its full duration and
                    // then completes.
                    if (mNumRewardsEarned > 0) {
                        SetState(DisplayState.ShowReward);
                    } else {
                        SetState(DisplayState.SuggestedFriendPrompt);
                    }
                    return;
                }
                break;
            case DisplayState.ShowReward:
                if (mRemainingStateTime <= 0.0f) {
                    // mNumRankUpRewardsShown was already incremented in SetState, so this compares
                    // the number shown against the number of filled slots.
                    if(mNumRankUpRewardsShown >= mNumRewardsEarned) {
                        SetState(DisplayState.SuggestedFriendPrompt);
                    } else {
                        SetState(DisplayState.ShowReward);
                    }
                    return;
                }
                break;
            case DisplayState.Complete:
                // Set only once; the visibility check keeps the text from being reassigned every
                // frame.
                if ( mRemainingStateTime <= 0.0f && !TapToContinueLabel.IsVisible ) {
                    TapToContinueLabel.Text = RPGData.LocString("tap_to_continue").ToString();
                    TapToContinueLabel.IsVisible = true;
                }

                break;
        }
        
        mRemainingStateTime -= Time.deltaTime;
    }

    /// <summary>
    /// A click during trophy or reward states cuts the current wait to zero and marks the rest of
    /// that phase as shortcut. Only Complete releases the task, and clicks in other states are
    /// ignored.
    /// </summary>
    public void OnClick(dfControl control, dfMouseEventArgs args) {
        switch(mState) {   
            case DisplayState.Initialized:
            case DisplayState.RankModificationBegin:
            case DisplayState.AddTrophy:
            case DisplayState.CombineTrophy:
                mShortcutTrophies = true;
                mRemainingStateTime = 0;
                break;
            case DisplayState.RankUpRewardsBegin:
            case DisplayState.ShowReward:
                mShortcutRewards = true;
                mRemainingStateTime = 0;
                break;
            case DisplayState.Complete:
                mWaitTask?.Callback();
                break; 
        }
    }

    public override void Cleanup() {
        // A dialog closed before its last tap (back) releases the task, so the queue it holds goes on.
        mWaitTask?.Callback();
    }

    protected override void PostShow() {
        base.PostShow();
    }
}
