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
        }
    }
}
