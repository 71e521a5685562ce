/// <summary>
/// The dialog over a running dungeon; the characters' status bars and target marks are placed in it.
/// </summary>
public class DungeonHUD : DialogBase
{
    public dfPanel ChatPanel;

    /// <summary>The back button is taken while the run goes on: the HUD goes when the run ends (RPGUX.EndDungeon).</summary>
    public override bool OnHardwareBackButtonClicked() { return true; }
}
