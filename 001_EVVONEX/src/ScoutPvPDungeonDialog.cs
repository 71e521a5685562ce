/*
 * Fills a list dialog for a PvP opponent: the name as title, lines for the gold, honor and
 * trophies values given, and an attack button that closes the dialog and then runs OnAccept if it
 * is set.
 */
using System;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

/// <summary>
/// Scouting a PvP opponent: who it is, what an attack wins; attacking accepts and closes.
/// </summary>
public class ScoutPvPDungeonDialog : ListDialog
{
    public class SetupState
    {
        public RPGSim.PVPDungeonInfo Info;
        public RPGSim Sim;
        public int Gold;
        public int Honor;
        public int Trophies;
        public Action OnAccept;
    }

    protected override void Fill(object state_)
    {
        // A state that is not a SetupState makes this cast throw.
        var state = (SetupState)state_;
        GuiHelper.SetText(TitleLabel, state.Info.Name);
        AddItem("Gold", state.Gold.ToString());
        AddItem("Honor", state.Honor.ToString());
        AddItem("Trophies", state.Trophies.ToString());
        AddItem("AttackButton", RPGData.LocString("attack"), () =>
        {
            // Closing comes first, so OnAccept runs with this dialog already gone.
            Close();
            if (state.OnAccept != null)
                state.OnAccept();
        });
    }
}
