using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// What a tower floor gives: its loot, and its hoard; a completed floor says so.
/// </summary>
public class TowerFloorLootDialog : ListDialog
{
    public class SetupState
    {
        public bool Completed;
        public int Floor;
        public List<Dictionary<string, object>> Loot;
        public List<Dictionary<string, object>> Hoard;
    }

    public RewardSubItemContainer Rewards;

    /// <summary>The loot and hoard as lines, and as reward icons in the grid.</summary>
    protected override void Fill(object state_)
    {
        var state = (SetupState)state_;
        GuiHelper.SetText(TitleLabel, RPGData.LocStringFormat("tower_floor", state.Floor));
        var all = new List<Dictionary<string, object>>();
        foreach (var loot in new[] { state.Loot, state.Hoard })
        {
            if (loot == null)
                continue;
            all.AddRange(loot);
            foreach (var item in loot)
                AddItem("Loot", (state.Completed ? "(x) " : "") + item.GetOrDefaultAs<string>("name", null) + " " + item.GetOrDefaultAs<object>("value", null));
        }
        Rewards.Initialize(all);
    }
}
