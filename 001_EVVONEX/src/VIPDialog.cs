/*
 * Shows one list item, the VIP rank held in the setup state or "-" when it has none; CreateDefault
 * fills that state from the current player.
 */
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// The VIP rank shown: by default the player's own.
/// </summary>
public class VIPDialog : ListDialog
{
    public class SetupState
    {
        public ProtoVIPRank Rank;

        public static SetupState CreateDefault()
        {
            var player = EVVONEX.Hammer.Hammer.Sim.Player;
            return new SetupState { Rank = player.HasVIPRank() ? player.VIPRank : null };
        }
    }

    protected override void Fill(object state_)
    {
        // A direct cast, so a state of any other type throws here.
        var state = (SetupState)state_;
        AddItem("Rank", state.Rank != null ? state.Rank.Rank.ToString() : "-");
    }
}
