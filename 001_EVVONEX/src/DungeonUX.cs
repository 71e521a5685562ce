using System.Collections.Generic;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// The on-screen twin of a running dungeon: its rooms in order and the HUD dialog over it.
/// </summary>
public class DungeonUX : ScriptableUXObject
{
    public readonly List<DungeonRoomUX> Rooms = new List<DungeonRoomUX>();

    public DungeonUX(UXManager manager_, EVVONEX.PELMEVEL.Sim.SimObject dungeon_, Dictionary<string, object> params_ = null) : base(manager_, dungeon_, params_)
    {
    }

    public DungeonHUD HUD { get { return UIManager.Instance.GetTopDialog<DungeonHUD>(); } }
}
