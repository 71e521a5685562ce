using UnityEngine;

/// <summary>
/// The tower screen; its sections (TowerSection) draw the tower art it holds.
/// </summary>
public class TowerDialog : ListDialog
{
    protected override string TitleKey { get { return "tower"; } }

    public Texture TowerTexture;

    protected override void Fill(object state_)
    {
    }
}
