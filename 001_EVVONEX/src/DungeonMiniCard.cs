using UnityEngine;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// A small card for a dungeon: name and icon, with a lock while it is locked.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class DungeonMiniCard : MonoBehaviour
{
    public enum DungeonState { Lock, Unlock }

    public dfLabel NameLabel;
    public dfTextureSprite Icon;
    public dfSprite LockSprite;

    public ProtoDungeon Dungeon { get; private set; }
    public DungeonState State { get; private set; }

    public void Setup(ProtoDungeon dungeon_, DungeonState state_)
    {
        Dungeon = dungeon_;
        GuiHelper.SetText(NameLabel, dungeon_.GetDisplayName());
        if (Icon != null && dungeon_.UX != null && !string.IsNullOrEmpty(dungeon_.UX.Icon))
            GuiHelper.LoadTexture(Icon, dungeon_.UX.Icon);
        SetState(state_);
    }

    /// <summary>
    /// Looks again whether the dungeon is unlocked, as after a run.
    /// </summary>
    public void Refresh()
    {
        if (Dungeon != null)
            SetState(Dungeon.Unlocked.EvaluateAs<bool>(EVVONEX.Hammer.Hammer.Sim.Context) ? DungeonState.Unlock : DungeonState.Lock);
    }

    void SetState(DungeonState state_)
    {
        State = state_;
        GuiHelper.SetVisible(LockSprite, state_ == DungeonState.Lock);
    }
}
