// The player's currencies, the shop (soft currency, real money, an ad), the town's ad offer, the
// commands the shop, the daily reward and the mailbox run, and the strings their screens show. ProtoIDs 4000-4999.
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;

namespace EVVONEX.Tools
{
    public static partial class ProtoDataGen
    {
        // Adds amount (a script over the action's params) to the player's gold: a cost paid backwards, through the sim's own action.
        static Effect GrantGold(Expression amount_)
        {
            return new PerformActionEffect
            {
                Action = L(new ProtoAction { Costs = new List<Cost> { new Cost { Resource = P("player.gold"), Amount = F("neg", P("amount")) } } }),
                Params = new Dictionary<string, Expression> { { "amount", amount_ } },
            };
        }

        static ProtoShopItem ShopItem(int id_, string name_, string friendlyName_, Cost cost_, params Effect[] effects_)
        {
            return new ProtoShopItem
            {
                Name = name_, ProtoID = id_, FriendlyNameDirect = new LocalizedString(friendlyName_),
                PurchaseAction = new ProtoAction { Costs = new List<Cost> { cost_ }, Effects = new List<Effect>(effects_) },
            };
        }

        static partial void Shop(RPGData data)
        {
            var player = data.ProtoSimObjects[1];
            player.Values.Values["gold"] = new ProtoIntValue { Name = "gold", Value = L(100L), FriendlyName = new LocalizedString("Gold"), Icon = "gold" };
            player.Values.Values["gems"] = new ProtoIntValue { Name = "gems", Value = L(0L), FriendlyName = new LocalizedString("Gems"), Icon = "gem" };
            player.Values.Values["stamina"] = new ProtoIntValue { Name = "stamina", Value = L(0L), FriendlyName = new LocalizedString("Stamina"), Icon = "stamina" };
            data.GlobalFunctions.Values["ad_gold_amount"] = new ProtoIntValue { Name = "ad_gold_amount", Value = L(50L) };
            data.GlobalFunctions.Values["daily_gold_amount"] = new ProtoIntValue { Name = "daily_gold_amount", Value = L(25L) };

            // The shop: stamina for gold, gems for real money (billing), gold for watching an ad (also the town's ad offer).
            var stamina = ShopItem(4001, "stamina_pack", "Stamina pack", new Cost { Resource = P("player.gold"), Amount = L(60L) },
                new PerformActionEffect { Action = L(new ProtoAction { Costs = new List<Cost> { new Cost { Resource = P("player.stamina"), Amount = L(-10L) } } }) });
            var gems = ShopItem(4002, "gem_pouch", "Pouch of gems", new Cost { InAppPurchaseProductID = "gems_100" },
                new PerformActionEffect { Action = L(new ProtoAction { Costs = new List<Cost> { new Cost { Resource = P("player.gems"), Amount = L(-100L) } } }) });
            // Three ads a day: each one counts, and the new server day resets the count.
            player.Values.Values["ads_watched_today"] = new ProtoIntValue { Name = "ads_watched_today", Value = L(0L) };
            var adGold = ShopItem(4003, "ad_gold", "{ad_gold_amount} free gold", new Cost { AdIdentifier = "free_gold" }, GrantGold(P("ad_gold_amount")),
                new PerformActionEffect { Action = L(new ProtoAction { Costs = new List<Cost> { new Cost { Resource = P("player.ads_watched_today"), Amount = L(-1L) } } }) });
            adGold.PurchaseAction.ActionRequirement = new Requirement { Expression = F("less_than", P("player.ads_watched_today"), L(3L)),
                Message = new LocalizedString("You have watched all of today's ads.") };
            adGold.IconName = "ad_gold";
            foreach (var item in new[] { stamina, gems, adGold })
                data.ProtoSimObjects[item.ProtoID] = item;
            // Short of gold, the mini shop offers the ad's gold (the player's UX filters the offer: all of it here).
            ((ProtoValue)player.Values.Values["gold"]).Params = new Dictionary<string, Expression> { { "shop_items", new ArrayExpression(F("proto.get_by_id", L(adGold.ProtoID))) } };
            player.UX.Values.Values["filter_cost_shop_items"] = new ProtoFunc { Name = "filter_cost_shop_items", Exp = P("items"),
                Args = new Dictionary<string, Expression> { { "items", null }, { "instant", null } } };
            data.GlobalFunctions.Values["get_town_ad_offer_item"] = new ProtoFunc { Name = "get_town_ad_offer_item", Exp = F("proto.get_by_id", L(adGold.ProtoID)) };
            // The ad's unit on each provider.
            data.AdMappings = new Dictionary<string, ProtoAdMapping> { { "free_gold", new ProtoAdMapping { AndroidAdIdMappings = new Dictionary<string, string> {
                { "googleAdMobile", "ca-app-pub-0000000000000000/free_gold" } } } } };

            // A quest: "Buy something in the shop", started when the town first checks the player's rewards; done by a purchase,
            // it pays its gold at the next update (its "update" action runs while it is complete and its reward is unpaid).
            var quest = new ProtoQuest { Name = "first_purchase", ProtoID = 4100, QuestCategories = new[] { "campaign" },
                UX = new ProtoUX { Name = "first_purchase", FriendlyName = new LocalizedString("Buy something in the shop") },
                Values = Values(new ProtoIntValue { Name = "progress_denominator", Value = L(1L) }, new ProtoBoolValue { Name = "complete", Value = L(false) },
                    new ProtoIntValue { Name = "reward_unpaid", Value = L(1L) }),
                Actions = new Dictionary<string, ProtoAction> { { "update", new ProtoAction { ActionRequirement = new Requirement { Expression = P("quest.complete") },
                    Costs = new List<Cost> { new Cost { Resource = P("quest.reward_unpaid"), Amount = L(1L) }, new Cost { Resource = P("player.gold"), Amount = L(-10L) } } } } } };
            data.ProtoSimObjects[quest.ProtoID] = quest;
            player.Values.Values["intro_quests_unstarted"] = new ProtoIntValue { Name = "intro_quests_unstarted", Value = L(1L) };
            data.RPGSimCommands["update_player_rewards"] = new ProtoCommand { Name = "update_player_rewards", Effects = new List<Effect> {
                new PerformActionEffect { Action = L(new ProtoAction { Costs = new List<Cost> { new Cost { Resource = P("player.intro_quests_unstarted"), Amount = L(1L) } },
                    Effects = new List<Effect> { new StartQuestEffect { Quest = F("proto.get_by_id", L(quest.ProtoID)) } } }) },
                new UpdateQuestsEffect() } };

            // A shop item is bought by its ID: its purchase action is checked, paid and run by the sim; a purchase counts for the quest.
            data.RPGSimCommands["shop_purchase"] = new ProtoCommand { Name = "shop_purchase", Effects = new List<Effect> {
                new PerformActionEffect { Action = new PropertyExpression("purchase", F("proto.get_by_id", P("item_id"))) },
                new ModifySimQuestEffect { Quest = F("proto.get_by_id", L(quest.ProtoID)) }, new UpdateQuestsEffect() } };

            // The daily reward: the town's check (and each new game day) gives the day's reward once a day; the claim pays it.
            player.Values.Values["daily_rewards_claimed"] = new ProtoIntValue { Name = "daily_rewards_claimed", Value = L(0L) };
            var dailyCheck = new List<Effect> { new UpdateEligibleRewardsEffect(), new AddDailyRewardEffect { Day = F("add", P("player.daily_rewards_claimed"), L(1L)),
                Rewards = L(new List<Dictionary<string, object>> { new Dictionary<string, object> { { "gold", 25L } } }) } };
            data.RPGSimCommands["check_daily_rewards"] = new ProtoCommand { Name = "check_daily_rewards", Effects = dailyCheck };
            data.RPGSimCommands["new_game_day"] = new ProtoCommand { Name = "new_game_day", Effects = dailyCheck };
            data.RPGSimCommands["claim_daily_reward"] = new ProtoCommand { Name = "claim_daily_reward", Effects = new List<Effect> {
                new ClaimDailyRewardEffect { Effects = new List<Effect> { GrantGold(P("daily_gold_amount")),
                    new PerformActionEffect { Action = L(new ProtoAction { Costs = new List<Cost> { new Cost { Resource = P("player.daily_rewards_claimed"), Amount = L(-1L) } } }) } } } } };
            // The new server day's resets: today's ads count from zero again.
            data.RPGSimCommands["new_server_day"] = new ProtoCommand { Name = "new_server_day",
                Costs = new List<Cost> { new Cost { Resource = P("player.ads_watched_today"), Amount = P("player.ads_watched_today") } } };

            // A mail message is processed once: its gifts of gold are paid.
            data.GlobalFunctions.Values["should_process_mail"] = new ProtoFunc { Name = "should_process_mail", Exp = F("not", P("mail.read")),
                Args = new Dictionary<string, Expression> { { "mail", null } } };
            // The guild tournament whose loot the stand-in's system mail brings: its mail names the guild's rank.
            var tournamentArgs = new Dictionary<string, Expression> { { "payload", null }, { "tournament", null } };
            data.PvpGuildTournaments = data.PvpGuildTournaments ?? new Dictionary<string, ProtoGuildTournament>();
            data.PvpGuildTournaments["guild_cup"] = new ProtoGuildTournament { Name = "guild_cup", Icon = "cup", FriendlyName = new LocalizedString("Guild Cup"),
                GetMessageSubjectFunc = new ProtoFunc { Name = "get_message_subject", Exp = F("add", L("Guild Cup: your guild placed #"), P("payload.rank")), Args = tournamentArgs },
                GetMessageBodyFunc = new ProtoFunc { Name = "get_message_body", Exp = L("Here is your share of the loot."), Args = tournamentArgs } };
            data.RPGSimCommands["process_mail"] = new ProtoCommand { Name = "process_mail", Effects = new List<Effect> {
                new ForEachEffect { In = P("message.gifts"), Var = "gift", Effects = new List<Effect> { GrantGold(P("gift.gold")) } } } };

            // The town's guide (a button its UX layer, town_dialog, adds): a tip, then the name input; a name given, the Guild Hall
            // greets the player in a scripted dialog, and its OK leaves a mini tip and runs the welcome gift, whose claim unlocks
            // the achievement "Town visitor" (its toaster).
            data.RPGSimCommands["change_name"] = new ProtoCommand { Name = "change_name", Effects = new List<Effect> { new SetPlayerNameEffect { Name = P("name") },
                new AddEffect { Value = P("player.profile"), Amount = L(1L) } } }; // the player's profile changes
            var achievement = new ProtoAchievement { Name = "town_visitor", ProtoID = 4200, Params = new Dictionary<string, Expression> { { "title", L("Town visitor") } },
                Values = AchievementValues("town_visitor", "Town visitor", "Claim the Guild Hall's welcome gift.", 10L, F("less_than", P("player.welcome_gift_unclaimed"), L(1L))) };
            data.ProtoSimObjects[achievement.ProtoID] = achievement;
            // The Guild Hall's welcome gift, an anonymous action run by its ID: 5 gold once, and a queued rest that gives 10
            // stamina a second later.
            player.Values.Values["welcome_gift_unclaimed"] = new ProtoIntValue { Name = "welcome_gift_unclaimed", Value = L(1L) };
            data.AnonymousSimActions = data.AnonymousSimActions ?? new Dictionary<int, ProtoCommand>();
            data.AnonymousSimActions[4400] = new ProtoCommand { Name = "welcome_gift",
                Costs = new List<Cost> { new Cost { Resource = P("player.welcome_gift_unclaimed"), Amount = L(1L) } },
                Effects = new List<Effect> { GrantGold(L(5L)), UnlockAchievement(achievement.ProtoID, 10L), new PerformActionEffect { In = L(1), Action = F("proto.get_by_id", L(4401)) } } };
            data.ProtoSimObjects[4401] = new ProtoAction { Name = "rest", ProtoID = 4401,
                Costs = new List<Cost> { new Cost { Resource = P("player.stamina"), Amount = L(-10L) } } };
            data.Dialogs = data.Dialogs ?? new Dictionary<string, ProtoDialog>();
            data.Dialogs["guild_hall_welcome"] = new ProtoDialog { Name = "guild_hall_welcome",
                Controls = new ProtoControl.ProtoControlList { Controls = new List<ProtoControl> {
                    new ProtoLabel { Name = "Greeting", Text = L("Welcome to the Guild Hall!") },
                    new ProtoButton { Name = "OkButton", Text = L("OK"), ClickEffects = new List<Effect> { new PopDialogEffect(), new SimActionEffect { ID = 4400 },
                        new PopupEffect { ID = L("shop_tip"), Text = L("Gold buys stamina in the shop."), Mini = L(true), ClickToClose = L(true) } } } } } };
            // A scheduled event the stand-in's schedule names: the town fetches the schedule when it shows; while the festival
            // runs, the player holds a festival token, and a local notification is set for an hour before its end.
            player.Values.Values["festival_tokens"] = new ProtoIntValue { Name = "festival_tokens", Value = L(0L) };
            data.ScheduledEvents = data.ScheduledEvents ?? new Dictionary<string, ProtoScheduledEvent>();
            data.ScheduledEvents["gold_festival"] = new ProtoScheduledEvent { Name = "gold_festival", ProtoID = 4500, DisplayName = new LocalizedString("Gold festival"),
                Duration = System.TimeSpan.FromHours(48), Effects = new Dictionary<string, ProtoEffect> {
                    { "start", new ProtoEffect { Effects = new List<Effect> {
                        new PerformActionEffect { Action = L(new ProtoAction { Costs = new List<Cost> { new Cost { Resource = P("player.festival_tokens"), Amount = L(-1L) } } }) },
                        new ScheduleNotificationEffect { Key = "gold_festival_end", Message = L(new LocalizedString("The gold festival ends in an hour!")),
                            At = F("add", P("params.start_time"), L(System.TimeSpan.FromHours(47))) } } } },
                    { "end", new ProtoEffect { Effects = new List<Effect> {
                        new PerformActionEffect { Action = L(new ProtoAction { Costs = new List<Cost> { new Cost { Resource = P("player.festival_tokens"), Amount = L(1L) } } }) } } } } } };
            // The town well, a shared collection (schema 4600, key "town_well") that holds every player's coins: the Well button
            // sends the command toss_coin, which pays a gold and publishes "toss_coin", which the player's well (a child sim object
            // holding the collection) answers by running the operation toss_coin (4601) on the server's record; a second later the
            // action queued on the well shows the coins the reply left.
            var wellValues = new ProtoValueCollection { Name = "town_well", SharedKey = L("town_well"), SharedSchemaID = 4600,
                SharedLifetime = L(System.TimeSpan.FromSeconds(30)), Values = Values(new ProtoIntValue { Name = "coins", Value = L(0L) }).Values };
            data.SharedValueCollections = data.SharedValueCollections ?? new ProtoValueCollectionsByID();
            data.SharedValueCollections[wellValues.SharedSchemaID] = wellValues;
            var toss = new ProtoSharedValueOperation { ID = 4601, Name = "toss_coin", Lock = new Dictionary<string, Expression> { { "well", P("well") } },
                Effects = new List<Effect> { new AddEffect { Value = P("well.coins"), Amount = L(1L) } } };
            var well = new ProtoSimObject { Name = "town_well", ProtoID = 4602, Values = wellValues, EventHandlers = new ProtoActionHandlers { DefaultScope = P("global"),
                EventHandlers = new Dictionary<string, ProtoActionHandler> { { "toss_coin", new ProtoActionHandler {
                    Effects = new List<Effect> { new ModifySharedValuesEffect { Operation = toss, Params = new Dictionary<string, Expression> { { "well", P("this.values") } } },
                        new PerformActionEffect { In = L(1), Target = P("this"), Action = F("proto_data.get_by_id", L(4603)) } } } } } } };
            data.RPGSimCommands["toss_coin"] = new ProtoCommand { Name = "toss_coin", Costs = new List<Cost> { new Cost { Resource = P("player.gold"), Amount = L(1L) } },
                Effects = new List<Effect> { new EventEffect { EventName = L("toss_coin"), GlobalScope = true, Dispatcher = P("sim") } } };
            data.ProtoSimObjects[4603] = new ProtoAction { Name = "show_well", ProtoID = 4603, Effects = new List<Effect> {
                new PopupEffect { ID = L("town_well"), Title = L("The town well"), Text = F("add", L("Coins in the well: "), P("this.values.coins")) } } };
            data.ProtoSimObjects[well.ProtoID] = well;
            player.Children = player.Children ?? new Dictionary<string, ProtoSimObject.ProtoChildList>();
            player.Children["well"] = new ProtoSimObject.ProtoChildList { Children = new List<ProtoSimObject> { well } };
            data.Dialogs["town_dialog"] = new ProtoDialog { Name = "town_dialog",
                Show = new ProtoEffect { Effects = new List<Effect> { new FetchSessionDataEffect { Keys = new Dictionary<string, Expression> { { "scheduled_events", L(true) } } } } },
                Controls = new ProtoControl.ProtoControlList { Controls = new List<ProtoControl> {
                new ProtoButton { Name = "GuideButton", Text = L("Guide"), ClickEffects = new List<Effect> {
                    new PopupEffect { ID = L("town_tip"), Title = L("Welcome to town"), Text = L("Tap Shop to spend your gold and Mail to read your messages."),
                        Effects = new List<Effect> { new EnterNameEffect { Message = L("What is your name?"),
                            AcceptEffects = new List<Effect> { new DialogEffect { Dialog = L("guild_hall_welcome") } } } } } } },
                new ProtoButton { Name = "WellButton", Text = L("Town well"), ClickEffects = new List<Effect> {
                    new SimCommandEffect { Name = L("toss_coin") } } } } } };

            foreach (var text in new Dictionary<string, string> {
                { "shop_watch_ad", "Watch ad" }, { "money", "Buy" },
                { "shop_insufficient_resource", "Not enough {0}." }, { "shop_insufficient_resource_title", "Not enough" },
                { "default_cost_message", "You cannot afford this." }, { "you_are_good", "Limit reached" }, { "item_limit_hit", "You cannot buy more of this item." },
                { "claim", "Claim" }, { "daily_rewards", "Daily rewards" }, { "daily_reward_day", "Day {0}" }, { "gold", "gold" },
                { "campaign", "Campaign" }, { "button_ok", "OK" }, { "tutorial_popup_existing_account_button", "I have an account" }, { "mail_empty", "No messages" }, { "mail_unread", "Unread: {0}" }, { "system_msg_sender", "The Guild Hall" },
                { "welcome_mail_subject", "Welcome!" }, { "welcome_mail_body", "A gift to start your adventure." },
                { "tournament_rewards_err_subject", "Tournament rewards" }, { "tournament_rewards_err_body", "Your guild's tournament loot." },
            })
                data.Strings[text.Key] = new LocalizedString(text.Value);
        }
    }
}
