using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;
using UnityEngine;

/// <summary>
/// The tower screen; its sections (TowerSection) draw the tower art it holds.
/// </summary>
public class TowerDialog : ListDialog
{
    protected override string TitleKey { get { return "tower"; } }

    public Texture TowerTexture;
    public GameObject TowerSectionPrefab;

    /// <summary>
    /// One section per floor of the data's "tower_floors" (each its chest, its loot and its enemies), top floor first;
    /// the player's "tower_floor" (the first when unset) is lit, those below it are complete.
    /// </summary>
    protected override void Fill(object state_)
    {
        GuiHelper.SetText(TitleLabel, RPGData.LocString("tower"));
        var floors = EVVONEX.Hammer.Hammer.Sim.ScriptInvoke<IList>("tower_floors");
        var current = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetOrDefault("tower_floor", 1);
        for (int level = floors.Count; level >= 1; level--)
        {
            var floor = (IDictionary)floors[level - 1];
            var loot = ((IEnumerable)floor["loot"]).Cast<IDictionary>()
                .Select(item => item.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => item[k])).ToList();
            var section = ItemsPanel.AddPrefab(TowerSectionPrefab).GetComponent<TowerSection>();
            var enemies = ((IEnumerable)floor["enemies"]).Cast<ProtoCharacter>()
                .Select(enemy => (GeneratedCharacter)enemy.Generate(EVVONEX.Hammer.Hammer.Sim.Context, null, null)).ToList();
            section.Init(this, level, enemies, level == floors.Count, level == current, level < current, null, (string)floor["chest"], loot, null);
        }
    }
}
