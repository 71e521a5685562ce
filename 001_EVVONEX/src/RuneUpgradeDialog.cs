using System;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// Upgrading a rune a level through the upgrade_rune_level command, paying its cost.
/// </summary>
public class RuneUpgradeDialog : ListDialog
{
    public class State
    {
        public GeneratedRune Rune;
        public Action<RuneUpgradeDialog> UpgradeRuneAction;
    }

    public RuneStatsBox RuneStatsBox;
    public ProtoActionButton UpgradeButton;

    State _state;

    public GeneratedRune Rune { get { return _state.Rune; } }

    /// <summary>
    /// The upgrade button runs the command (its cost shown on it, the cost's message when short; held, it repeats).
    /// </summary>
    protected override void Fill(object state_)
    {
        _state = (State)state_;
        if (RuneStatsBox != null)
            RuneStatsBox.Init(_state.Rune);
        var command = RPGData.LoadedData.RPGSimCommands.GetOrDefault("upgrade_rune_level");
        if (command == null)
            return;
        UpgradeButton.Setup(new ProtoActionButton.State
        {
            ProtoAction = command,
            Context = EVVONEX.Hammer.Hammer.Sim.Context,
            Params = NamedValues.Create("rune_id", _state.Rune.Id),
            Prefix = RPGData.LocString("upgrade"),
            AllowHoldPress = true,
            StayEnabledIfCostsNotMet = true,
            OnProcessed = s_ => Upgraded(),
            OnHoldProcessed = s_ => Upgraded(),
        }, this);
    }

    void Upgraded()
    {
        if (_state.UpgradeRuneAction != null)
            _state.UpgradeRuneAction(this);
        if (RuneStatsBox != null)
            RuneStatsBox.Init(EVVONEX.Hammer.Hammer.Sim.Player.Runes.GetOrDefault(_state.Rune.Id) ?? _state.Rune);
    }
}
