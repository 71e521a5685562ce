/*
 * Fills in a player profile tab from an ExternalProfileData snapshot, for either the local player
 * or another player, and sends clicks on its widgets to dialogs. SetupTab must run first, because
 * it caches the local Player and the achievement table that SetData and SetupRecentAchievements
 * read. SetData stores the profile, friend and guild data and decides whether the profile is the
 * local one. It then fills the rank, achievement, campaign, collection and PvP sections and ends
 * by calling RefreshLayouts. RefreshLayouts redraws the social parts, or defers itself until
 * ShowTab while the component is inactive. LocalGuildStateUpdated rebuilds the guild button and
 * stores the action that OnClick runs when that button is pressed.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.Guilds;
using EVVONEX.Hammer;
using EVVONEX.Session;
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.Sim;
using UnityEngine;

public class PlayerProfileInfo : PlayerProfileTabContentContainer
{
    /// <summary>
    /// Per-colour summary of a profile's heroes, computed once in the constructor; later changes to
    /// the profile's unlocked characters are not reflected in the counts.
    /// </summary>
    public class ColorStats
    {
        public Dictionary<string, int> ColorPowerLevels;
        public Dictionary<string, int> HeroColorUnlockedCounts;
        public Dictionary<string, int> HeroColorUnlockableTotals;
        public int TotalCharactersUnlocked { get; private set; }
        public int TotalUnlockableCharacters { get; private set; }
        public int TotalPowerLevel { get; private set; }
        public PlayerProfileInfo.ElementColorData[] Elements;
        public string HighestPowerColor { get; private set; }

        /// <summary>
        /// Walks the colours in array order. For each colour it adds that colour's power to
        /// TotalPowerLevel, counts unlocked characters tagged with that colour, and asks the script
        /// for every character of that colour to get the unlockable total.
        /// </summary>
        public ColorStats(ExternalProfileData profile_, PlayerProfileInfo.ElementColorData[] elements_)
        {
            Elements = elements_;
            // Starting below zero means the first colour becomes HighestPowerColor even when every
            // power is 0. The test below is strictly greater, so ties go to the earlier colour:
            // with blue 5 and yellow 5, blue wins.
            int maxPower = -1;

            // Keeps the profile's own dictionary rather than a copy, and the loop reads it, so the
            // profile must supply one.
            ColorPowerLevels = profile_.ColorPowerLevels;
            HeroColorUnlockedCounts = new Dictionary<string, int>();
            HeroColorUnlockableTotals = new Dictionary<string, int>();
            for (int i = 0; i < elements_.Length; i++)
            {
                int colorPower = 0;
                // TryGetValue writes 0 for a colour the profile has no entry for, so that colour
                // adds nothing to the total.
                ColorPowerLevels.TryGetValue(elements_[i].ColorName, out colorPower);
                TotalPowerLevel += colorPower;
                if (colorPower > maxPower)
                {
                    maxPower = colorPower;
                    HighestPowerColor = elements_[i].ColorName;
                }
                // A character counts for a colour when its proto carries the tag "type_" plus the
                // colour name, e.g. "type_red". A character tagged for two colours counts under
                // both, and therefore twice in TotalCharactersUnlocked.
                int numUnlocked = profile_.UnlockedCharacters
                    .BFWhere((x) => x.Value.Proto.Tags.Contains("type_" + elements_[i].ColorName)).Count;
                // Dictionary.Add throws on a duplicate key, so every ColorName in the elements
                // array must be distinct.
                HeroColorUnlockedCounts.Add(elements_[i].ColorName, numUnlocked);
                TotalCharactersUnlocked += numUnlocked;
                List<ProtoCharacter> allCharacters = null;
                // When the script call fails, the colour gets no entry in
                // HeroColorUnlockableTotals and adds nothing to TotalUnlockableCharacters. Readers
                // must use TryGetValue, as SetData does, and then get 0.
                if (Hammer.UX.ScriptTryInvoke("get_all_characters_for_color", out allCharacters, elements_[i].ColorName))
                {
                    HeroColorUnlockableTotals.Add(elements_[i].ColorName, allCharacters.Count);
                    TotalUnlockableCharacters += allCharacters.Count;
                }
            }
        }
    }

    /// <summary>
    /// Pairs a colour name, used both as a dictionary key and in the "type_" tag match, with two
    /// text keys.
    /// </summary>
    public class ElementColorData
    {
        public string ColorName;
        public string TitleString;
        public string DescString;

        public ElementColorData(string colorName_, string titleString_, string descString_)
        {
            ColorName = colorName_;
            TitleString = titleString_;
            DescString = descString_;
        }
    }

    [Header("Misc")]
    public dfLabel PlayerRankLabel;
    public dfLabel PlayerExpLabel;
    public dfProgressBar PlayerXPBar;
    /// <summary>
    /// Shows the profile's shared hero; SharedHeroEmptyBorder is switched on in its place when
    /// there is no hero to show.
    /// </summary>
    public RPGCharacterInfoCard SharedHeroCard;
    public dfControl SharedHeroEmptyBorder;

    [Header("Social")]
    public dfControl FriendButtonGroup;
    public dfButton FriendButton;
    public dfLabel FriendLabel;
    public dfControl GuildButtonGroup;
    public dfButton GuildButton;
    public dfLabel GuildButtonLabel;
    public dfControl ChangeTitleButtonGroup;
    public dfButton ChangeTitleButton;
    public dfLabel ChangeTitleLabel;
    public dfLabel GuildNameLabel;
    public dfPanelFlowLayout SocialButtonsLayout;

    [Header("VIP")]
    public dfPanel VIPGroup;
    public dfLabel VIPTitleLabel;
    public dfLabel VIPLevelLabel;
    public dfControl VIPButton;

    [Header("Campaign")]
    public dfPanel CampaignPanel;
    public dfLabel CampaignTitleLabel;

    public dfControl NormalProgressWidget;
    public dfProgressBar NormalProgressBar;
    public dfLabel NormalProgressLabel;

    public dfControl ChallengeProgressWidget;
    public dfProgressBar ChallengeProgressBar;
    public dfLabel ChallengeProgressLabel;
    public dfControl ChallengeLockIcon;

    public dfControl BossProgressWidget;
    public dfProgressBar BossProgressBar;
    public dfLabel BossProgressLabel;
    public dfControl BossLockIcon;

    [Header("Achievements")]
    public dfPanel AchievementsPanel;
    public dfLabel AchievementsTitleLabel;
    public dfControl AchievementPointsGroup;
    public dfLabel AchievementPointsLabel;   
    /// <summary>
    /// Filled in order from profile.RecentAchievements. Slots beyond the number of recent ids are
    /// set up with no achievement.
    /// </summary>
    public AchievementView[] AchievementIcons;

    [Header("Collection")]
    public dfLabel CollectionTitleLabel;
    public dfLabel MaxHeroLevelLabel;
    public dfPanel ElementPowerPanel;
    /// <summary>
    /// Indexed in step with elementData, so this array needs at least as many labels as elementData
    /// has entries, which is five.
    /// </summary>
    public dfLabel[] ElementPowerLabels;
    public dfLabel TotalPowerLabel;
    public dfLabel CollectionTotalLabel;

    [Header("PvP")]
    public dfLabel PVPTitleLabel;
    public dfControl PVPUnlockedGroup;
    public dfControl PVPLockedGroup;
    public dfLabel PVPLockedLabel;
    public dfPanel PVPRankGroup;
    public dfPanel PVPTrophiesGroup;
    public dfTextureSprite PVPRankIcon;
    public dfLabel PVPRankNameLabel;
    public dfLabel PVPPointsLabel;
    public dfLabel DefendersTitleLabel;
    public dfPanelFlowLayout DefenderCardsFlowLayout;
    /// <summary>
    /// One card per member of the profile's defender team; cards beyond the team size are hidden.
    /// </summary>
    public RPGCharacterInfoCard[] DefenderCards;

    /// <summary>
    /// Set in SetData and read by the later steps to choose between actions on the player's own
    /// profile and read-only views of another player.
    /// </summary>
    bool showingLocalProfile = false;
    ColorStats colorStats = null;
    /// <summary>
    /// Null until SetData runs; RefreshLayouts returns early while it is null.
    /// </summary>
    ExternalProfileData profile = null;
    PlayerFriendData friendData;
    GuildData guildData;
    /// <summary>
    /// Action run by the guild button. LocalGuildStateUpdated replaces it, except in branches that
    /// hide or disable the button, which leave the previous action in place.
    /// </summary>
    Action onGuildClick;
    FriendButtonViewController friendButtonViewController;
    Dictionary<int, ProtoAchievement> allAchievements;
    Player localPlayer;
    /// <summary>
    /// Set in SetData and read in RefreshLayouts to decide whether the defender cards are filled.
    /// </summary>
    bool displayDefenders = false;
    List<GeneratedCharacter> defenderTeam;
    /// <summary>
    /// Set when RefreshLayouts runs while the component is inactive; ShowTab redraws and clears it.
    /// </summary>
    bool refreshPending = false;

    /// <summary>
    /// The order here fixes which ElementPowerLabels entry each colour fills, and which colour
    /// ColorStats reports as highest on a tie.
    /// </summary>
    public static readonly ElementColorData[] elementData = new ElementColorData[]
    {
        new ElementColorData("blue","water_element_title", "element_power_desc"),
        new ElementColorData("yellow","light_element_title", "element_power_desc"),
        new ElementColorData("purple","dark_element_title", "element_power_desc"),
        new ElementColorData("green","nature_element_title", "element_power_desc"),
        new ElementColorData("red","fire_element_title", "element_power_desc")
    };

    /// <summary>
    /// Normal tint of the guild button's parent. The kick tint below is applied only by the kick
    /// branch of LocalGuildStateUpdated.
    /// </summary>
    static readonly Color32 guildButtonNormalColor = new Color32(40, 115, 189, 255);
    static readonly Color32 guildButtonKickColor = new Color32(223, 54, 54, 255);

    /// <summary>
    /// Sets the fixed section titles and caches the local Player and the achievement table keyed by
    /// id. SetData reads localPlayer and SetupRecentAchievements reads allAchievements, so this
    /// must run before SetData.
    /// </summary>
    public override void SetupTab()
    {
        base.SetupTab();
        GuiHelper.SetText(CampaignTitleLabel, RPGData.LocString("profile_campaign_title"));
        GuiHelper.SetText(AchievementsTitleLabel, RPGData.LocString("profile_awards_title"));
        GuiHelper.SetText(CollectionTitleLabel, RPGData.LocString("profile_collection_title"));
        GuiHelper.SetText(CollectionTotalLabel, RPGData.LocString("profile_collection_icon_title"));
        GuiHelper.SetText(PVPTitleLabel, RPGData.LocString("profile_pvp_title"));
        GuiHelper.SetText(DefendersTitleLabel, RPGData.LocString("profile_defenders_title"));
        ToolTipExtensions.AddTooltip(NormalProgressWidget, string.Empty, RPGData.LocString("profile_normal_progress_tooltip"), ToolTip.Align.Right);
        localPlayer = Hammer.Sim.Player;
        allAchievements = Hammer.UX.ScriptInvoke<Dictionary<int, ProtoAchievement>>("get_all_achievements");
    }

    /// <summary>
    /// Stores the three inputs for later redraws and fills every section that depends only on the
    /// profile snapshot. The guild-dependent and friend-dependent parts are left to RefreshLayouts,
    /// which this method calls last.
    /// </summary>
    public void SetData(ExternalProfileData profile_, PlayerFriendData friendData_, GuildData guildData_)
    {
        profile = profile_;
        friendData = friendData_;
        guildData = guildData_;

        // A BFID of -1 also counts as the local profile, besides a match with the local player's
        // own BFID.
        showingLocalProfile = profile_.BFID == -1 || profile_.BFID == localPlayer.BFID;

        string pointsTooltipTitle = RPGData.LocString("profile_boss_points_tooltip");
        string pointsTooltipText = string.Empty;
        // The tooltip always quotes the local player's own points. For another profile it also
        // shows that player's points, so the two can be compared.
        int myAchievementPoints = localPlayer.ScriptGetAs<int>("achievement_points", 0);
        string playerPoints = LocalizedString.FormatNumber(myAchievementPoints);
        if (showingLocalProfile)
        {
            pointsTooltipText = RPGData.LocStringFormat("profile_boss_points_tooltip_desc", playerPoints);
        }
        else
        {
            string profilePoints = LocalizedString.FormatNumber(profile_.AchievementPoints);
            pointsTooltipText = RPGData.LocStringFormat("profile_other_boss_points_tooltip_desc", profile_.Name, profilePoints, playerPoints);

            //Don't animate boss points if this is a friend's profile
            ButtonWobble wobbly = CampaignPanel.GetComponent<ButtonWobble>();
            // ButtonWobble is optional on CampaignPanel, so it is disabled only when the component
            // exists.
            if (wobbly != null)
            {
                wobbly.enabled = false;
            }
        }
        ToolTipExtensions.AddTooltip(AchievementPointsGroup, pointsTooltipTitle, pointsTooltipText, ToolTip.Align.Top);

        GuiHelper.SetText(PlayerRankLabel, profile_.Rank.ToString());

        List<ProtoRank> _allRanks = Hammer.ProtoData.PlayerRanks;
        // Profile ranks are 1-based while PlayerRanks is 0-based; a rank of 0 or below maps to the
        // first entry.
        int playerRankIndex = profile_.Rank > 0 ? profile_.Rank - 1 : 0;

        // The subtraction treats each RankXp as a cumulative cap, so the bar shows progress within
        // the current rank. For example, at rank 3 with caps 100, 250 and 450 and XP 300,
        // prevRankCap is 250, currRankMax is 200, progress is 50, and the bar reads 0.25.
        float prevRankCap = playerRankIndex > 0 ? _allRanks[playerRankIndex - 1].RankXp.CastToType<float>() : 0f;
        float currRankMax = _allRanks[playerRankIndex].RankXp.CastToType<float>() - prevRankCap;
        float currRankProgress = profile_.XP - prevRankCap;

        // At the last rank the bar is hidden, but its value and the XP label are still set.
        bool isMaxRank = playerRankIndex >= _allRanks.Count - 1;
        GuiHelper.SetVisible(PlayerXPBar, !isMaxRank);
        // A rank whose cap equals the previous cap would give a zero width; it shows a full bar
        // instead of dividing by zero.
        GuiHelper.SetValue(PlayerXPBar, currRankMax != 0f ? currRankProgress / currRankMax : 1f);
        GuiHelper.SetText(PlayerExpLabel, RPGData.LocStringFormat("ratio_no_space", currRankProgress, currRankMax));

        // The max hero level comes from the rank entry's script value and is 0 when that value is
        // absent.
        int characterMaxLevel = _allRanks[playerRankIndex].ScriptGetAs<int>("max_char_level", 0);
        GuiHelper.SetText(MaxHeroLevelLabel, RPGData.LocStringFormat("account_hero_max_level", characterMaxLevel));

        GuiHelper.SetText(AchievementPointsLabel, profile_.AchievementPoints.ToString());

        // Reads the profile stored above and allAchievements from SetupTab.
        SetupRecentAchievements();


        if (VIPTitleLabel != null)
        {
            GuiHelper.SetText(VIPTitleLabel, RPGData.LocString("profile_vip_title"));
            VIPTitleLabel.TextScaleMode = dfTextScaleMode.OwnTextSize;
        }

        Dictionary<string, int> campaignInfo = profile_.CampaignInfo;
        // When a profile has no campaign info, the three progress widgets and their tooltips keep
        // whatever they showed before.
        if (campaignInfo != null)
        {
            int currentValue = 0;
            int maxValue = 0;

            bool hardUnlocked;
            // If the script function can't be invoked, hard mode is treated as unlocked rather
            // than locked; the boss check below does the same.
            if (!Hammer.UX.ScriptTryInvoke<bool>("get_hard_mode_unlocked", out hardUnlocked, profile_.Rank))
            {
                hardUnlocked = true;
            }
            bool bossUnlocked;
            if (!Hammer.UX.ScriptTryInvoke<bool>("get_boss_mode_unlocked", out bossUnlocked, profile_.Rank))
            {
                bossUnlocked = true;
            }

            string hardModeTooltipKey = hardUnlocked ? "profile_hard_progress_tooltip" : "profile_hard_locked_tooltip";
            string bossModeTooltipKey = bossUnlocked ? "profile_boss_progress_tooltip" : "profile_boss_locked_tooltip";
            // TryGetValue writes 0 for a missing key, so values from the previous mode never carry
            // over into the next pair. A missing max gives a bar whose MaxValue is 0.
            campaignInfo.TryGetValue("completed_normal", out currentValue);
            campaignInfo.TryGetValue("max_normal", out maxValue);
            SetupCampaignProgress(progressBar_: NormalProgressBar, label_: NormalProgressLabel, progress_: currentValue, progressMax_: maxValue);

            campaignInfo.TryGetValue("completed_hard", out currentValue);
            campaignInfo.TryGetValue("max_hard", out maxValue);
            SetupCampaignProgress(progressBar_: ChallengeProgressBar, label_: ChallengeProgressLabel, progress_: currentValue, progressMax_: maxValue, unlocked_: hardUnlocked);
            // The lock icon is shown only for a locked mode, alongside the empty bar that
            // SetupCampaignProgress draws.
            GuiHelper.SetActive(ChallengeLockIcon, !hardUnlocked);
            ToolTipExtensions.AddTooltip(ChallengeProgressWidget, string.Empty, RPGData.LocString(hardModeTooltipKey), ToolTip.Align.Right);

            campaignInfo.TryGetValue("completed_boss", out currentValue);
            campaignInfo.TryGetValue("max_boss", out maxValue);
            SetupCampaignProgress(progressBar_: BossProgressBar, label_: BossProgressLabel, progress_: currentValue, progressMax_: maxValue, unlocked_: bossUnlocked);
            GuiHelper.SetActive(BossLockIcon, !bossUnlocked);
            ToolTipExtensions.AddTooltip(BossProgressWidget, string.Empty, RPGData.LocString(bossModeTooltipKey), ToolTip.Align.Right);
        }

        // Rebuilt on every SetData call. Each label shows unlocked over unlockable for its colour,
        // with 0 for a colour the script gave no total for.
        colorStats = new ColorStats(profile_, elementData);
        for (int i = 0; i < elementData.Length; i++)
        {
            int numUnlocked = 0;
            int numAvailable = 0;
            colorStats.HeroColorUnlockedCounts.TryGetValue(elementData[i].ColorName, out numUnlocked);
            colorStats.HeroColorUnlockableTotals.TryGetValue(elementData[i].ColorName, out numAvailable);
            GuiHelper.SetText(ElementPowerLabels[i], RPGData.LocStringFormat("ratio_no_space", LocalizedString.FormatNumber(numUnlocked), LocalizedString.FormatNumber(numAvailable)));
        }

        // The totals sum over all colours, so a hero tagged with two colours is counted under each
        // of them.
        GuiHelper.SetText(TotalPowerLabel, RPGData.LocStringFormat("ratio_no_space", LocalizedString.FormatNumber(colorStats.TotalCharactersUnlocked), LocalizedString.FormatNumber(colorStats.TotalUnlockableCharacters)));
        SetupSharedHeroCard();

        // The defender list is read for Count here, so the profile must supply a non-null list.
        defenderTeam = profile_.MyDungeonDefenders;
        bool eligableForPvP = profile_.Rank >= 10;
        // PvP details appear only at rank 10 or higher with at least one defender; otherwise the
        // locked group is shown.
        displayDefenders = (eligableForPvP && defenderTeam.Count > 0);
        GuiHelper.SetActive(PVPUnlockedGroup, displayDefenders);
        GuiHelper.SetActive(PVPLockedGroup, !displayDefenders);
        if (displayDefenders)
        {
            GuiHelper.SetText(PVPPointsLabel, LocalizedString.FormatNumber(profile_.Trophies));
        }
        else
        {
            // The locked text is chosen three ways: a local profile at rank 10 or higher gets the
            // not-visited text, a local profile below that rank gets the locked text, and any
            // other profile gets the remote text.
            if (showingLocalProfile && eligableForPvP)
            {
                GuiHelper.SetText(PVPLockedLabel, RPGData.LocString("profile_pvp_not_visited"));
            }
            else if (showingLocalProfile)
            {
                GuiHelper.SetText(PVPLockedLabel, RPGData.LocString("profile_pvp_locked"));
            }
            else
            {
                GuiHelper.SetText(PVPLockedLabel, RPGData.LocString("profile_pvp_remote_locked"));
            }
        }
        RefreshLayouts();
    }

    /// <summary>
    /// Fills each icon slot from the profile's recent ids in order. A slot with no id, or with an
    /// id missing from allAchievements, gets a null achievement, and clicking it opens the dialog
    /// with nothing preselected.
    /// </summary>
    private void SetupRecentAchievements()
    {
        List<int> recentIds = profile.RecentAchievements;

        for (int i = 0; i < AchievementIcons.Length; ++i)
        {
            ProtoAchievement currAchievement = null;

            // The bounds check runs first, so recentIds[i] is only read for an index that exists.
            if (i < recentIds.Count 
                && allAchievements.TryGetValue(recentIds[i], out currAchievement))
            {
                AchievementIcons[i].Setup(currAchievement, profile.AchievementData, 
                    (ach) => ShowAchievementsDialog(ach.CurrentAchievement));
            }
            else
            {
                AchievementIcons[i].Setup(null, profile.AchievementData,
                    (ach) => ShowAchievementsDialog());
            }
        }
    }

    /// <summary>
    /// On a local profile, shows the hero chosen through the player script, and clicking it opens
    /// the social dialog. On another profile, shows the friend's social character with no click
    /// action. ShowSocialDialog's selection callback calls this method again to redraw the card.
    /// </summary>
    private void SetupSharedHeroCard()
    {
        string toolTipText = string.Empty;
        string toolTipDesc = string.Empty;
        if (showingLocalProfile)
        {
            RPGCharacter sharedChar = null;
            // If the script call fails, sharedChar stays null. The card is still set up, with a UI
            // state wrapping null, and the empty border is shown.
            Hammer.Sim.Player.ScriptTryInvoke("social_rpg_character", out sharedChar);
            // The final false turns off the card's own tooltip; the tooltip added at the end of
            // this method is used instead.
            SetupInfoCard(SharedHeroCard, 
                new RPGCharacterUIState(sharedChar, (GeneratedDungeon)null),
                infoCardState => 
                {
                    if (ProfileDialog.InputEnabled)
                    {
                        RPGSim sim = Hammer.Sim;
                        Player player = sim.Player;
                        if (!player.HasName)
                        {
                            // The name prompt's completion opens the social dialog, so both paths
                            // end in ShowSocialDialog.
                            Hammer.ChangePlayerName(RPGData.LocString("profile_champion_click_no_name").Str, input => ShowSocialDialog());
                        }
                        else
                        {
                            ShowSocialDialog();
                        }
                    }
                },
                false);

            GuiHelper.SetActive(SharedHeroEmptyBorder, sharedChar == null);
            toolTipText = RPGData.LocString("profile_champion_tooltip");
            toolTipDesc = RPGData.LocString("profile_champion_tooltip_desc");
        }
        else
        {
            GeneratedCharacter genChar = friendData != null ? friendData.SocialCharacter : null;
            // The card is reactivated first to undo a hide from an earlier call. If genChar is
            // null, the overload below hides the card again and the empty border shows.
            SharedHeroCard.gameObject.SetActive(true);
            SetupInfoCard(SharedHeroCard, genChar, null, false);
            GuiHelper.SetActive(SharedHeroEmptyBorder, genChar == null);
           
            toolTipText = RPGData.LocStringFormat("profile_champion_other_tooltip", profile.Name);
            toolTipDesc = RPGData.LocString("profile_champion_other_tooltip_desc");
        }
        ToolTipExtensions.AddTooltip(SharedHeroCard, toolTipText, toolTipDesc, ToolTip.Align.Right);
    }

    /// <summary>
    /// A locked mode shows an empty bar on a 0 to 1 range and a blank label. Nothing at all is set,
    /// label included, when the bar is null.
    /// </summary>
    private void SetupCampaignProgress(dfProgressBar progressBar_, dfLabel label_, int progress_, int progressMax_, bool unlocked_ = true)
    {
        if (progressBar_ != null)
        {
            progressBar_.MinValue = 0f;
            progressBar_.MaxValue = unlocked_ ? progressMax_ : 1f;
            GuiHelper.SetValue(progressBar_, unlocked_ ? progress_ : 0f);
            GuiHelper.SetText(label_, unlocked_ ? RPGData.LocStringFormat("ratio_no_space", progress_, progressMax_) : LocalizedString.Empty);
        }
    }

    /// <summary>
    /// Sets the card up in Select mode with the current sim context; a null state hides the card
    /// instead. This method never reactivates a card, so callers that reuse cards must reactivate
    /// them, as SetupSharedHeroCard and RefreshLayouts do.
    /// </summary>
    void SetupInfoCard(RPGCharacterInfoCard infoCard_, RPGCharacterUIState uiState_, Action<RPGCharacterUIState> onClick_ = null, bool showTooltip_ = true)
    {
        if (infoCard_ != null && uiState_ != null)
        {
            infoCard_.Setup(new RPGCharacterInfoCard.State
            {
                Character = uiState_,
                Mode = RPGTeamSelector.Mode.Select,
                Context = Hammer.Sim.Context,
                ShowTooltip = showTooltip_,
                OnClickCharacter = onClick_
            });
        }
        else if (infoCard_ != null)
        {
            infoCard_.gameObject.SetActive(false);
        }
    }

    void SetupInfoCard(RPGCharacterInfoCard infoCard_, GeneratedCharacter character_, Action<RPGCharacterUIState> onClick_ = null, bool showTooltip_ = true)
    {
        // A null character becomes a null state, which the overload above turns into a hidden
        // card.
        RPGCharacterUIState uiState = character_ != null ? new RPGCharacterUIState(character_) : null;
        SetupInfoCard(infoCard_, uiState, onClick_, showTooltip_);
    }

    /// <summary>
    /// Redraws the title and VIP groups, the guild name, the friend button, the guild button and
    /// the defender cards. It does nothing before SetData; while the component is inactive it only
    /// marks refreshPending, and ShowTab checks that flag.
    /// </summary>
    public void RefreshLayouts()
    {
        if(profile == null)
        {
            return;
        }

        if(!isActiveAndEnabled)
        {
            refreshPending = true;
            return;
        }
        refreshPending = false;

        GuiHelper.SetActive(ChangeTitleButtonGroup, showingLocalProfile);
        GuiHelper.SetActive(VIPGroup, showingLocalProfile);
        if (showingLocalProfile)
        {
            GuiHelper.SetText(ChangeTitleLabel, RPGData.LocString("profile_change_title"));
            // A VIP level of 0 or below shows a blank label.
            GuiHelper.SetText(VIPLevelLabel, profile.VIPLevel > 0 ? profile.VIPLevel.ToString() : string.Empty);
            
            // For the local profile the name is hidden here and shown again by
            // LocalGuildStateUpdated when the player has a guild.
            GuiHelper.SetActive(GuildNameLabel, false);
        }
        else if (guildData != null)
        {
            GuiHelper.SetActive(GuildNameLabel, true);
            GuiHelper.SetText(GuildNameLabel, guildData.Name);
        }
        else
        {
            GuiHelper.SetActive(GuildNameLabel, false);
        }
        
        SetupFriendButton();

        //First, always hide the guild button
        GuiHelper.SetActive(GuildButtonGroup, false);

        // The listener is removed before it is added on each refresh, and removed again in
        // OnDestroy. The guild button stays hidden until LocalGuildStateUpdated runs.
        GuildManager.Instance.RemoveInitialGuildStateListener(LocalGuildStateUpdated);
        GuildManager.Instance.AddInitialGuildStateListener(LocalGuildStateUpdated);

        if (displayDefenders)
        {
            for (int i = 0; i < DefenderCards.Length; ++i)
            {
                if (i < defenderTeam.Count)
                {
                    DefenderCards[i].gameObject.SetActive(true);
                    // Clicking a defender opens the trophies leaderboard, which
                    // ShowTrophiesLeaderboard limits to the local profile.
                    SetupInfoCard(DefenderCards[i], defenderTeam[i], uiCharState => 
                    {
                        if(ProfileDialog.InputEnabled)
                        {
                            ShowTrophiesLeaderboard();
                        }
                    });
                }
                else
                {
                    DefenderCards[i].gameObject.SetActive(false);
                }
            }
            // The layout is run after cards are shown or hidden so that the visible ones are
            // repositioned.
            DefenderCardsFlowLayout.PerformLayout();
        }
    }

    /// <summary>
    /// Runs a refresh that was deferred because RefreshLayouts was called while the component was
    /// inactive.
    /// </summary>
    public override void ShowTab()
    {
        base.ShowTab();
        if(refreshPending)
        {
            RefreshLayouts();
        }
    }

	private void OnDestroy()
	{
		GuildManager.Instance.RemoveInitialGuildStateListener(LocalGuildStateUpdated);
	}

	/// <summary>
	/// For another player's profile, a new controller is built on each refresh. For the local
	/// profile the group is hidden and any earlier controller is left as it was.
	/// </summary>
	private void SetupFriendButton()
    {
        GuiHelper.SetActive(FriendButtonGroup, !showingLocalProfile);
        if (!showingLocalProfile)
        {
            RPGSim sim = Hammer.Sim;
            var socialMed = new SocialMediator(Hammer.Sim.Player, sim.PlayerFriendList, sim.IgnoreList, Hammer.Session);
            // OnClick uses this controller for FriendButton, and the button is only shown on
            // profiles that reach this line.
            friendButtonViewController = new FriendButtonViewController(FriendButton, FriendLabel, profile.BFID, socialMed, Hammer.Sim);
        }
    }

    /// <summary>
    /// Rebuilds the guild button from the local guild's current values and the viewed player's
    /// friend data. On the local profile it offers to view the player's own guild or find one. On
    /// another profile it offers to cancel an invite, shows a pending invite, or offers to invite,
    /// kick or view the guild. Actions that change guild state pass this method as their callback,
    /// so the button redraws afterwards.
    /// </summary>
    private void LocalGuildStateUpdated()
    {
        // A fresh GuildData is built from the manager's guild on every pass, and it is null when
        // the local player has no guild.
        GuildData localGuildData = GuildManager.Instance.Guild != null ? new GuildData(GuildManager.Instance.Guild.ExternalValues) : null;
        bool canJoinOrCreateGuild = localPlayer.IsEligableForGuildButton();
        // The colour and enabled state are reset on every pass. Only the kick branch turns the
        // button red, and only the pending-invite branch disables the button.
        GuiHelper.SetColor(GuildButton.Parent, guildButtonNormalColor);
        GuiHelper.SetEnabled(GuildButton.Parent, true);

        if (showingLocalProfile)
        {
            //If player is on the local profile show guild button if local guild data or joinable
            GuiHelper.SetActive(GuildButtonGroup, localGuildData != null || canJoinOrCreateGuild);

            //If player is on the local profile, show their current guild or hide if no guild
            GuiHelper.SetActive(GuildNameLabel, localGuildData != null);

            if (localGuildData != null)
            {
                GuiHelper.SetText(GuildNameLabel, localGuildData.Name);
                GuiHelper.SetText(GuildButtonLabel, RPGData.LocString("profile_view_guild"));
                onGuildClick = () =>
                {
                    if (ProfileDialog.InputEnabled)
                    {
                        UIManager.Instance.PushDialog<GuildDialog>(new GuildDialog.SetupState(localGuildData));
                    }
                };
            }
            else
            {
                GuiHelper.SetText(GuildButtonLabel, RPGData.LocString("profile_find_guild"));
                onGuildClick = () =>
                {
                    if (ProfileDialog.InputEnabled)
                    {
                        UIManager.Instance.PushDialog<GuildCreateOrSearchDialog>();
                    }
                };
            }
        }
        else if (friendData == null)
        {
            //If friend data no longer exists, hide guild button
            GuiHelper.SetActive(GuildButtonGroup, false);
        }
        else
        {
            GuiHelper.SetActive(GuildButtonGroup, true);
            if (localGuildData != null)
            {
                // A pending invite is checked first, so it takes priority over the invite and kick
                // options below.
                GuildData.PendingInviteEntry pendingInviteEntry = localGuildData.GetPendingInviteEntryByBFID(profile.BFID);
                bool hasGuildPrivileges = localGuildData.GetCanInviteOrKickFromGuild(localPlayer.BFID, profile.BFID);

                if (pendingInviteEntry != null)
                {
                    if(hasGuildPrivileges)
                    {
                        GuiHelper.SetText(GuildButtonLabel, RPGData.LocString("guild_cancel_invite_social_button"));
                        onGuildClick = () =>
                        {
							GuildUXUtil.ConfirmAndCancelPendingInvite(profile.BFID, profile.Name, LocalGuildStateUpdated);
                        };
                    }
                    else
                    {
                        // Without privileges the button is only disabled, and onGuildClick keeps
                        // whatever action an earlier pass stored.
                        GuiHelper.SetEnabled(GuildButton.Parent, false);
                        GuiHelper.SetText(GuildButtonLabel, RPGData.LocString("profile_invite_pending"));
                    }
                }
                else if (friendData.GuildId == -1 && hasGuildPrivileges)
                {
                    GuiHelper.SetText(GuildButtonLabel, RPGData.LocString("guild_invite_social_button"));
                    onGuildClick = () =>
                    {
						GuildUXUtil.InvitePlayer(profile.BFID.ToString(), LocalGuildStateUpdated);
                    };
                }
                else if (friendData.GuildId == localGuildData.GuildId && hasGuildPrivileges)
                {
                    GuiHelper.SetText(GuildButtonLabel, RPGData.LocString("guild_kick_social_button"));
                    GuiHelper.SetColor(GuildButton.Parent, guildButtonKickColor);
                    onGuildClick = () =>
                    {
						GuildUXUtil.ConfirmAndPerformGuildKick(profile.BFID, profile.Name, LocalGuildStateUpdated);
                    };
                }
                else if (friendData.GuildId != -1)
                {
                    GuiHelper.SetText(GuildButtonLabel, RPGData.LocString("profile_view_guild"));
                    onGuildClick = () =>
                    {
                        GuildDialog.InspectGuild(friendData.GuildId);
                    };
                }
                else
                {
                    // Reached when the friend's GuildId is -1 and the viewer lacks invite
                    // privileges.
                    GuiHelper.SetActive(GuildButtonGroup, false);
                }
            }
            else if (friendData.GuildId != -1)
            {
                GuiHelper.SetText(GuildButtonLabel, RPGData.LocString("profile_view_guild"));
                onGuildClick = () =>
                {
                    GuildDialog.InspectGuild(friendData.GuildId);
                };
            }
            else
            {
                GuiHelper.SetActive(GuildButtonGroup, false);
            }
        }

        // The layout is run last because the branches above may have shown or hidden the guild
        // button group.
        SocialButtonsLayout.PerformLayout();

    }

    /// <summary>
    /// Ignored while ProfileDialog input is off. Opens the achievements for the shown profile, with
    /// the given achievement preselected when one is passed.
    /// </summary>
    public void ShowAchievementsDialog(ProtoAchievement showAchievement_ = null)
    {
        if (!ProfileDialog.InputEnabled)
        {
            return;
        }

        AchievementsDialog.SetupState setupState = AchievementsDialog.SetupState.Create(profile, profile.Name, showAchievement_);
        UIManager.Instance.PushDialog<AchievementsDialog>(setupState);
    }

    /// <summary>
    /// The selection callback redraws the shared hero card, so a hero picked in the social dialog
    /// shows up on this tab.
    /// </summary>
    public void ShowSocialDialog()
    {
        if (!ProfileDialog.InputEnabled)
        {
            return;
        }

        RPGSim sim = Hammer.Sim;
        UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState()
        {
            Sim = sim,
            SocialMed = new SocialMediator(sim.Player, sim.PlayerFriendList, sim.IgnoreList, Hammer.Session),
            OnSharedHeroSelect = (charState) => {
                SetupSharedHeroCard();
            }
        });
    }

    /// <summary>
    /// One handler for every clickable widget: the event source is compared against the known
    /// controls in order, and the first match wins. All clicks are ignored while ProfileDialog
    /// input is off.
    /// </summary>
    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if (!ProfileDialog.InputEnabled)
        {
            return;
        }

        if (args_.Source == ElementPowerPanel)
        {
            var setupState = RPGCharacterCollection.SetupState.CreateWithProfileData(profile, profile.Name);
            UIManager.Instance.PushDialog<RPGCharacterCollection>(setupState);
        }
        else if(args_.Source == VIPButton)
        {
            var setupState = VIPDialog.SetupState.CreateDefault();
            UIManager.Instance.PushDialog<VIPDialog>(setupState);
        }
        else if (args_.Source == ChangeTitleButton)
        {
            Player player = Hammer.Sim.Player;
            // The titles are copied into a list; an entry that is not a ProtoSimObject becomes
            // null through the "as" cast.
            BitfieldSet unlockedTitles = player.ScriptGetAs<BitfieldSet>("unlocked_titles");
            List<ProtoSimObject> titleChoices = new List<ProtoSimObject>(unlockedTitles.Count);
            foreach (object o in unlockedTitles)
            {
                titleChoices.Add(o as ProtoSimObject);
            }

            UIManager.Instance.PushDialog<TitleSelectDialog>(new TitleSelectDialog.SetupState()
            {
                CurrentSelection = player.ActiveTitle,
                TitleChoices = titleChoices,
                OnClose = SetActiveTitle
            });
        }
        else if (args_.Source == GuildButton)
        {
            // Runs whatever action the latest pass of LocalGuildStateUpdated stored.
            onGuildClick.SafeInvoke();
        }
        else if (args_.Source == FriendButton)
        {
            friendButtonViewController.PerformClickAction();
        }
        else if (args_.Source == PVPRankGroup)
        {
            LocalizedString dialogHeader = RPGData.LocString("my_dungeon_locked");
            LocalizedString dialogDesc = RPGData.LocString("profile_pvp_feature_coming_soon");
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, dialogHeader, dialogDesc);
        }
        else if (args_.Source == PVPUnlockedGroup || args_.Source == PVPTrophiesGroup)
        {
            // A local profile goes to the player's own dungeon; other profiles go to the trophies
            // leaderboard path.
            if (showingLocalProfile)
            {
                UIManager.Instance.GoToMyDungeon();
            }
            else
            {
                ShowTrophiesLeaderboard();
            }
        }
        else if (args_.Source == PVPLockedGroup && showingLocalProfile)
        {
            string dialogHeader = string.Empty;
            string dialogDesc = string.Empty;
            if (profile.Rank >= 10)
            {
                dialogHeader = RPGData.LocString("my_dungeon_locked");
                dialogDesc = RPGData.LocString("my_dungeon_not_visited_desc");
            }
            else
            {
                dialogHeader = RPGData.LocString("my_dungeon_locked");
                dialogDesc = RPGData.LocString("my_dungeon_locked_desc");
            }
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, dialogHeader, dialogDesc);
        }
        else if(args_.Source == AchievementsPanel || args_.Source == AchievementPointsGroup)
        {
            ShowAchievementsDialog();
        }
        else if (showingLocalProfile && (args_.Source == CampaignPanel || args_.Source == NormalProgressWidget 
            || args_.Source == ChallengeProgressWidget || args_.Source == BossProgressWidget))
        {
            UIManager.Instance.PushDialog<WorldMapDialog>(new WorldMapDialog.SetupState()
            {
                Params = NamedValues.Create("last_played_dungeon_id", Hammer.Sim.Player.ScriptGetAs<int>("last_entered_campaign_dungeon_id", 0))
            });
        }
    }

    /// <summary>
    /// Any call made while viewing another player's profile does nothing.
    /// </summary>
    private void ShowTrophiesLeaderboard()
    {
        //Only show trophies leaderboard if it is the local player
        if (showingLocalProfile)
        {            
            UIManager.Instance.ShowLeaderboard(new RankingsDialog.Data());
        }
    }

    /// <summary>
    /// Shows an error box whose confirm action pops the LeaderboardDialog.
    /// </summary>
    static void OnTournamentLeaderboardError(Error error_)
    {
        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
                RPGData.LocString("tournament_player_invalid_title"),
                RPGData.LocString("tournament_player_invalid_desc"),
                () => UIManager.Instance.PopDialog<LeaderboardDialog>());
    }

    /// <summary>
    /// Passed as the title dialog's OnClose. It queues a set_active_title command with the chosen
    /// title's proto id, or with a null id when the title is null.
    /// </summary>
    void SetActiveTitle(ProtoSimObject protoTitle_)
    {
        if (protoTitle_ != null)
        {
            Hammer.UX.QueueUserCommand(new NamedCommand("set_active_title", "title_proto_id", protoTitle_.ProtoID));
        }
        else
        {
            Hammer.UX.QueueUserCommand(new NamedCommand("set_active_title", "title_proto_id", null));
        }
    }
}
