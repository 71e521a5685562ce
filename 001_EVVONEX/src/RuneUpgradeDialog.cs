using System;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// Upgrading a rune a level through the upgrade_rune_level command, while its requirements are met.
/// </summary>
public class RuneUpgradeDialog : ListDialog
{
    public class State
    {
        public GeneratedRune Rune;
        public Action<RuneUpgradeDialog> UpgradeRuneAction;
    }

    public RuneStatsBox RuneStatsBox;

    State _state;

    public GeneratedRune Rune { get { return _state.Rune; } }

    protected override void Fill(object state_)
    {
        _state = (State)state_;
        ClearItems();
        if (RuneStatsBox != null)
            RuneStatsBox.Init(_state.Rune);
        var command = RPGData.LoadedData.RPGSimCommands.GetOrDefault("upgrade_rune_level");
        if (command == null)
            return;
        var args = NamedValues.Create("rune_id", _state.Rune.Id);
        var upgrade = AddItem("UpgradeButton", RPGData.LocString("upgrade"), () =>
            EVVONEX.Hammer.Hammer.UX.QueueUserCommand(command, args, () =>
            {
                if (_state.UpgradeRuneAction != null)
                    _state.UpgradeRuneAction(this);
                Fill(_state);
            }));
        upgrade.IsEnabled = ProtoActionHelpers.RequirementsMet(command.Evaluate(EVVONEX.Hammer.Hammer.Sim.Context, args));
    }
}
