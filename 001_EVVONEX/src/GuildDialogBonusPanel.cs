/*
 * Fills each card in the scroll panel with one fixed passive ability and opens that ability's
 * detail dialog when a card's action is clicked.
 */
using System;
using UnityEngine;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Core;


public class GuildDialogBonusPanel : GuildDialogPanel
{
    public BFScrollPanel ScrollPanel;

    protected override void SetupView()
    {
        foreach (dfControl control in ScrollPanel.Controls)
        {
            AbilityInfoCard card = control.GetComponent<AbilityInfoCard>();
            // Every card gets the same values, so all cards show the same ability at level 1 of
            // 10.
            card.Init(new AbilityInfoCard.State()
            {
                Type = RPGCharacter.AbilityType.passive,
                Index = 1,
                Level = 1,
                MaxLevel = 10,
                ProtoAbility = RPGData.LoadedData.Abilities.GetOrDefault("thunder_shout_1"),
                OnClickAction = OnClickAction,
            });
            // Only officer or leader views get the action button, on the card here and in the
            // dialog below.
            card.ShowActionButton(mViewType.IsOfficerOrLeader());
        }
    }

    public void OnClickAction(AbilityInfoCard.State state)
    {
        // The clicked card's state is passed unchanged as the dialog's ability state.
        UIManager.Instance.PushDialog<AbilityInfoDialog>(new AbilityInfoDialog.SetupState()
        {
            AbilityState = state,
            ShowActionButton = mViewType.IsOfficerOrLeader(),
        });
    }

    public override void OnClick(dfControl control, dfMouseEventArgs args)
    {
    }
}
