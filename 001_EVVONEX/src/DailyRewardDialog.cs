using System;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

/// <summary>
/// The daily reward: claimable once a day; the claim runs the caller's callback (by default the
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
        var claim = AddItem("ClaimButton", RPGData.LocString("claim"), () =>
        {
            state.OnClaim();
            Close();
        });
        claim.IsEnabled = state.Player.EligableForAnyDailyReward;
    }
}
