using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// The shop: every shop item that is not hidden, bought by tapping it.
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
        State = state_ as SetupState ?? new SetupState();
        GuiHelper.SetText(TitleLabel, RPGData.LocString(State.shopTag));
        var context = EVVONEX.Hammer.Hammer.Sim.Context;
        foreach (var proto in RPGData.LoadedData.ProtoSimObjects.Values)
        {
            var item = proto as ProtoShopItem;
            if (item == null || (item.Hidden != null && item.Hidden.EvaluateAs<bool>(context)))
                continue;
            AddItem(item.Name, item.FriendlyName, () => item.AttemptPurchase(context));
        }
    }
}
