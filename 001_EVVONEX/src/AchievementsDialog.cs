/*
 * Lists every achievement the script layer knows about, one row each, with the player's name as
 * the title. For each achievement it looks up the profile's record. A finished achievement gets
 * its completion date added, and the one passed as ShowAchievement is marked with a leading "> ".
 */
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

/// <summary>
/// A player's achievements: every achievement, those the player has done marked with the date.
/// </summary>
public class AchievementsDialog : ListDialog
{
    public class SetupState
    {
        public ExternalProfileData Profile;
        public string PlayerName;
        public ProtoAchievement ShowAchievement;

        public static SetupState Create(ExternalProfileData profile_, string playerName_, ProtoAchievement showAchievement_ = null)
        {
            return new SetupState { Profile = profile_, PlayerName = playerName_, ShowAchievement = showAchievement_ };
        }
    }

    protected override void Fill(object state_)
    {
        var state = (SetupState)state_;
        GuiHelper.SetText(TitleLabel, state.PlayerName);
        // The full set comes from the script call "get_all_achievements", so it includes
        // achievements the profile has no record of.
        var all = EVVONEX.Hammer.Hammer.UX.ScriptInvoke<Dictionary<int, ProtoAchievement>>("get_all_achievements");
        foreach (var pair in all)
        {
            ExternalProfileData.ProfileAchievementData done;
            // TryGetValue leaves done null when the profile has no entry for this key, and such
            // rows get no date.
            state.Profile.AchievementData.TryGetValue(pair.Key, out done);
            // Each row id is "Achievement" plus the key, e.g. "Achievement12". Its text is the
            // title, prefixed with "> " when it matches ShowAchievement and followed by the short
            // date when it is done.
            AddItem("Achievement" + pair.Key, (pair.Value == state.ShowAchievement ? "> " : "") + pair.Value.GetTitleString() + (done != null ? " " + done.SatisfiedDate.ToShortDateString() : ""));
        }
    }
}
