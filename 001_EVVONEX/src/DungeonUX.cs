using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// The on-screen twin of a running dungeon: its rooms in order, built as the sim starts each, the twins of the
/// characters spawned in it, and the HUD dialog over it.
/// </summary>
public class DungeonUX : ScriptableUXObject
{
    public readonly List<DungeonRoomUX> Rooms = new List<DungeonRoomUX>();

    public DungeonUX(UXManager manager_, EVVONEX.PELMEVEL.Sim.SimObject dungeon_, Dictionary<string, object> params_ = null) : base(manager_, dungeon_, params_)
    {
        Manager.AddSubscriber("room_start", this, dungeon_);
        Manager.AddSubscriber("spawned_char", this, dungeon_);
    }

    public DungeonHUD HUD { get { return UIManager.Instance.GetTopDialog<DungeonHUD>(); } }

    public override void OnEvent(IEventScope[] scopes_, Event event_)
    {
        base.OnEvent(scopes_, event_);
        if (event_.Names.Contains("room_start"))
        {
            var room = event_.ScriptGetAs<DungeonRoom>("room");
            var ux = new DungeonRoomUX(this, (EVVONEX.PELMEVEL.RPG.Generated.GeneratedDungeonRoom)room.Generated, Rooms.Count > 0 ? Rooms[Rooms.Count - 1] : null);
            Rooms.Add(ux);
            ux.SetDungeonRoom(room, event_, scopes_);
        }
        else if (event_.Names.Contains("spawned_char"))
        {
            new CharacterUX(event_.ScriptGetAs<Character>("char"), this);
        }
    }
}
