/*
 * Renders one achievement card. Setup stores the achievement, an optional map of another player's
 * completed achievements and a click callback, then Fill sets the labels, progress bars, points
 * and icon. With no map the card shows the local player's own progress. With a map, the main card
 * shows the other player's completion and a second section shows the local player's progress
 * beside it. Completion darkens or restores controls through ControlAppearanceChanger states. The
 * icon comes from a character card, an atlas sprite or a texture loaded in the background, and
 * OnDestroy cancels any pending load.
 */
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.Hammer;
using EVVONEX.Unity;

public class AchievementView : MonoBehaviour {
    [Header("Info")]
    public dfControl MainCardHierarchy;
    public dfLabel Title;
    public dfLabel Objective;
    public dfLabel ProgressLabel;
    public dfProgressBar ProgressBar;

    /// <summary>
    /// When set, Fill adds a tooltip to this game object: the title and objective, or an empty-slot
    /// message when there is no achievement.
    /// </summary>
    public bool CreateTooltip;

	public dfControl YourProgressHierarchy;
	public dfLabel YourProgressTitle;
	public dfLabel YourProgressLabel;
    public dfProgressBar YourProgressBar;

    public dfTextureSprite TextureSprite;
    public dfSprite AtlasSprite;
    public RPGCharacterInfoCard CharacterCard;
    public dfSprite TokenFrame;

    public dfControl AchievementPointsHierarchy;
    public dfLabel AchievementPointsLabel;


    /// <summary>
    /// Null marks an empty slot: Fill still clears the points and shows the default empty image,
    /// then returns before any text or progress is set.
    /// </summary>
    public ProtoAchievement CurrentAchievement;
    public System.Action<AchievementView> ClickAction;

    public dfControl AnimateRoot;

    /// <summary>
    /// Filled on the first Fill by a search of the hierarchy that includes inactive children; an
    /// empty result is searched again on the next Fill.
    /// </summary>
    private ControlAppearanceChanger[] MainCardControlAppearanceChangers = null;
    private ControlAppearanceChanger[] YourProgressControlAppearanceChangers = null;

    /// <summary>
    /// Latest texture load started by FillGraphic, kept so OnDestroy can cancel a load that is
    /// still pending.
    /// </summary>
    private IAssetRequest _assetRequest;
    /// <summary>
    /// Another player's completed achievements keyed by ProtoID; null selects the local-player
    /// layout. Only key presence and SatisfiedDate are read.
    /// </summary>
    private Dictionary<int, ExternalProfileData.ProfileAchievementData> _achievementData = null;

    void OnDestroy() {
        if(_assetRequest != null) {
            _assetRequest.Cancel();
            _assetRequest = null;
        }
    }
    
    /// <summary>
    /// Must be called to fill the view and may be called again to refill it; cached appearance
    /// changers are reused.
    /// </summary>
    public void Setup(ProtoAchievement achievementNode, Dictionary<int, ExternalProfileData.ProfileAchievementData> achievementData, System.Action<AchievementView> clickCallback) 
	{
        ClickAction = clickCallback;

        _achievementData = achievementData;

        CurrentAchievement = achievementNode;

        Fill();
    }

   public void AnimateIn(Vector3 targetScale) 
	{
		// Without an animation root the call does nothing.
		if(AnimateRoot == null) return;

        // Starts at quarter scale so the 0.2 s ease-out grows it to targetScale while the opacity
        // fades from 0 to 1 over the same time.
        AnimateRoot.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);

        iTween.ScaleTo(
            AnimateRoot.gameObject,
            iTween.Hash(
                "scale", targetScale,
                "time", 0.2f,
                "delay", 0.0f,
                "easetype", iTween.EaseType.easeOutQuart));

        // Opacity is set to zero first so no frame is drawn at full opacity before the fade's
        // first update.
        GuiHelper.SetOpacity(AnimateRoot, 0.0f);

        iTween.ValueTo(
            AnimateRoot.gameObject,
            iTween.Hash(
                "from", 0.0f,
                "to", 1.0f,
                "onupdate", (System.Action<float>)((s) => 
                {
                    GuiHelper.SetOpacity(AnimateRoot, s);
                }),
                "time", 0.2f,
                "delay", 0.0f,
                "easetype", iTween.EaseType.easeOutQuart));
    }
    
    /// <summary>
    /// Uses validKey for a real date and invalidKey when the date is DateTime.MinValue, the value
    /// ProfileAchievementData stores for a missing date; the formatted date is passed in both
    /// cases.
    /// </summary>
    private string AchievementCompletedDateString(System.DateTime completedDate, string validKey = "achievement_completed_date", string invalidKey = "achievement_completed")
    {
        if(completedDate != System.DateTime.MinValue) {
            return (string)RPGData.LocStringFormat(validKey, completedDate.ToShortDateString());
        }
        else {
            return (string)RPGData.LocStringFormat(invalidKey, completedDate.ToShortDateString());
        }
    }

    private void Fill() 
	{
        if (MainCardHierarchy) 
        {
            // Searches only when nothing is cached, so refilling a reused view does not rescan the
            // hierarchy.
            if (MainCardControlAppearanceChangers == null || MainCardControlAppearanceChangers.Length == 0)
            {
                MainCardControlAppearanceChangers = MainCardHierarchy.GetComponentsInChildren<ControlAppearanceChanger>(true);
            }
        }

		if(YourProgressHierarchy)
		{
			if(YourProgressControlAppearanceChangers == null || YourProgressControlAppearanceChangers.Length == 0)
			{
				YourProgressControlAppearanceChangers = YourProgressHierarchy.GetComponentsInChildren<ControlAppearanceChanger>(true);
			}
		}
		
        // Rewards and graphic are filled before the null check so an empty slot still clears its
        // points and shows the empty image.
        FillRewards();
        FillGraphic();     

        if (CurrentAchievement == null) 
        {
            if (CreateTooltip)
            {
                gameObject.AddTooltip(string.Empty, (string)RPGData.LocString("profile_empty_achievement_icon"));
            }

            return;
        }
        
		// Both start darkened. Only a completed achievement lightens a section below, and the
		// second flag keeps its value when that section is hidden.
		bool MainCardIsDarkened = true;
		bool YourProgressIsDarkened = true;
		
        string titleText = CurrentAchievement.GetTitleString();
        string objectiveText = CurrentAchievement.GetObjectiveString();

        if (CreateTooltip) 
        {
            gameObject.AddTooltip(titleText, objectiveText);
        }

        GuiHelper.SetText(Title, titleText);
        GuiHelper.SetText(Objective, objectiveText);

        // The local player's progress as a fraction. A value of 1 or more counts as complete
        // everywhere below; for example, 0.4 fills the bar to 40%.
        var percentCompleted = CurrentAchievement.GetProgressPercentage();

		float localPlayerProgress;
		string currentProgressLabel;

		// is the viewed player someone else?
        if (_achievementData != null) 
        {
            // viewing someone else's profile
            localPlayerProgress = _achievementData.ContainsKey(CurrentAchievement.ProtoID) ? 1.0f : 0f;
            // Another player has no partial progress: presence in the map gives 1 and absence
            // gives 0. Their bar is hidden, and the label shows the completion date or the
            // incomplete text.
            if (localPlayerProgress >= 1f) 
            {
				System.DateTime othersCompletionDate = _achievementData[CurrentAchievement.ProtoID].SatisfiedDate;
                currentProgressLabel = AchievementCompletedDateString(othersCompletionDate);
            }
            else 
            {
                currentProgressLabel = (string)RPGData.LocStringFormat("achievement_incomplete");
            }
            GuiHelper.SetActive(ProgressBar, false);
        }
        else 
        {
            localPlayerProgress = percentCompleted;
            if (localPlayerProgress >= 1f) 
            {
				// The local completion date comes from a script value on the achievement, not from
				// profile data.
				System.DateTime completionDate = CurrentAchievement.Values.ScriptInvoke<System.DateTime>("satisfied_date", Hammer.UX.Context, CurrentAchievement);
                currentProgressLabel = AchievementCompletedDateString(completionDate);
            }
            else 
            {
                currentProgressLabel = CurrentAchievement.GetProgressString();
            }
            // The bar is hidden once the achievement is complete, so a finished one shows only the
            // date label.
            GuiHelper.SetActive(ProgressBar, localPlayerProgress < 1f);
            GuiHelper.SetValue(ProgressBar, localPlayerProgress);
        }
        GuiHelper.SetText(ProgressLabel, currentProgressLabel);
        
        // Darkened whenever the shown player has not completed the achievement, for example at 0.6
        // local progress or when the ID is absent from the other player's map.
        MainCardIsDarkened = (localPlayerProgress < 1f);
        if (_achievementData != null)
        {
            // someone else's profile
            if (percentCompleted < 1f)
            {
                // While the local player is incomplete, the comparison section shows their
                // fraction and progress string and stays darkened.
                GuiHelper.SetActive(YourProgressBar, true);
                GuiHelper.SetValue(YourProgressBar, percentCompleted);
                GuiHelper.SetText(YourProgressTitle, RPGData.LocString("achievement_your_progress_title"));
                GuiHelper.SetText(YourProgressLabel, CurrentAchievement.GetProgressString());
            }
            else
            {
				// Only local completion lightens the comparison section: its bar is hidden and the
				// label shows the local completion date with the your-completed keys.
				YourProgressIsDarkened = false;
                GuiHelper.SetActive(YourProgressBar, false);
                GuiHelper.SetText(YourProgressTitle, RPGData.LocString("achievement_your_completed_title"));
                System.DateTime completionDate = CurrentAchievement.Values.ScriptInvoke<System.DateTime>("satisfied_date", Hammer.UX.Context, CurrentAchievement);
                GuiHelper.SetText(YourProgressLabel, AchievementCompletedDateString(completionDate, "achievement_your_completed_date", "achievement_your_completed"));
            }
            GuiHelper.SetActive(YourProgressTitle, true);
            GuiHelper.SetActive(YourProgressLabel, true);
        }
        else
        {
            // On the local player's own profile the comparison section has nothing to add, so it
            // is hidden.
            GuiHelper.SetActive(YourProgressHierarchy, false);
        }
		
		// Each cached changer goes to the darkened state or back to its base state, matching the
		// flag computed above.
		if (MainCardControlAppearanceChangers != null)
		{
			if(MainCardIsDarkened)
			{
				foreach(var appearanceChanger in MainCardControlAppearanceChangers)
				{
					appearanceChanger.GotoState("darkened");
				}
			}
			else
			{
				foreach(var appearanceChanger in MainCardControlAppearanceChangers)
				{
					appearanceChanger.GotoBaseState();
				}
			}
		}
		if(YourProgressControlAppearanceChangers != null)
		{
			if(YourProgressIsDarkened)
			{
				foreach(var appearanceChanger in YourProgressControlAppearanceChangers)
				{
					appearanceChanger.GotoState("darkened");
				}
			}
			else
			{
				foreach(var appearanceChanger in YourProgressControlAppearanceChangers)
				{
					appearanceChanger.GotoBaseState();
				}
			}
		}
		
        GuiHelper.SetActive(ProgressLabel, true);
        if(ProgressLabel != null && ProgressBar != null)
        {
            // Puts the label above the bar in draw order so text over the bar stays visible.
            GuiHelper.SetZOrder(ProgressLabel, ProgressBar.ZOrder + 1);
        }
        GuiHelper.SetActive(Title, true);
        GuiHelper.SetActive(Objective, true);
        GuiHelper.SetActive(AchievementPointsLabel, true);
    }

    private void FillGraphic() 
    {
        // Every display option is hidden first so a refill never leaves an earlier icon showing;
        // at most one is turned back on below.
        CharacterCard.gameObject.SetActive(false);
        GuiHelper.SetActive(AtlasSprite, false);
        GuiHelper.SetActive(TextureSprite, false);
        GuiHelper.SetActive(TokenFrame, false);

        if(CurrentAchievement != null) {
            var displayImage = CurrentAchievement.GetDisplayImageProto();
            // The display proto may be a ProtoRPGCharacter or a ProtoCharacter. The first match
            // shows the character card with its token frame and skips the image lookup.
            var protoCharacter = displayImage as ProtoRPGCharacter;
            var characterTemplate = displayImage as  ProtoCharacter;

            if (protoCharacter != null && CharacterCard) {
                CharacterCard.Init(protoCharacter, false);
                CharacterCard.gameObject.SetActive(true);
                GuiHelper.SetActive(TokenFrame, true);
                return;
            }

            if (characterTemplate != null && CharacterCard) {
                CharacterCard.Init(characterTemplate, false);
                CharacterCard.gameObject.SetActive(true);
                GuiHelper.SetActive(TokenFrame, true);
                return;
            }
        }

		// Achievements without a character, and a null achievement, use an image path instead; an
		// empty path falls back to the empty-achievement texture.
		string uiTextureString = string.Empty;
		if(CurrentAchievement != null) {
			uiTextureString = CurrentAchievement.GetDisplayImageString();
		}
        if(string.IsNullOrEmpty(uiTextureString)) {
            uiTextureString = "UI/Textures/Achievement/Achievement_Empty";
        }

        // A path found in the sprite atlas is shown at once. Otherwise the texture is loaded as an
        // asset, and its sprite is enabled only when the request completes.
        if(AtlasSprite.Atlas[uiTextureString] != null) {
            GuiHelper.SetSprite(AtlasSprite, uiTextureString);
            GuiHelper.SetActive(AtlasSprite, true);
        }
        else {
            _assetRequest = AssetManager.RequestAsset<Texture2D>(
                uiTextureString, 
                delegate (IAssetRequest<Texture2D> req) {
                    TextureSprite.Texture = req.asset;
                    GuiHelper.SetActive(TextureSprite, true);
                });
        }
        
    }

    private void FillRewards() 
    {
        if (CurrentAchievement != null) 
        {
            // Points come from a script call on the achievement. The section is shown only for
            // values above zero, though the label text is set in either case.
            int achievementPoints = CurrentAchievement.Values.ScriptInvoke<int>("achievement_points", Hammer.UX.Context, CurrentAchievement);
            GuiHelper.SetActive(AchievementPointsHierarchy, achievementPoints > 0);
            var achieventPointsString = (string)RPGData.LocStringFormat("achievements_points", achievementPoints);
            GuiHelper.SetText(AchievementPointsLabel, achieventPointsString);
        }
        else
        {
            GuiHelper.SetActive(AchievementPointsHierarchy, false);
            GuiHelper.SetText(AchievementPointsLabel, string.Empty);
        }
    }

	/// <summary>
	/// Passes the click to the callback given in Setup; nothing happens if none was given.
	/// </summary>
	public void OnClick(dfControl control, dfMouseEventArgs args)
	{
		if (ClickAction != null) 
		{
			ClickAction(this);
		}		
	}
}
