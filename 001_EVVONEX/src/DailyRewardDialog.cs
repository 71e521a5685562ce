using System;
using System.Linq;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

/// <summary>
/// The daily reward: the open day's reward and what it gives, claimable once a day; the claim runs the caller's callback (by default the
/// claim_daily_reward command), closing runs the close callback.
/// </summary>
public class DailyRewardDialog : ListDialog
{
    protected override string TitleKey { get { return "daily_rewards"; } }

    public class SetupState
    {
        public Player Player;
        public Action OnClaim;
        public Action OnClose;
    }

    public static SetupState BuildForPlayer(Player player_, Action onClaim_ = null, Action onClose_ = null)
    {
        return new SetupState
        {
            Player = player_,
            OnClaim = onClaim_ ?? (() => EVVONEX.Hammer.Hammer.UX.QueueUserCommand(new NamedCommand("claim_daily_reward"))),
            OnClose = onClose_,
        };
    }

    protected override void Fill(object state_)
    {
        var state = (SetupState)state_;
        OnClosed = state.OnClose;
        GuiHelper.SetText(TitleLabel, RPGData.LocString("daily_rewards"));
        // Each open daily reward: its day and what it gives.
        foreach (var reward in state.Player.EligibleRewards.Values)
        {
            SimpleReward simple;
            if (!(reward is DailyReward) || !reward.IsEligible(state.Player.Sim) || !reward.GetSimpleReward(state.Player.Sim, out simple))
                continue;
            var gives = simple.ExplicitRewards == null ? "" : string.Join(", ", simple.ExplicitRewards.SelectMany(r_ => r_).Select(p_ => p_.Value + " " + RPGData.LocString(p_.Key)));
            AddItem("Reward" + reward.ID, simple.Title + ": " + gives);
        }
        var claim = AddItem("ClaimButton", RPGData.LocString("claim"), () =>
        {
            state.OnClaim();
            Close();
        });
        claim.IsEnabled = state.Player.EligableForAnyDailyReward;
    }
}
