// The title at the start, and the town's own content beyond it: the player values its buttons read, and the strings of the screens and messages it opens.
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
        static partial void Screens(RPGData data)
        {
            var player = (ProtoPlayer)data.ProtoSimObjects[1];
            // The title: shown (tap to play) as the player's UX is made at the start; a tap on it (title_tapped) hides it and opens the town.
            player.UX.CreateEffect = new ProtoEffect { Effects = new List<Effect> { new ShowTitleDialogEffect { TapToPlay = L(true) } } };
            player.UX.EventHandlers = new ProtoEffectHandlers { DefaultScope = P("global"), EventHandlers = new Dictionary<string, ProtoEffectHandler> {
                { "title_tapped", new ProtoEffectHandler { Effects = new List<Effect> { new ShowTitleDialogEffect { HideAndUnload = true }, new DialogEffect { Dialog = L("town_dialog") } } } } } };
            // No event messages of the day in this data: the town hides its events button.
            player.Values.Values["event_motds_available"] = new ProtoValueCollection { Name = "event_motds_available",
                Values = Values(new ProtoBoolValue { Name = "active", Value = new LiteralExpression(false) }).Values };
            foreach (var pair in new[] {
                new[] { "town", "Shop" }, new[] { "guilds", "Guilds" }, new[] { "guild_not_in", "No guild" },
                new[] { "guild_not_in_message", "You are not in a guild yet. Search for one to join, or create your own." },
                new[] { "guild_search", "Search" }, new[] { "guild_create", "Create" },
                new[] { "guild_create_message", "Found a guild of your own and invite your friends." },
                new[] { "crafting_locked", "Crafting opens later in the campaign." },
                new[] { "world_map", "Campaign" }, new[] { "slots", "Slots" }, new[] { "daily_rewards", "Daily rewards" }, new[] { "claim", "Claim" },
                new[] { "mail", "Mail" }, new[] { "social", "Friends" }, new[] { "quests", "Quests" }, new[] { "tower", "Tower" },
                new[] { "town_aether", "Aether store" },
                new[] { "dialog_profile_request_title", "Profile" }, new[] { "dialog_profile_request_updating", "Updating..." },
                new[] { "error", "Error" }, new[] { "generic_error_login", "Could not reach the game server. Check the connection and start again." } })
                data.Strings[pair[0]] = new LocalizedString(pair[1]);

            // Specials: one timed offer (ProtoIDs 5100-5199), an ability the player starts with whose add gives it two hours;
            // the town lists the player's offers (its abilities) under Specials, with their count and the time left, marks them
            // viewed (mark_offers_as_viewed, counted), and a tap on one shows it (display_offer): OK opens the shop.
            var offer = new ProtoAbility { Name = "weekend_bundle", ProtoID = 5100,
                UX = new ProtoUX { Name = "weekend_bundle", FriendlyName = new LocalizedString("Weekend bundle"),
                    Description = new LocalizedString("Stamina at a weekend price, for two hours only.") },
                Add = new ProtoAction { Effects = new List<Effect> { new AddEffect { Value = P("this.remaining_time"), Amount = L(System.TimeSpan.FromHours(2)) } } } };
            player.Abilities = player.Abilities ?? new List<ProtoAbility>();
            player.Abilities.Add(offer);
            player.UX.Values.Values["determine_town_visible_offers"] = new ProtoFunc { Name = "determine_town_visible_offers", Exp = P("player.abilities") };
            player.Values.Values["offers_viewed"] = new ProtoIntValue { Name = "offers_viewed", Value = L(0L) };
            player.Values.Values["has_offer_been_viewed_pending"] = new ProtoFunc { Name = "has_offer_been_viewed_pending",
                Exp = F("less_than", L(0L), P("player.offers_viewed")), Args = new Dictionary<string, Expression> { { "offer", null } } };
            data.RPGSimCommands["mark_offers_as_viewed"] = new ProtoCommand { Name = "mark_offers_as_viewed",
                Costs = new List<Cost> { new Cost { Resource = P("player.offers_viewed"), Amount = L(-1L) } } };
            player.UX.Effects = player.UX.Effects ?? new Dictionary<string, ProtoEffect>();
            player.UX.Effects["display_offer"] = new ProtoEffect { Effects = new List<Effect> { new PopupEffect { ID = L("offer"),
                Title = P("offer.ux.friendly_name"), Text = P("offer.ux.description"), Effects = new List<Effect> { new OpenShopDialogEffect { Shop = L("town") } } } } };

            // Toasts (the data's controls the token_toaster effect shows for a while): a hero's token, and an achievement's.
            data.Controls = data.Controls ?? new Dictionary<string, ProtoControl>();
            data.Controls["token_toaster"] = new ProtoWidget { Prefab = L("UI/Prefabs/TokenToaster"), Params = new Dictionary<string, Expression> { { "rpg_char", P("rpg_char") } } };
            data.Controls["achievement_toaster"] = new ProtoWidget { Prefab = L("UI/Prefabs/AchievementToaster"),
                Params = new Dictionary<string, Expression> { { "achievement", P("achievement") }, { "message", L("Achievement unlocked") } } };
            // A hero the player gains (a hero child added) shows its token.
            player.ChildAdded = new ProtoEffect { Effects = new List<Effect> { new IfEffect { Branches = new List<IfEffect.Branch> { new IfEffect.Branch {
                Test = F("equal_to", P("child.class_name"), L("RPGCharacter")), Effects = new List<Effect> { new TokenToasterEffect { Character = P("child") } } } } } } };
            // An achievement is unlocked by the action 5200 (its param achievement): its points are the player's, its date is kept
            // (by its name, in achievement_dates), the player's profile changes, and its toaster shows.
            player.Values.Values["achievement_points"] = new ProtoIntValue { Name = "achievement_points", Value = L(0L) };
            player.Values.Values["achievement_dates"] = new ProtoVarValue { Name = "achievement_dates", Value = L(null) };
            data.ProtoSimObjects[5200] = new ProtoAction { Name = "unlock_achievement", ProtoID = 5200,
                Costs = new List<Cost> { new Cost { Resource = P("player.achievement_points"), Amount = F("neg", P("points")) } },
                Effects = new List<Effect> { new AddEffect { Value = P("player.achievement_dates"), Amount = new MapExpression(new Dictionary<Expression, Expression> { { P("achievement.name"), P("now") } }) },
                    new AddEffect { Value = P("player.profile"), Amount = L(1L) }, new TokenToasterEffect { Control = L("achievement_toaster") } } };
        }

        // Unlocks the achievement id_, worth points_ (run by the action that earns it).
        static Effect UnlockAchievement(int id_, long points_)
        {
            return new PerformActionEffect { Action = F("proto.get_by_id", L(5200)),
                Params = new Dictionary<string, Expression> { { "achievement", F("proto.get_by_id", L(id_)) }, { "points", L(points_) } } };
        }

        // An achievement's card values (its title, objective, points, its progress from done_, a script over the player, and the
        // date the player's unlock of the achievement name_ kept).
        static ProtoValueCollection AchievementValues(string name_, string title_, string objective_, long points_, Expression done_)
        {
            return Values(new ProtoFunc { Name = "title_string", Exp = L(title_) }, new ProtoFunc { Name = "objective_string", Exp = L(objective_) },
                new ProtoFunc { Name = "satisfied_date", Exp = P("player.achievement_dates." + name_) },
                new ProtoFunc { Name = "achievement_points", Exp = L(points_) }, new ProtoFunc { Name = "display_image", Exp = L("") },
                new ProtoFunc { Name = "display_proto", Exp = L(null) }, new ProtoFunc { Name = "progress_percentage", Exp = F("if", done_, L(1f), L(0f)) },
                new ProtoFunc { Name = "progress_string", Exp = F("if", done_, L("1/1"), L("0/1")) });
        }
    }
}
