/*
 * Builds the shop list. Balance rows come first, one for each distinct resource the visible items
 * cost, then a row per visible item that tries to buy it when tapped. When a purchase attempt
 * reports any status, Fill runs again with the same state, so balances and items are drawn afresh.
 */
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// The shop: the player's balance of each currency the items cost, then every shop item that is
/// not hidden, with its cost, bought by tapping it; the list is shown again after each purchase.
/// </summary>
public class ShopDialog : ListDialog
{
    public enum Categories { Featured, Gems, Gold, Stamina }

    public class SetupState
    {
        public string shopTag;
        public string sourceTag;
        public Categories startingCategory;

        public SetupState() { }
        public SetupState(string shopTag_) { shopTag = shopTag_; }
    }

    public SetupState State { get; private set; }

    protected override void Fill(object state_)
    {
        // A missing or wrong-typed state becomes a default SetupState, which is also kept for the
        // refill after a purchase.
        State = state_ as SetupState ?? new SetupState();
        // The list is cleared first because Fill runs again after each purchase.
        ClearItems();
        GuiHelper.SetText(TitleLabel, RPGData.LocString(State.shopTag));
        var context = EVVONEX.Hammer.Hammer.Sim.Context;
        var items = new List<ProtoShopItem>();
        var balances = new List<BaseValue>();
        foreach (var proto in RPGData.LoadedData.ProtoSimObjects.Values)
        {
            var item = proto as ProtoShopItem;
            // Items whose Hidden expression is true in the sim context are left out. Items with no
            // Hidden are always shown.
            if (item == null || (item.Hidden != null && item.Hidden.EvaluateAs<bool>(context)))
                continue;
            items.Add(item);
            if (item.PurchaseAction == null)
                continue;
            // Costs are evaluated with the item bound as "shop_item".
            foreach (var cost in item.PurchaseAction.GetCosts(context.With("shop_item", item)))
            {
                var resource = cost.Resource as BaseValue;
                // Resources without a proto are skipped, and each resource is listed once however
                // many items cost it.
                if (resource != null && resource.Proto != null && !balances.Contains(resource))
                    balances.Add(resource);
            }
        }
        foreach (var resource in balances)
            AddItem("Balance_" + resource.Proto.Name, resource.Proto.FriendlyName + " " + ((IGettable)resource).Get());
        foreach (var item in items)
        {
            var shopItem = item;
            var cost = item.PurchaseAction != null ? item.GetCostString(false) : null;
            // An item with no purchase action, or an empty cost string, shows its name only. The
            // row still tries the purchase when tapped.
            AddItem(item.Name, string.IsNullOrEmpty(cost) ? (string)item.FriendlyName : item.FriendlyName + "  " + cost, () => shopItem.AttemptPurchase(context, status_ => Fill(State)));
        }
    }
}
