/*
 * Dialog that charges the "guild_create" cost and creates a guild. Show fills in the text and cost
 * label and logs the start of the flow. The create button first checks affordability: if a cost
 * can't be met, it offers a mini shop for that resource, and otherwise it asks GuildManager to
 * create the guild. After a successful create, it syncs the guild and swaps this flow for the main
 * guild dialog. Every server step shows the connecting pop-up and hides it again on both success
 * and error.
 */
using UnityEngine;

using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Guilds;

public class GuildCreateDialog : DialogBase
{
    public dfButton CloseButton;
    public dfButton CreateButton;
    public dfLabel  CreateMessage;
    public dfLabel  CreateLabel;
    public dfLabel  ErrorLabel;

    private readonly FocusEventHandler InputTextboxFocusEvent;

    public override void Show()
    {
        base.Show();
        GuiHelper.SetText(CreateMessage, RPGData.LocString("guild_create_message"));
        GuiHelper.SetActive(ErrorLabel, false);
        SetCostLabel();

        EVVONEX.Stats.StatsTracking.LogGuildCreateBegin();
    }

    public override bool OnHardwareBackButtonClicked()
    {
        Close();
        return true;
    }

    public void OnClick(dfControl control, dfMouseEventArgs args)
    {
        // Clicks are dropped while input is disabled, which keeps repeat clicks from starting a
        // second purchase or create.
        if (!this.InputEnabled)
        {
            return;
        }

        if (args.Source == this.CloseButton)
        {
            Close();
        }
        else if (args.Source == this.CreateButton)
        {
            AttemptPurchase();
        }
    }

    private void AttemptPurchase()
    {
        var Context = global::EVVONEX.Hammer.Hammer.Sim.Context;
        EVVONEX.PELMEVEL.ProtoData.Cost.Data insufficient;
        // Only the first unaffordable cost is handled. If it has no resource proto or no shop
        // items, the click does nothing, with no error shown.
        if (RPGData.LoadedData.RPGSimCommands["guild_create"].Costs.FindFirstUnaffordableCost(Context, out insufficient))
        {
            var resource = insufficient.GetResourceProto();
            if (resource != null)
            {
                var items = RPGUIHelpers.GetShopItems(insufficient.Cost, Context);
                if (items != null && items.Count > 0)
                {
                    UIManager.Instance.PushDialog<MiniShopDialog>(new MiniShopDialog.SetupState {
                        Message = RPGData.LocStringFormat("shop_insufficient_resource", resource.FriendlyName),
                        ShopItems = items,
                        Context = Context,
                        CostResource = insufficient.Resource as EVVONEX.Core.Values.BaseValue,
                        PurchaseCallback = ResourcePurchaseCallback,
                    });
                }
            }
        }
        else
        {
            CreateGuild();
        }
    }

    /// <summary>
    /// A successful purchase only refreshes the cost label. The player must press create again to
    /// actually create the guild.
    /// </summary>
    private void ResourcePurchaseCallback(ProtoShopItem.PurchaseStatus status)
    {
        if (status == ProtoShopItem.PurchaseStatus.Succeeded)
        {
            SetCostLabel();
        }
        else
        {
            GuiHelper.SetActive(ErrorLabel, true);
            GuiHelper.SetText(ErrorLabel, RPGData.LocString("guild_error_creating"));
        }
    }

    /// <summary>
    /// Assumes the command has a single cost. An empty or null cost list gives a default Cost.Data,
    /// whose text is then shown in the label.
    /// </summary>
    private EVVONEX.PELMEVEL.ProtoData.Cost.Data GetGuildCost()
    {
        var costs = RPGData.LoadedData.RPGSimCommands["guild_create"].Costs.EvaluateCosts(EVVONEX.Hammer.Hammer.Sim.Context);
        if (costs == null || costs.Count == 0) return default(EVVONEX.PELMEVEL.ProtoData.Cost.Data);

        // We only care about the first and only cost here
        return costs[0];
    }

    private void SetCostLabel()
    {
        GuiHelper.SetText(CreateLabel, RPGData.LocStringFormat("guild_create_with_price", GetGuildCost().GetCostText()));
    }

    private void CreateGuild()
    {
        GuildDialog.ShowGuildConnectingPopUp();
        // The success callback goes on to sync, and the connecting pop-up is hidden only at the
        // end of that chain.
        GuildManager.Instance.Create(() =>
        {
            PostCreateGuild();
        }, error =>
        {
            GuildDialog.HideGuildConnectingPopUp();

            GuildUXUtil.MessageBoxForError("guild_create", error);
        });
    }

    private void PostCreateGuild()
    {
        EVVONEX.Stats.StatsTracking.LogGuildCreateComplete();
        // The spent amount is taken from the cost as evaluated now, after the create call has
        // succeeded.
        EVVONEX.Stats.StatsTracking.LogGuildCreateCostSpent(GetGuildCost().Amount.CastOrDefault<int>(0));
        GuildManager.Instance.SyncGuild(() =>
        {
            GuildDialog.HideGuildConnectingPopUp();
            
            // Removes the create-or-search dialog before the guild dialog is pushed, so going back
            // does not return to the "not in a guild" screen.
            UIManager.Instance.PopDialog<GuildCreateOrSearchDialog>();

            // A sync can succeed and still leave no guild. This is reported as a "notfound" error,
            // and this dialog closes.
            if (GuildManager.Instance.Guild == null)
            {
                GuildUXUtil.MessageBoxForError("guild_sync_post_create", new EVVONEX.Session.Error("notfound", null)); // PostCreateGuild
                Close();
            }
            else
            {
                var guildData = new GuildData(GuildManager.Instance.Guild.ExternalValues);
                EVVONEX.Stats.StatsTracking.LogGuildJoin(guildData.GuildId);
                var setupState = new GuildDialog.SetupState(guildData);
                UIManager.Instance.PushDialog<GuildDialog>(setupState);
            }
        }, error =>
        {
            GuildDialog.HideGuildConnectingPopUp();

            GuildUXUtil.MessageBoxForError("guild_sync_post_create", error);
            Close();
        });
    }

    private void Close()
    {
        UIManager.Instance.PopDialog(this);
    }
}
