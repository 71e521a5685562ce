using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// The campaign map: its dungeons that are not hidden, the unlocked ones open to tap; the last
/// played one (Params "last_played_dungeon_id") is marked. An entry starts a run of its dungeon.
/// </summary>
public class WorldMapDialog : ListDialog
{
    protected override string TitleKey { get { return "world_map"; } }

    public class SetupState
    {
        public Dictionary<string, object> Params;
    }

    protected override void Fill(object state_)
    {
        var state = state_ as SetupState ?? new SetupState();
        object last = null;
        if (state.Params != null)
            state.Params.TryGetValue("last_played_dungeon_id", out last);
        var context = EVVONEX.Hammer.Hammer.Sim.Context;
        foreach (var proto in RPGData.LoadedData.ProtoSimObjects.Values)
        {
            var dungeon = proto as ProtoDungeon;
            if (dungeon == null || dungeon.Hidden.EvaluateAs<bool>(context))
                continue;
            var item = AddItem(dungeon.Name, (last != null && last.Equals(dungeon.ProtoID) ? "> " : "") + dungeon.GetDisplayName(), () => EVVONEX.Hammer.Hammer.UX.StartDungeon(dungeon));
            item.IsEnabled = dungeon.Unlocked.EvaluateAs<bool>(context);
        }
    }
}
