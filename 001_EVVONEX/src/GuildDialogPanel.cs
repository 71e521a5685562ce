using System.Collections.Generic;
using EVVONEX.Guilds;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

/// <summary>
/// One tab of the guild dialog. Setup stores the guild shown and the viewer's rank in it, then
/// calls SetupView to fill the tab.
/// </summary>
public abstract class GuildDialogPanel : MonoBehaviour
{
    protected RPGSim mSim;
    protected GuildData mGuildData;
    protected GuildManager.GuildRank mViewType;

    public void SetActive(bool active_)
    {
        gameObject.SetActive(active_);
    }

    public virtual void Setup(RPGSim sim_, GuildData guildData_, List<Dictionary<string, object>> boardData_)
    {
        mSim = sim_;
        mGuildData = guildData_;
        mViewType = GuildManager.GuildRankFromInt(guildData_.GetPlayerRank(sim_.Player.BFID));
        SetupView();
    }

    protected abstract void SetupView();

    public virtual void OnClick(dfControl control_, dfMouseEventArgs args_) { }
}
