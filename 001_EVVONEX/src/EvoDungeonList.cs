/*
 * Fills one evo's panel from a SetupState: its name, card and how many the player holds, then a
 * mini card for each dungeon in the list. Setup does all of this before it calls back. Refresh
 * later asks each mini card already in the scroll panel to update itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

/// <summary>
/// Panel listing the dungeons that drop one evo, with its card and held count.
/// </summary>
public class EvoDungeonList : MonoBehaviour
{
    public RPGCharacterInfoCard EvoCard;
    public dfLabel EvoNameLabel;
    public dfLabel InventoryCountLabel;
    public BFScrollPanel MiniCardsScrollPanel;
    public GameObject DungeonMiniCardPrefab;

    public class SetupState
    {
        public List<ProtoDungeon> dungeons;
        public ProtoCharacter protoCharacter;
        public IScriptInspectable context;
    }

    public void Setup(SetupState state, Action callback)
    {
        // With no protoCharacter the name, card and count labels are left as they were.
        if (state.protoCharacter != null)
        {
            GuiHelper.SetText(EvoNameLabel, state.protoCharacter.FriendlyName);
            // The card's Init is passed false, so its level label is hidden.
            if (EvoCard != null)
                EvoCard.Init(state.protoCharacter, false);
            // Reads the player's "evos" value and, inside it, the count stored under the
            // character's Name, with 0 as the fallback count.
            var held = ((object)EVVONEX.Hammer.Hammer.Sim.Player).ScriptGetAs("evos", (object)null).ScriptGetAs(state.protoCharacter.Name, 0);
            GuiHelper.SetText(InventoryCountLabel, RPGData.LocStringFormat("shop_inventory", held));
        }
        // A null or empty list clears the panel, so the cards of an evo shown earlier are not left
        // behind.
        if (state.dungeons != null && state.dungeons.Count > 0)
        {
            RPGUIHelpers.SetupDungeonMiniCards(state.dungeons, state.context, DungeonMiniCardPrefab, MiniCardsScrollPanel, true);
            MiniCardsScrollPanel.ScrollToTop();
        }
        else
            MiniCardsScrollPanel.Clear();
        // The callback runs once the panel is filled, with nothing left pending.
        if (callback != null)
            callback();
    }

    public void Refresh()
    {
        foreach (dfControl control in MiniCardsScrollPanel.Controls)
        {
            // Controls that carry no DungeonMiniCard are skipped.
            var card = control.GetComponent<DungeonMiniCard>();
            if (card != null)
                card.Refresh();
        }
    }
}
