/*
 * Offers the shop items the caller passes in, with the cost resource and a message. Setup keeps
 * the state, Show builds a button per item, and _items maps each button back to its item. Closing
 * through the close button or back button reports Canceled. A purchase that succeeds reports
 * Succeeded. In both cases the dialog is popped before the caller's PurchaseCallback runs.
 */
using System;
using Action = System.Action;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

/// <summary>
/// Offers the shop items that top up a resource the player is short of. Buying one closes it and
/// reports Succeeded; closing it reports Canceled.
/// </summary>
public class MiniShopDialog : DialogBase
{
    public class SetupState
    {
        public string Message;
        public IList<ProtoShopItem> ShopItems;
        public IScriptInspectable Context;
        public EVVONEX.Core.Values.BaseValue CostResource;
        public Action<ProtoShopItem.PurchaseStatus> PurchaseCallback;
    }

    public dfLabel MessageLabel;
    public dfLabel ResourceLabel;
    public BFScrollPanel ItemsPanel;
    public GameObject ItemPrefab;
    public dfButton CloseButton;

    private SetupState _state;
    private readonly Dictionary<dfControl, ProtoShopItem> _items = new Dictionary<dfControl, ProtoShopItem>();

    public override void Setup(object state, Action callback = null)
    {
        // Show reads _state, so it must be stored before the dialog is shown.
        _state = (SetupState)state;
        base.Setup(state, callback);
    }

    public override void Show()
    {
        base.Show();
        GuiHelper.SetText(MessageLabel, _state.Message);
        GuiHelper.SetText(ResourceLabel, _state.CostResource);
        // Emptied before rebuilding so buttons from an earlier Show no longer map to items.
        _items.Clear();
        // The items are copied into a new List for the panel, which leaves the caller's IList
        // untouched.
        ItemsPanel.Init(ItemPrefab, new List<ProtoShopItem>(_state.ShopItems), (row, item) =>
        {
            var button = row.GetComponent<dfButton>();
            // Label is the item name, two spaces, then its cost string.
            button.Text = item.FriendlyName + "  " + item.GetCostString();
            _items[button] = item;
        });
    }

    public override bool OnHardwareBackButtonClicked()
    {
        Close(ProtoShopItem.PurchaseStatus.Canceled);
        return true;
    }

    public new void OnClick(dfControl control, dfMouseEventArgs args)
    {
        ProtoShopItem item;
        if (!InputEnabled) return;
        if (args.Source == CloseButton)
        {
            Close(ProtoShopItem.PurchaseStatus.Canceled);
        }
        else if (args.Source != null && _items.TryGetValue(args.Source, out item))
        {
            // The dialog's class name is passed as the third argument.
            item.AttemptPurchase(_state.Context, status =>
            {
                // Any other status leaves the dialog open and does not call PurchaseCallback, so
                // the player can try again or close.
                if (status == ProtoShopItem.PurchaseStatus.Succeeded) Close(status);
            }, GetType().Name);
        }
    }

    private void Close(ProtoShopItem.PurchaseStatus status_)
    {
        // The dialog is popped before the callback, so the callback sees it already gone.
        UIManager.Instance.PopDialog(this);
        _state.PurchaseCallback.SafeInvoke(status_);
    }
}
