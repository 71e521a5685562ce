// Guilds, friends, profiles and chat: the guild_create command and its cost in gold, the gold pack that sells gold
// for gems (the mini shop when short), the guild's base values and bonus abilities, the player's titles, chat on, and the
// strings these screens show. ProtoIDs 1000-1999.
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;

namespace EVVONEX.Tools
{
    public static partial class ProtoDataGen
    {
        /// <summary>
        /// Builds the UX record for the guild's abilities and titles. Unlike UX in the heroes'
        /// area, a null description falls back to the display text, so every record made here has a
        /// description.
        /// </summary>
        static ProtoUX GuildUX(string name, string text, string description = null)
        {
            // GuildUX("x", "Hero") gives Hero as both FriendlyName and Description. Each call
            // makes new LocalizedString objects, so no two records share them.
            return new ProtoUX { Name = name, FriendlyName = new LocalizedString(text), Description = new LocalizedString(description ?? text) };
        }

        /// <summary>
        /// Fills the guild, friend, profile and chat data into the shared RPGData. It needs the
        /// player already at ProtoID 1 and the guild_cup tournament already present, and several
        /// later steps read what earlier steps in this method registered.
        /// </summary>
        static partial void Guilds(RPGData data)
        {
            // The cast expects the ProtoPlayer to be registered under key 1 before this runs.
            // Every player value below is written into this one object.
            var player = (ProtoPlayer)data.ProtoSimObjects[1];
            // Gold pays for the guild; the gold pack sells 100 gold for 10 gems, in the mini shop beside the ad's gold.
            var goldPack = new ProtoShopItem { Name = "gold_pack", ProtoID = 1001, FriendlyNameDirect = new LocalizedString("Gold pack"),
                PurchaseAction = new ProtoAction { Costs = new List<Cost> { new Cost { Resource = new PropertyExpression("player.gems"), Amount = new LiteralExpression(10L) } },
                    Effects = new List<Effect> { GrantGold(new LiteralExpression(100L)) } } };
            // Registered under its ProtoID so lookups by 1001 find it; any proto already at 1001
            // is replaced.
            data.ProtoSimObjects[goldPack.ProtoID] = goldPack;
            // The player's gold value must already exist. The cast gives access to its Params,
            // where the mini shop list goes.
            var gold = (ProtoValue)player.Values.Values["gold"];
            // The pack comes first in the list. The second entry is a proto.get_by_id call that is
            // evaluated when the expression runs, not here.
            gold.Params["shop_items"] = new ArrayExpression(L(goldPack), F("proto.get_by_id", L(4003))); // 4003: the shop's ad gold
            // The starting 30 gems buy three packs (3 × 10 gems), which is 300 gold and enough for
            // two guild_create costs of 150.
            player.Values.Values["gems"] = new ProtoIntValue { Name = "gems", FriendlyName = new LocalizedString("Gems"), Value = new LiteralExpression(30L), Icon = "gem" };
            // The 150-gold cost is more than one pack gives, so a player with no gold needs two
            // packs (20 gems, 200 gold) to found a guild. The command's Effects are set further
            // down, after the Founder title exists.
            data.RPGSimCommands["guild_create"] = new ProtoCommand { Name = "guild_create",
                Costs = new List<Cost> { new Cost { Resource = new PropertyExpression("player.gold"), Amount = new LiteralExpression(150L) } } };

            // The guild: its values read from the server's record, 30 members at most; the bonus ability the summary shows.
            data.Guilds = data.Guilds ?? new Dictionary<string, ProtoGuild>();
            // Name and guild_id read guild.external_values at run time. Capacity, is_full and both
            // crown counts are fixed literals, so is_full stays false however many members join.
            data.Guilds["guild_base"] = new ProtoGuild { Name = "guild_base", Values = Values(
                new ProtoFunc { Name = "name", Exp = new PropertyExpression("guild.external_values.name") },
                new ProtoFunc { Name = "guild_id", Exp = new PropertyExpression("guild.external_values.gid") },
                new ProtoFunc { Name = "guild_capacity", Exp = new LiteralExpression(30) }, new ProtoFunc { Name = "guild_is_full", Exp = new LiteralExpression(false) },
                new ProtoFunc { Name = "guild_summary_crowns", Exp = new LiteralExpression(0) }, new ProtoFunc { Name = "guild_roster_entry_crowns", Exp = new LiteralExpression(0) }) };
            // Crowns: won with trophies in PvP (the Dungeons area's pvp_trophies); the stand-in reads them from the player's game.
            // The campaign's runs cleared (the profile's campaign progress), counted by the Dungeons area's complete_dungeon.
            player.Values.Values["dungeons_cleared"] = new ProtoIntValue { Name = "dungeons_cleared", Value = L(0L) };
            // Crowns start at zero; inventory_currency below lists them after gold and gems.
            player.Values.Values["crowns"] = new ProtoIntValue { Name = "crowns", FriendlyName = new LocalizedString("Crowns"), Value = L(0L), Icon = "crown" };
            // The guild's errors by the server's (or the client check's) key; any other gets the generic message.
            var errors = new List<ProtoServerError>();
            // Each tuple becomes one error matched by a single server key, and its title and body
            // are the texts for that key.
            foreach (var (key, title, body) in new[] { ("name_empty", "No name", "Give the guild a name."),
                ("name_too_long", "Name too long", "A guild name has at most 25 letters."), ("invalid_player", "No such player", "No player has that name."),
                ("already_member", "Already a member", "That player is already in the guild."), ("notfound", "Not found", "The guild or player is gone.") })
                errors.Add(new ProtoServerError { ServerKeys = new TagCollection { key }, Title = new LocalizedString(title), Body = new LocalizedString(body) });
            // Assigning replaces any earlier ServerErrors of guild_base. The five errors hang as
            // children of one parent named guild_errors.
            data.Guilds["guild_base"].ServerErrors = new ProtoServerError { Name = "guild_errors", ChildErrors = errors };
            // Abilities is created only when absent, so entries set elsewhere are kept and only
            // these two names are overwritten.
            data.Abilities = data.Abilities ?? new Dictionary<string, ProtoAbility>();
            // The abilities are keyed by name in data.Abilities only. Unlike the titles and the
            // gold pack, they are not registered in ProtoSimObjects.
            data.Abilities["thunder_shout_1"] = new ProtoAbility { Name = "thunder_shout_1", ProtoID = 1010,
                UX = GuildUX("thunder_shout_1", "Thunder Shout", "The guild's heroes strike harder.") };
            // The second rank keeps the base name with a _2 suffix and takes the next ProtoID,
            // 1011.
            data.Abilities["thunder_shout_2"] = new ProtoAbility { Name = "thunder_shout_2", ProtoID = 1011,
                UX = GuildUX("thunder_shout_2", "Thunder Shout II", "The guild's heroes strike harder still.") };
            // One leaderboard: the players ranked by their PvP trophies (the stand-in ranks the value the board names).
            data.Leaderboards = data.Leaderboards ?? new Dictionary<string, ProtoLeaderboard>();
            // Only the board's name and texts are set here.
            data.Leaderboards["trophies"] = new ProtoLeaderboard { Name = "trophies", Title = new LocalizedString("PvP trophies"),
                Description = new LocalizedString("The players with the most trophies.") };
            // The guild cup: a scheduled event (Schedule.json) whose group scoreboard counts each guild member's crowns; while it
            // runs the player's "events" holds it by name, and get_event finds the running event of a name there. At its end the
            // stand-in ranks the guilds by their crowns and mails each member the guild_cup's loot for its place.
            player.Values.Values["events"] = new ProtoVarValue { Name = "events", Value = new MapExpression(new Dictionary<Expression, Expression>()) };
            // This board is never put in data.Leaderboards. It exists only as the group_board's
            // GroupLeaderboard, so the guilds' crown ranking lives inside the event.
            var crownBoard = new ProtoLeaderboard { Name = "guild_crowns", Title = new LocalizedString("Crowns") };
            // Created only when absent, so scheduled events from other areas remain and are
            // covered by get_event below.
            data.ScheduledEvents = data.ScheduledEvents ?? new Dictionary<string, ProtoScheduledEvent>();
            // The event runs for 24 hours. Its start effect adds an entry to player.events keyed
            // guild_crown_scoreboard that holds the event, and its end effect adds the same key
            // with a null value.
            data.ScheduledEvents["guild_crown_scoreboard"] = new ProtoScheduledEvent { Name = "guild_crown_scoreboard", ProtoID = 1030,
                DisplayName = new LocalizedString("Guild Cup"), Duration = System.TimeSpan.FromHours(24),
                Scoreboards = new Dictionary<string, ProtoScoreboard> { { "group_board", new ProtoScoreboard { Name = "group_board", GroupLeaderboard = crownBoard } } },
                Effects = new Dictionary<string, ProtoEffect> {
                    { "start", new ProtoEffect { Effects = new List<Effect> { new AddEffect { Value = P("player.events"),
                        Amount = new MapExpression(new Dictionary<Expression, Expression> { { L("guild_crown_scoreboard"), P("event") } }) } } } },
                    { "end", new ProtoEffect { Effects = new List<Effect> { new AddEffect { Value = P("player.events"),
                        Amount = new MapExpression(new Dictionary<Expression, Expression> { { L("guild_crown_scoreboard"), L(null) } }) } } } } } };
            // The chain starts at null, so a name that matches no event falls through every test
            // and yields null.
            Expression running = L(null);
            // The chain covers only the events in data.ScheduledEvents when this loop runs; an
            // event added afterwards is not found. Each pass wraps the previous chain, so the last
            // key is tested first, which cannot change the result while keys are unique.
            foreach (var name in data.ScheduledEvents.Keys)
                running = F("if", F("equal_to", P("name"), L(name)), new OptionalExpression(new PropertyExpression(name, P("player.events"))), running);
            // The name argument has no default value. For example,
            // get_event("guild_crown_scoreboard") reads the entry of that key in player.events
            // through an OptionalExpression.
            data.GlobalFunctions.Values["get_event"] = new ProtoFunc { Name = "get_event", Exp = running, Args = new Dictionary<string, Expression> { { "name", null } } };
            // guild_cup must already be in PvpGuildTournaments; only its position reward is set
            // here.
            var cup = data.PvpGuildTournaments["guild_cup"];
            // Rank 1 yields a one-item list granting 60 gold, and any other rank (2, 3, …) yields
            // 40 gold.
            cup.GetPositionRewardFunc = new ProtoFunc { Name = "get_position_reward", Args = new Dictionary<string, Expression> { { "rank", null } },
                Exp = F("if", F("equal_to", P("rank"), L(1L)), L(new List<object> { new Dictionary<string, object> { { "gold", 60L } } }),
                    L(new List<object> { new Dictionary<string, object> { { "gold", 40L } } })) };

            // Time since a moment (an invite's): days, hours and minutes, or days only.
            data.GlobalFunctions.Values["elapsed_string"] = new ProtoFunc { Name = "elapsed_string", Args = new Dictionary<string, Expression> { { "elapsed", null } },
                Exp = new LocalizedStringExpression(new LocalizedString("{0:%d}d {0:%h}h {0:%m}m ago"), new PropertyExpression("elapsed")) };
            // When elapsed is a TimeSpan, the .NET specifiers %d, %h and %m give its days, hours
            // and minutes. A span of 1 day 2 h 5 min gives "1d 2h 5m ago" from elapsed_string but
            // "1 days ago" here, because hours and minutes are dropped.
            data.GlobalFunctions.Values["elapsed_string_course"] = new ProtoFunc { Name = "elapsed_string_course", Args = new Dictionary<string, Expression> { { "elapsed", null } },
                Exp = new LocalizedStringExpression(new LocalizedString("{0:%d} days ago"), new PropertyExpression("elapsed")) };

            // The player's ranks: the experience each ends at (the profile's rank and bar).
            data.PlayerRanks = new List<ProtoRank>();
            // The list is replaced rather than merged, so any ranks set earlier are dropped. Index
            // and name come from the count before each add: 100 XP gives index 0 and rank_1, 250
            // gives 1 and rank_2, 500 gives 2 and rank_3.
            foreach (var xp in new[] { 100, 250, 500 })
                data.PlayerRanks.Add(new ProtoRank { Index = data.PlayerRanks.Count, Name = "rank_" + (data.PlayerRanks.Count + 1), RankXp = (FixedPointNumber)xp });

            // The town's data-driven controls: a button that binds the guest account to a social account (Rave).
            data.Dialogs = data.Dialogs ?? new Dictionary<string, ProtoDialog>();
            // Reuses town_dialog if another area already made it, so that dialog keeps its
            // existing controls.
            if (!data.Dialogs.TryGetValue("town_dialog", out var town))
                data.Dialogs["town_dialog"] = town = new ProtoDialog { Name = "town_dialog" };
            // Controls is created only when absent. Add appends, so controls already on the dialog
            // stay ahead of the new button.
            town.Controls = town.Controls ?? new ProtoControl.ProtoControlList { Controls = new List<ProtoControl>() };
            town.Controls.Controls.Add(new ProtoButton { Name = "LinkAccountButton", Text = new LiteralExpression(new LocalizedString("Link account")),
                ClickEffects = new List<Effect> { new ShowRaveEffect() } });

            // Titles the player has unlocked; chat on.
            var hero = new ProtoSimObject { Name = "title_hero", ProtoID = 1020, UX = GuildUX("title_hero", "Hero", "Won a first battle.") };
            // Titles take the adjacent ProtoIDs 1020 and 1021, and the bit mapping below depends
            // on that spacing.
            var founder = new ProtoSimObject { Name = "title_founder", ProtoID = 1021, UX = GuildUX("title_founder", "Founder", "Founded a guild.") };
            // Registering the titles lets proto.get_by_id resolve a title_proto_id in
            // set_active_title.
            data.ProtoSimObjects[hero.ProtoID] = hero;
            data.ProtoSimObjects[founder.ProtoID] = founder;
            // The bit mapping subtracts Hero's ProtoID from each title's: Hero gets 1020 − 1020 =
            // bit 0, and Founder gets 1021 − 1020 = bit 1.
            player.Values.Values["unlocked_titles"] = new ProtoBitfieldSet { Name = "unlocked_titles", Protos = new LiteralExpression(new List<object> { hero, founder }),
                BitIndexMapping = F("sub", P("_.proto_id"), L(hero.ProtoID)) }; // a title's bit: its place among the titles
            ((ProtoBitfieldSet)player.Values.Values["unlocked_titles"]).Deserialize(0, "_maxIndex", 2); // bits for the two titles (set only as loaded)
            // Founding a guild unlocks the Founder title; choosing a title (or none) makes it the active one.
            data.RPGSimCommands["guild_create"].Effects = new List<Effect> { new AddEffect { Value = P("player.unlocked_titles"), Amount = L(founder) } };
            // The capacity is a fixed literal of 50, and nothing in this file raises it.
            player.Values.Values["total_friend_capacity"] = new ProtoIntValue { Name = "total_friend_capacity", Value = new LiteralExpression(50L) };
            // The profile: bumped when it changes (a name, an achievement, a title); every achievement of the data listed; no title active at first; choosing one is kept by the server.
            player.Values.Values["profile"] = new ProtoIntValue { Name = "profile", Value = new LiteralExpression(0L) };
            // No title is active at the start; set_active_title writes this value.
            player.Values.Values["active_title"] = new ProtoVarValue { Name = "active_title", Value = new LiteralExpression(null) };
            // Built from the ProtoAchievement objects already in ProtoSimObjects when this line
            // runs, so achievements registered later are absent. Each value is a proto.get_by_id
            // call evaluated at run time. ToDictionary throws if two achievements share a ProtoID.
            data.GlobalFunctions.Values["get_all_achievements"] = new ProtoFunc { Name = "get_all_achievements", Exp = new MapExpression(System.Linq.Enumerable.ToDictionary(System.Linq.Enumerable.OfType<ProtoAchievement>(data.ProtoSimObjects.Values), a => L(a.ProtoID), a => F("proto.get_by_id", L(a.ProtoID)))) }; // every achievement of the data, by ProtoID
            // A null title_proto_id clears the active title, and any other ID is looked up with
            // proto.get_by_id. Either way the second effect adds 1 to player.profile (0 → 1 on the
            // first choice), so choosing no title also bumps the profile.
            data.RPGSimCommands["set_active_title"] = new ProtoCommand { Name = "set_active_title", Effects = new List<Effect> { new AddEffect { Value = P("player.active_title"),
                Amount = F("if", F("equal_to", P("title_proto_id"), L(null)), L(null), F("proto.get_by_id", P("title_proto_id"))) },
                new AddEffect { Value = P("player.profile"), Amount = new LiteralExpression(1L) } } }; // the player's profile changes
            // The profile's Currencies tab: the player's currencies.
            player.Values.Values["inventory_currency"] = new ProtoFunc { Name = "inventory_currency", Exp = new ArrayExpression(P("player.gold"), P("player.gems"), P("player.crowns")) };
            // Chat starts on as a literal true.
            player.Values.Values["chat_enabled"] = new ProtoBoolValue { Name = "chat_enabled", Value = new LiteralExpression(true) };

            // Each pair overwrites any string with the same key. ability_level is also set in the
            // heroes' area with the same text, and whichever area runs last wins. In
            // guild_invite_mail_body, {0} is the guild and {1} the inviter, in the reverse of
            // reading order.
            foreach (var pair in new Dictionary<string, string> {
                { "guild_create_with_price", "Create for {0}" }, { "guild_error_creating", "The guild could not be created." },
                { "guild_request_title", "Guild" }, { "guild_request_updating", "Updating..." }, { "guild_dialog_default_name", "New guild" },
                { "guild_rename_initial", "Name your guild" }, { "guild_update", "Save" }, { "guild_summary", "Summary" }, { "guild_roster", "Roster" }, { "guild_pending", "Pending" },
                { "guild_sort_by", "Sort: {0}" }, { "guild_sort_rank", "Rank" }, { "guild_sort_name", "Name" }, { "guild_sort_level", "Level" }, { "guild_sort_active", "Active" },
                { "guild_sort_crowns", "Crowns" }, { "guild_sort_trophies", "Trophies" }, { "guild_sort_power", "Power" }, { "guild_roster_membership", "Members {0}/{1}" },
                { "guild_rank_guildleader", "Leader" }, { "guild_rank_officer", "Officer" }, { "guild_rank_member", "Member" }, { "guild_rank_nonmember", "" },
                { "guild_invite", "Invite" }, { "guild_invite_input_message", "Name of the player to invite" }, { "invite_sent", "Invite sent" },
                { "guild_invited_by", "Invited by {0}" }, { "guild_invite_cancel", "The invite of {0} is cancelled" }, { "guild_kick_confirm", "{0} is no longer in the guild" },
                { "guild_apply", "Join" }, { "guild_closed", "Closed" }, { "guild_maxed", "Full" }, { "guild_no_pending", "No invites pending" },
                { "send_message_title", "Mail" }, { "send_message_to", "To: {0}" }, { "send_message_input_subject", "Subject" }, { "send_message_input_message", "Message" },
                { "send_message_sent", "Mail sent" }, { "send", "Send" }, { "cancel", "Cancel" }, { "ok", "OK" }, { "error", "Error" },
                { "guild_mail", "Mail the guild" }, { "guild_invite_mail_title", "Invite to {0}" }, { "guild_invite_mail_body", "{1} invites you to {0}." },
                { "guild_kick_mail_title", "Removed from {0}" }, { "guild_kick_mail_body", "You are no longer in {0}." },
                { "friends", "Friends" }, { "friend_invite", "Invite a friend" }, { "friend_invite_input", "Name or ID of the player" },
                { "friend_invalid_title", "Can't invite" }, { "friend_invalid_noid", "No such player." }, { "friend_invalid_pending", "An invite is already pending." },
                { "friend_invalid_other", "Already your friend." }, { "friend_invalid_self", "That is you." }, { "friend_invalid_capacity", "Your friend list is full." },
                { "dialog_friends_already_invited", "Invited" }, { "remove_friend_button", "Remove friend" }, { "add_friend_button", "Add friend" },
                { "dialog_profile_request_title", "Profile" }, { "dialog_profile_request", "Loading the profile..." },
                { "dialog_profile_request_error_title", "Profile" }, { "dialog_profile_request_error", "The profile could not be loaded." },
                { "profile", "Profile" }, { "currency", "Currency" }, { "options", "Options" }, { "title_select", "Choose a title" }, { "no_title", "No title" },
                { "chat_send", "Say" }, { "time_since_never", "never" }, { "guild_error_generic", "Something went wrong. Try again later." }, { "guild_request_invite", "Sending the invite..." },
                { "guild_invite_cancel_title", "Cancel invite" }, { "guild_invite_cancel_message", "Cancel the invite of {0}?" }, { "guild_invite_cancel_no_name", "The invite is cancelled" },
                { "guild_invite_cancel_message_no_name", "Cancel this invite?" }, { "guild_kick_title", "Remove member" }, { "guild_kick_message", "Remove {0} from the guild?" },
                { "guild_invite_social_button", "Invite to guild" }, { "guild_cancel_invite_social_button", "Cancel guild invite" }, { "guild_kick_social_button", "Remove from guild" },
                { "invite_title", "Add friend" }, { "invite_failed", "The invite failed" }, { "friend_remove_title", "Remove friend" }, { "friend_remove_confirm", "Remove this friend?" },
                { "friend_remove_fail", "The friend could not be removed." }, { "friend_remove_fail_cooldown", "You can remove this friend later." }, { "friends_already_at_capacity", "Friend list full" },
                { "no_name", "(no name)" }, { "dialog_profile_request_updating", "Loading..." }, { "dialog_profile_tab_profile", "Profile" }, { "dialog_profile_tab_currency", "Currency" },
                { "dialog_profile_tab_options", "Options" }, { "profile_cant_open_dungeon_title", "Profile" }, { "profile_cant_open_dungeon_text", "Not during a dungeon run." },
                { "ratio_no_space", "{0}/{1}" }, { "rank_number", "Rank {0}" }, { "account_hero_max_level", "Heroes up to level {0}" }, { "ability_level", "Level {0}" },
                { "profile_awards_title", "Awards" }, { "profile_campaign_title", "Campaign" }, { "profile_collection_title", "Collection" }, { "profile_collection_icon_title", "Heroes" },
                { "profile_pvp_title", "PvP" }, { "profile_defenders_title", "Defenders" }, { "profile_vip_title", "VIP" }, { "profile_change_title", "Change title" },
                { "profile_find_guild", "Find a guild" }, { "profile_view_guild", "View guild" }, { "profile_invite_pending", "Invite pending" },
                { "profile_pvp_locked", "PvP is locked" }, { "profile_pvp_not_visited", "Has not played PvP yet" }, { "profile_pvp_remote_locked", "PvP is locked for this player" },
                { "profile_pvp_feature_coming_soon", "Coming soon" }, { "profile_inventory_currencies", "Currencies" }, { "profile_inventory_items", "Items" },
                { "profile_normal_progress_tooltip", "Campaign progress" }, { "profile_boss_points_tooltip", "Boss points" }, { "profile_boss_points_tooltip_desc", "You have {0} boss points." },
                { "profile_other_boss_points_tooltip_desc", "{0} has {1} boss points; you have {2}." }, { "profile_empty_achievement_icon", "No award yet" },
                { "profile_champion_tooltip", "Your champion" }, { "profile_champion_tooltip_desc", "The hero your friends see." }, { "profile_champion_click_no_name", "Choose your name first" },
                { "profile_champion_other_tooltip", "{0}'s champion" }, { "profile_champion_other_tooltip_desc", "The hero this player shares." },
                { "achievement_completed_date", "Completed on {0}" }, { "achievement_completed", "Completed" },
                { "achievement_your_completed_date", "You completed it on {0}" }, { "achievement_your_completed", "You completed it" },
                { "friend_invite_mail_subject", "Friend invite" }, { "friend_invite_mail_body", "{0} would like to be your friend." },
                { "friend_accepted_mail_subject", "Friend invite accepted" }, { "friend_accepted_mail_body", "{0} is now your friend." },
                { "guild_default_name", "Guild {0}" }, { "generic_error_friends", "The friend request failed. Try again later." },
                { "generic_error_mail", "The mail could not be sent. Try again later." },
                { "achievement_incomplete", "Not completed" }, { "achievement_your_completed_title", "Completed" }, { "achievement_your_progress_title", "Your progress" }, { "achievements_points", "{0} points" },
                { "my_dungeon_locked", "Dungeon locked" }, { "my_dungeon_locked_desc", "This player's dungeon is locked." }, { "my_dungeon_not_visited_desc", "This player has no dungeon yet." },
                { "tournament_player_invalid_title", "Player" }, { "tournament_player_invalid_desc", "This player can't be shown." },
                { "title_select_window_title", "Titles" }, { "title_select_no_title_name", "No title" }, { "title_select_no_title_desc", "Show no title." },
                { "title_select_none_available_desc", "No title unlocked yet." },
                { "rankings", "Leaders" }, { "leaderboard_row", "{0}. {1}: {2}" } })
                data.Strings[pair.Key] = new LocalizedString(pair.Value);
        }
    }
}
