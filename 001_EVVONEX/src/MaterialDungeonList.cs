/*
 * Fills a panel with a material's name, icon and inventory count, plus mini cards for the dungeons
 * in its setup state. Refresh updates existing cards in place, while Setup and Clear rebuild or
 * empty the scroll panel.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using UnityEngine;

public class MaterialDungeonList : MonoBehaviour
{
    public dfLabel MaterialNameLabel;
    public dfTextureSprite MaterialIcon;
    public BFScrollPanel MiniCardsScrollPanel;
    public dfLabel InventoryCountLabel;
    public GameObject DungeonMiniCardPrefab;

    public void Setup(MaterialDungeonList.SetupState state, Action callback)
    {
        // A null material shows the localized "materials" heading and leaves the icon untouched.
        GuiHelper.SetText(this.MaterialNameLabel, state.material == null ? RPGData.LocString("materials") : state.material.Proto.FriendlyName);
        if (state.material != null)
            GuiHelper.LoadCachedMaterialTexture(state.material.Proto.Icon, this.MaterialIcon, (Action<dfTextureSprite>) null);
        GuiHelper.SetText(this.InventoryCountLabel, RPGData.LocStringFormat("shop_inventory", state.amount));
        // An empty or null dungeon list clears the panel instead of building cards.
        if (state.dungeons != null && state.dungeons.Count > 0)
        {
            RPGUIHelpers.SetupDungeonMiniCards(state.dungeons, state.context, this.DungeonMiniCardPrefab, this.MiniCardsScrollPanel, true);
            this.MiniCardsScrollPanel.ScrollToTop();
        }
        else
            this.MiniCardsScrollPanel.Clear();
    }

    public void Refresh()
    {
        // Controls without a DungeonMiniCard component are skipped.
        foreach (dfControl control in this.MiniCardsScrollPanel.Controls)
        {
            DungeonMiniCard component = control.GetComponent<DungeonMiniCard>();
            if (component != null)
                component.Refresh();
        }
    }

    public void Clear()
    {
        this.MiniCardsScrollPanel.Clear();
    }

    public class SetupState
    {
        public BaseValue material;
        public int amount;
        public List<ProtoDungeon> dungeons;
        public IScriptInspectable context;

        /// <summary>
        /// Returns a SetupState as is, or converts a ScriptSetupState carrying only its dungeons
        /// and context, so material stays null and amount 0; any other object gives null.
        /// </summary>
        public static MaterialDungeonList.SetupState FromObject(object state_)
        {
            MaterialDungeonList.SetupState state = state_ as MaterialDungeonList.SetupState;
            if (state == null && state_ is ScriptSetupState scriptSetupState)
            {
                state = new MaterialDungeonList.SetupState()
                {
                    dungeons = scriptSetupState.Param<List<ProtoDungeon>>("dungeons", (List<ProtoDungeon>) null),
                    context = scriptSetupState.Context
                };
            }
            return state;
        }
    }
}
