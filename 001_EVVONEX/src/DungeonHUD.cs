/// <summary>
/// The dialog over a running dungeon; the characters' status bars and target marks are placed in it.
/// </summary>
public class DungeonHUD : DialogBase
{
    public dfPanel ChatPanel;
}
