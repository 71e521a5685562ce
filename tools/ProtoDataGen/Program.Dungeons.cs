// The campaign's dungeons (rooms, random tables, encounters), the heroes and enemies a run needs with
// their abilities, the player's own dungeon, the PvP opponents and leagues, and the strings these screens show.
// ProtoIDs 3000-3999.
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.RPG.Generated;

namespace EVVONEX.Tools
{
    public static partial class ProtoDataGen
    {
        static partial void Dungeons(RPGData data) { DungeonArea.Build(data); }

        // This area's helpers, apart from the other areas' of the same names.
        static class DungeonArea
        {
            static Expression Text(string text_) => new LocalizedStringExpression(new LocalizedString(text_));

            // A twin's proto: its shown name and, for what is drawn, its model.
            static ProtoUX Twin(string name_, string friendly_, string prefab_ = null) => new ProtoUX {
                Name = name_, FriendlyName = new LocalizedString(friendly_), Values = Values(),
                Model = prefab_ != null ? new ProtoModel { Prefab = prefab_ } : null };

            // A fighter's twin plays its ability: the attack animation, the hit's effect and the ability's sound as the
            // action's twin begins; an ended action's twin is removed.
            static ProtoEffectHandlers Plays(string ability_) => new ProtoEffectHandlers { EventHandlers = new Dictionary<string, ProtoEffectHandler> {
                { "begin_" + ability_ + "_ux", new ProtoEffectHandler { Effects = new List<Effect> { new AnimationEffect { Name = L("attack") },
                    new StartFXEffect { FX = L("FX/Hit"), Duration = L("00:00:00.5") }, new PlaySoundEffect { Name = L(ability_) } } } },
                { "end_action_ux", new ProtoEffectHandler { Effects = new List<Effect> { new RemoveEffect { Target = P("event.action") } } } } } };

            // A named effect of a twin (UXObject.Execute) playing an animation and a sound of that name.
            static Dictionary<string, ProtoEffect> Named(string name_, string animation_) => new Dictionary<string, ProtoEffect> {
                { name_, new ProtoEffect { Effects = new List<Effect> { new AnimationEffect { Name = L(animation_) }, new PlaySoundEffect { Name = L(name_) } } } } };

            // An ability whose action hits its "targets" for amount_, the character using it attacking.
            static ProtoAbility Hit(int id_, string name_, string friendly_, int amount_) => new ProtoAbility {
                Name = name_, ProtoID = id_, UX = Twin(name_, friendly_), Values = Values(),
                Execute = new ProtoAction { Name = name_, Effects = new List<Effect> { new DamageEffect { Attacker = P("char"), Amount = L(amount_) } } } };

            // A fighter; its twin's "health", which its status bar shows, is the part of its health left.
            static ProtoCharacter Fighter(int id_, string name_, string friendly_, int health_, ProtoAbility ability_)
            {
                var ux = Twin(name_, friendly_, "Models/Character");
                ux.Values = Values(new ProtoFunc { Name = "health", Exp = new FunctionExpression(P("div"), P("this.sim_object.health"), P("this.sim_object.max_health")) });
                ux.EventHandlers = Plays(ability_.Name);
                return new ProtoCharacter { Name = name_, ProtoID = id_, UX = ux,
                    Values = Values(new ProtoFixValue { Name = "health", Value = L(health_) }, new ProtoFixValue { Name = "max_health", Value = L(health_) }),
                    Abilities = new List<ProtoAbility> { ability_ } };
            }

            // A fight: its enemy rolled from the table; every half second the heroes (the dungeon's characters) strike the
            // enemies through the dungeon's commands, the enemies strike back, until none is left standing.
            static ProtoEncounter Fight(int id_, string name_, params ProtoCharacter[] enemies_)
            {
                var table = new RandomTable { Items = new List<RandomItem>() };
                foreach (var enemy in enemies_) table.Items.Add(new RandomItem { Proto = enemy, Weight = L(1) });
                var next = new PerformActionEffect { Target = P("encounter"), Action = L("turn"), In = L(0.5) };
                return new ProtoEncounter {
                    Name = name_, ProtoID = id_, UX = Twin(name_, name_), Values = Values(),
                    Tables = new Dictionary<string, RandomItem> { { "enemies", table } },
                    Actions = new Dictionary<string, ProtoAction> {
                        { "encounter_start", new ProtoAction { Name = "encounter_start", Effects = new List<Effect> { next } } },
                        { "turn", new ProtoAction { Name = "turn", Effects = new List<Effect> {
                            new ForEachEffect { In = P("dungeon.children"), Var = "hero", Effects = new List<Effect> {
                                new ExecuteAbilityEffect { Ability = P("hero.abilities"), Params = new Dictionary<string, Expression> { { "targets", P("encounter.children") } } } } },
                            new ForEachEffect { In = P("encounter.children"), Var = "enemy", Effects = new List<Effect> {
                                new ExecuteAbilityEffect { Ability = P("enemy.abilities"), Queued = L(false), Params = new Dictionary<string, Expression> { { "targets", P("dungeon.children") } } } } },
                            next } } } } };
            }

            static ProtoDungeonRoom Room(int id_, string name_, string friendly_, params ProtoEncounter[] encounters_) => new ProtoDungeonRoom {
                Name = name_, ProtoID = id_, UX = Twin(name_, friendly_, "Models/DungeonRoom"), Values = Values(),
                Encounters = new List<ProtoObject>(encounters_) };

            // A campaign dungeon: the knight spawns as its hero; at its end the player's sim pays the reward and the run is over.
            static ProtoDungeon Campaign(int id_, string name_, string friendly_, int reward_, ProtoCharacter hero_, params ProtoDungeonRoom[] rooms_) => new ProtoDungeon {
                Name = name_, ProtoID = id_, UX = Twin(name_, friendly_, "Models/Dungeon"), Hidden = L(false), Unlocked = L(true),
                Rooms = new List<ProtoDungeonRoom>(rooms_),
                Values = Values(new ProtoFunc { Name = "allies", Exp = L(new List<Character>()) },
                    new ProtoFunc { Name = "characters", Exp = L(new List<Character>()) }),
                Actions = new Dictionary<string, ProtoAction> {
                    { "spawn_allies", new ProtoAction { Name = "spawn_allies", Effects = new List<Effect> {
                        new SpawnEffect { Proto = L(hero_), Params = new Dictionary<string, Expression> { { "is_ally", L(true) } } } } } },
                    // Each drop of the rolled loot is claimed (its index in the loot kept in claimed_loot_ids) and paid with the reward.
                    { "dungeon_finish", new ProtoAction { Name = "dungeon_finish", Effects = new List<Effect> {
                        new ForEachEffect { In = P("dungeon.generated.loot"), Var = "drop", Effects = new List<Effect> { new AddEffect { Value = P("dungeon.claimed_loot_ids"), Amount = P("index") } } },
                        new SimCommandEffect { Name = L("complete_dungeon"), Params = new Dictionary<string, Expression> { { "reward", L((long)reward_) }, { "dungeon_name", L(friendly_) }, { "loot", P("dungeon.generated.loot") } } },
                        new EventEffect { EventName = L("dungeon_complete"), Scope = P("dungeon") } } } } } };

            // A hero the player owns, drawn as its base skin.
            static ProtoRPGCharacter Hero(int id_, string name_, string friendly_) => new ProtoRPGCharacter {
                Name = name_, ProtoID = id_, UX = Twin(name_, friendly_), Values = Values(),
                PromotionStages = new List<ProtoPromotionStage> { new ProtoPromotionStage { Skins = new Dictionary<string, ProtoCharacter> {
                    { "base", new ProtoCharacter { Name = name_, UX = Spawned(Twin(name_, friendly_, "Models/Character")), Values = Values() } } } } } };

            // A defender standing in the own dungeon's room plays its spawn (RPGDungeonRoomView's defender_spawned).
            static ProtoUX Spawned(ProtoUX ux_) { ux_.Effects = Named("defender_spawned", "spawn"); return ux_; }

            // The player's own dungeon: its guard room defended by the player's two defenders (their heroes, by ProtoID),
            // drawn in its room prefab with the chest; the defenders stand on my_dungeon_formation.
            static FVector3 Spot(long x_, long z_) => new FVector3((FixedPointNumber)x_, FixedPointNumber.Zero, (FixedPointNumber)z_);

            static void OwnDungeon(RPGData data, ProtoPlayer player)
            {
                var defenders = new List<ProtoSimObject> { Hero(3501, "guard", "Guard"), Hero(3502, "archer", "Archer") };
                player.Children = player.Children ?? new Dictionary<string, ProtoSimObject.ProtoChildList>();
                player.Children["defenders"] = new ProtoSimObject.ProtoChildList { Children = defenders };
                foreach (var hero in defenders) data.ProtoSimObjects[hero.ProtoID] = hero;
                var chest = new ProtoCharacter { Name = "chest", ProtoID = 3503, UX = Twin("chest", "Treasure Chest", "Models/Chest"), Values = Values() };
                chest.UX.Effects = Named("full", "full"); // RPGDungeonRoomView's chest, while season rewards can be claimed
                data.ProtoSimObjects[chest.ProtoID] = chest;
                var room = new ProtoSimObject { Name = "guard_room", ProtoID = 3602, Values = Values(
                    new ProtoList { Name = "team", Value = new ArrayExpression(L(3501), L(3502)) },
                    new ProtoFunc { Name = "prefab", Exp = L("Rooms/MyDungeonRoom") }) };
                data.Dungeons = data.Dungeons ?? new Dictionary<string, ProtoDungeon>();
                data.Dungeons["my_dungeon"] = new ProtoDungeon { Name = "my_dungeon", ProtoID = 3601, Hidden = L(true), Unlocked = L(false),
                    Values = Values(new ProtoFunc { Name = "proto_chest", Exp = L(chest) }),
                    Children = new Dictionary<string, ProtoSimObject.ProtoChildList> { { "rooms", new ProtoSimObject.ProtoChildList { Children = new List<ProtoSimObject> { room } } } } };
                data.DungeonRooms = data.DungeonRooms ?? new Dictionary<string, ProtoDungeonRoom>();
                foreach (var name in new[] { "DefaultRoom", "DefaultRoom_dungeon01" })
                    data.DungeonRooms[name] = new ProtoDungeonRoom { Name = name, UX = new ProtoUX { Name = name, Values = Values(), Lights = new Dictionary<string, ProtoLight>() } };
                data.BattleFormations = data.BattleFormations ?? new Dictionary<string, ProtoBattleFormation>();
                data.BattleFormations["my_dungeon_formation"] = new ProtoBattleFormation { Name = "my_dungeon_formation", Formations = new List<ProtoFormation> {
                    new ProtoFormation { Name = "defenders", Coordinates = new[] { Spot(-1, 0), Spot(1, 0), Spot(-1, 2), Spot(1, 2) } } } };
            }

            // A drop of rolled loot paid to the player: its proto's evo (one of the player's "evos") gains one.
            static Effect Grant(ProtoSimObject player_, string drop_)
            {
                var cases = new List<SwitchEffect.Case>();
                foreach (var evo in ((ProtoValueCollection)player_.Values.Values["evos"]).Values.Keys)
                    cases.Add(new SwitchEffect.Case { Value = L(evo), Effects = new List<Effect> { new AddEffect { Value = P("player.evos." + evo), Amount = L(1L) } } });
                return new SwitchEffect { Value = P(drop_ + ".proto.name"), Cases = cases };
            }

            static ProtoFunc Function(string name_, Expression exp_, params string[] args_)
            {
                var args = new Dictionary<string, Expression>();
                foreach (var arg in args_) args[arg] = L(null);
                return new ProtoFunc { Name = name_, Args = args, Exp = exp_ };
            }
            // A cost that adds amount_ (an expression) to the resource: a negative cost.
            static Cost Gain(string resource_, Expression amount_) => new Cost { Resource = P(resource_), Amount = F("sub", L(0L), amount_) };
            // An opponent's dungeon: one room held by its defenders (as the server sends them), whom a raid on it fights.
            static RPGSim.PVPDungeonInfo Opponent(long bfid_, string name_, int rank_, params ProtoCharacter[] defenders_)
            {
                var room = new RPGSim.PVPDungeonRoomInfo();
                foreach (var defender in defenders_) room.Defenders.Add(new GeneratedCharacter { Proto = defender });
                return new RPGSim.PVPDungeonInfo { BFID = bfid_, Name = name_, Rank = rank_, Rooms = new List<RPGSim.PVPDungeonRoomInfo> { room } };
            }

            // PvP: from My Dungeon's Raid button, the opponents (two sets, swapped by a refresh) to scout; a raid costs a
            // ticket (without one, the refusal says why) and runs the arena against the opponent's defenders; a win pays its gold and trophies and shows the results,
            // a rank-up (Silver at 10 trophies) with its reward. Out of tickets, a refill costs gold.
            static void Pvp(RPGData data, ProtoPlayer player, ProtoCharacter guard_, ProtoCharacter hero_, ProtoCharacter orc_, ProtoCharacter wolf_, ProtoCharacter goblin_)
            {
                foreach (var value in new ProtoValue[] { new ProtoIntValue { Name = "trophies", Value = L(9L) },
                    new ProtoIntValue { Name = "raid_tickets", Value = L(3L) }, new ProtoIntValue { Name = "pvp_round", Value = L(0L) },
                    new ProtoIntValue { Name = "attack_gold", Value = L(30L) }, new ProtoIntValue { Name = "attack_honor", Value = L(1L) } })
                    player.Values.Values[value.Name] = value;
                foreach (var defender in new[] { guard_, orc_, wolf_, goblin_ }) // an opponent's portrait names its best defender in its element's colour
                    defender.Params = new Dictionary<string, Expression> { { "element", L("dark") } };
                var first = new List<RPGSim.PVPDungeonInfo> { Opponent(9001, "Rival", 4, guard_), Opponent(9002, "Brute", 6, orc_) };
                var second = new List<RPGSim.PVPDungeonInfo> { Opponent(9003, "Shade", 5, wolf_, goblin_), Opponent(9004, "Warden", 7, guard_, orc_) };
                player.Values.Values["pvp_season"] = new ProtoFunc { Name = "pvp_season", Exp = new MapExpression(new Dictionary<Expression, Expression> {
                    { L("tournament"), L("league") }, { L("trophies"), P("player.trophies") }, { L("division"), L(0) }, { L("win_streak"), L(0) },
                    { L("opponents"), F("if", F("equal_to", P("player.pvp_round"), L(0L)), L(first), L(second)) },
                    { L("rewards"), P("player") }, // a raid's rewards: the player's attack_gold and attack_honor
                    { L("get_attack_trophies"), P("get_attack_trophies") } }) };
                foreach (var function in new[] {
                    Function("format_timespan", F("t.format", L(@"h\hmm\m")), "t"),
                    Function("format_delta", F("if", F("less_than", P("n"), L(0)), F("add", L(""), P("n")), F("add", L("+"), P("n"))), "n"),
                    Function("team_power", F("mul", P("team.count"), L(100)), "team"),
                    Function("generated_char_power", L(100L), "character"),
                    Function("get_attack_trophies", F("sub", L(3), P("index")), "index") })
                    data.GlobalFunctions.Values[function.Name] = function;

                data.RPGSimCommands["refresh_pvp_opponents"] = new ProtoCommand { Name = "refresh_pvp_opponents",
                    Costs = new List<Cost> { new Cost { Resource = P("player.gold"), Amount = L(0L) }, // free; the button shows "Free"
                        new Cost { Resource = P("player.pvp_round"), Amount = F("sub", F("mul", L(2L), P("player.pvp_round")), L(1L)) } } };
                data.RPGSimCommands["refill_pvp_raids"] = new ProtoCommand { Name = "refill_pvp_raids",
                    Costs = new List<Cost> { new Cost { Resource = P("player.gold"), Amount = L(20L) },
                        new Cost { Resource = P("player.raid_tickets"), Amount = F("sub", P("player.raid_tickets"), L(3L)) } } };
                data.RPGSimCommands["pvp_attack"] = new ProtoCommand { Name = "pvp_attack", Costs = new List<Cost> { new Cost { Resource = P("player.raid_tickets"), Amount = L(1L), Message = new LocalizedString("No raid tickets left.") } } };
                data.RPGSimCommands["pvp_win"] = new ProtoCommand { Name = "pvp_win", Costs = new List<Cost> { Gain("player.gold", P("gold")) },
                    Effects = new List<Effect> { new PVPResultsEffect { DeltaTrophies = P("trophies"), Dungeon = L(null),
                        PVPLoot = new ArrayExpression(new MapExpression(new Dictionary<Expression, Expression> { { L("type"), L("gold") }, { L("name"), L("Gold") }, { L("value"), P("gold") } })) } } };
                data.RPGSimCommands["pvp_trophies"] = new ProtoCommand { Name = "pvp_trophies", Costs = new List<Cost> { Gain("player.trophies", P("trophies")), Gain("player.crowns", P("trophies")) } };

                // The duel's enemies: the raided opponent's defenders (the run's "defenders"), one a roll.
                var duel = Fight(3203, "duel");
                duel.Tables["enemies"] = new RandomTable { Count = P("generated_dungeon.params.defenders.count"), Items = new List<RandomItem> { new RandomItem {
                    Params = new Dictionary<string, Expression> { { "proto", new PropertyExpression("proto", F("generated_dungeon.params.defenders.clamp", P("roll_count"))) } } } } };
                var arena = new ProtoDungeon { Name = "arena", ProtoID = 3303, UX = Twin("arena", "Arena", "Models/Dungeon"), Hidden = L(true), Unlocked = L(false),
                    Params = new Dictionary<string, Expression> { { "is_pvp", L(true) } },
                    Rooms = new List<ProtoDungeonRoom> { Room(3403, "arena_floor", "Arena", duel) },
                    Values = Values(new ProtoFunc { Name = "allies", Exp = L(new List<Character>()) }, new ProtoFunc { Name = "characters", Exp = L(new List<Character>()) }),
                    Actions = new Dictionary<string, ProtoAction> {
                        { "spawn_allies", new ProtoAction { Name = "spawn_allies", Effects = new List<Effect> {
                            new SpawnEffect { Proto = L(hero_), Params = new Dictionary<string, Expression> { { "is_ally", L(true) } } } } } },
                        { "dungeon_finish", new ProtoAction { Name = "dungeon_finish", Effects = new List<Effect> {
                            new SimCommandEffect { Name = L("pvp_win"), Params = new Dictionary<string, Expression> { { "trophies", P("dungeon.generated.params.trophies") }, { "gold", P("dungeon.generated.params.gold") } } },
                            new SimCommandEffect { Name = L("pvp_trophies"), Params = new Dictionary<string, Expression> { { "trophies", P("dungeon.generated.params.trophies") } } },
                            new EventEffect { EventName = L("dungeon_complete"), Scope = P("dungeon") } } } } } };
                data.ProtoSimObjects[arena.ProtoID] = arena;
                data.ProtoSimObjects[guard_.ProtoID] = guard_;

                data.PvpTournaments = data.PvpTournaments ?? new Dictionary<string, ProtoTournament>();
                data.PvpTournaments["league"] = new ProtoTournament { Name = "league", ProtoID = 3701, Divisions = new List<ProtoDivision> { new ProtoDivision { Name = "league_1", ProtoID = 3702,
                    Ranks = new List<ProtoDivisionRank> { new ProtoDivisionRank { Name = "bronze", FriendlyName = new LocalizedString("Bronze") },
                        new ProtoDivisionRank { Name = "silver", Index = 1, FriendlyName = new LocalizedString("Silver"), Trophies = (FixedPointNumber)10L },
                        new ProtoDivisionRank { Name = "gold", Index = 2, FriendlyName = new LocalizedString("Gold"), Trophies = (FixedPointNumber)20L } } } },
                    // League n (the season's division) is in group n, whose icon is League_<n+1>; its numeral counts from I.
                    GetGroupFunc = Function("get_group", new MapExpression(new Dictionary<Expression, Expression> { { L("icon"), F("add", L("League_"), F("add", P("league"), L(1))) } }), "league"),
                    GetLeagueNumeralFunc = Function("get_league_numeral", F("if", F("equal_to", P("league"), L(0)), L("I"), F("if", F("equal_to", P("league"), L(1)), L("II"), L("III"))), "league") };

                // My Dungeon's Raid button opens the opponents; the one scouted and attacked is raided: its defenders fought, its
                // trophies (the season's get_attack_trophies of its place in the list, as the screen shows) and gold paid.
                data.Dialogs = data.Dialogs ?? new Dictionary<string, ProtoDialog>();
                // Above the opponents, the player's league (icon and numeral) and the trophies to the next rank.
                data.UXWidgets = data.UXWidgets ?? new Dictionary<string, ProtoUX>();
                data.UXWidgets["pvp_league_progress"] = new ProtoUX { Name = "pvp_league_progress", Values = Values(), Effects = new Dictionary<string, ProtoEffect>() };
                data.Dialogs["choose_pvp_dungeon"] = new ProtoDialog { Name = "choose_pvp_dungeon", Values = Values(), Controls = new ProtoControl.ProtoControlList { Controls = new List<ProtoControl> {
                    new ProtoWidget { Name = "LeagueIcon", Prefab = L("UI/Prefabs/PVPLeagueIcon"),
                        Params = new Dictionary<string, Expression> { { "season", P("proto.pvp_tournaments.league") }, { "league", P("player.pvp_season.division") } } },
                    new ProtoWidget { Name = "LeagueProgress", Prefab = L("UI/Prefabs/PvPLeagueProgress"), WidgetName = "pvp_league_progress",
                        Children = new ProtoControl.ProtoControlList { Controls = new List<ProtoControl> { new ProtoLabel { Name = "Trophies",
                            Text = new LocalizedStringExpression(new LocalizedString("{0} / {1} trophies"), P("player.trophies"),
                                F("if", F("less_than", P("player.trophies"), L(10L)), L(10L), L(20L))) } } } } } } };
                data.Dialogs["rpg_dungeon_room_view"] = new ProtoDialog { Name = "rpg_dungeon_room_view", Values = Values(), Controls = new ProtoControl.ProtoControlList {
                    Controls = new List<ProtoControl> { new ProtoButton { Name = "RaidButton", Text = Text("Raid"), ClickEffects = new List<Effect> {
                        new DialogEffect { Dialog = L("choose_pvp_dungeon"), Params = new Dictionary<string, Expression> { { "opponents", P("player.pvp_season.opponents") } },
                            Callbacks = new Dictionary<string, ProtoEffect> { { "select", new ProtoEffect { Effects = new List<Effect> {
                                new SimCommandEffect { Name = L("pvp_attack"), Effects = new List<Effect> { new StartDungeonEffect { Dungeon = L(arena), Params = new Dictionary<string, Expression> {
                                    { "defenders", P("opponent.rooms.0.defenders") }, { "gold", P("player.pvp_season.rewards.attack_gold") },
                                    { "trophies", F("player.pvp_season.get_attack_trophies", F("player.pvp_season.opponents.index_of", P("opponent"))) } } } },
                                    // Refused (no ticket): its reason in a message box, as a command button's short cost shows it.
                                    OnError = new ProtoEffect { Effects = new List<Effect> { new MessageBoxEffect { Title = L(""), Message = P("error_message") } } } } } } } } } } } } } };

                foreach (var text in new Dictionary<string, string> {
                    { "attack", "Attack" }, { "refresh", "Refresh" }, { "pvp_free_refresh", "Free" }, { "cost_reset", "Resets in {0}" },
                    { "tooltip_my_dungeon_scout_level_title", "Rank" }, { "tooltip_my_dungeon_scout_level", "{0} is rank {1}" },
                    { "tooltip_my_dungeon_scout_portrait", "{0}, defending {1}'s dungeon" }, { "entry_recommandation_title", "Refresh opponents?" },
                    { "pvp_refresh_opponents_warning", "A refresh ends your win streak." }, { "dialog_pvp_results_header", "Raid Results" },
                    { "rank_up", "Rank up!" }, { "trophies_earned", "Trophies earned" }, { "tap_to_continue", "Tap to continue" } })
                    data.Strings[text.Key] = new LocalizedString(text.Value);
            }

            public static void Build(RPGData data)
            {
                var strike = Hit(3101, "strike", "Strike", 4);
                var knight = Fighter(3001, "knight", "Knight", 60, strike);
                var goblin = Fighter(3002, "goblin", "Goblin", 8, Hit(3102, "claw", "Claw", 2));
                var wolf = Fighter(3003, "wolf", "Wolf", 6, Hit(3103, "bite", "Bite", 3));
                var orc = Fighter(3004, "orc", "Orc", 12, Hit(3104, "cleave", "Cleave", 3));
                orc.EnemyHint = new LocalizedString("Hits hard");
                var ambush = Fight(3201, "ambush", goblin, wolf);
                var den = Fight(3202, "den", orc);
                var forest = Campaign(3301, "forest", "Dark Forest", 50, knight,
                    Room(3401, "forest_path", "Forest Path", ambush), Room(3402, "forest_den", "Orc Den", den));
                foreach (var proto in new ProtoSimObject[] { knight, goblin, wolf, orc, strike, ambush, den, forest })
                    data.ProtoSimObjects[proto.ProtoID] = proto;

                var player = data.ProtoSimObjects[1];
                // The forest's loot table holds the Fire Larva; the player's get_evo_drop_dungeons(evo) lists the campaign's
                // dungeons whose loot table's potential (what it can drop) holds the evo, as the evos screen asks when its cost card is tapped.
                forest.Tables = new Dictionary<string, RandomItem> { { "loot", new RandomTable { Items = new List<RandomItem> {
                    new RandomItem { Proto = data.Characters["fire_larva"], Weight = L(1) } } } } };
                data.Dungeons = data.Dungeons ?? new Dictionary<string, ProtoDungeon>();
                data.Dungeons[forest.Name] = forest;
                Expression drops = new ArrayExpression();
                foreach (var dungeon in new[] { forest })
                    drops = F("add", drops, F("if", new FunctionExpression(new PropertyExpression("any", F("proto_data.dungeons." + dungeon.Name + ".tables.loot.potential")), F("equal_to", P("_.proto.name"), P("evo.name"))),
                        new ArrayExpression(L(dungeon)), new ArrayExpression()));
                player.Values.Values["get_evo_drop_dungeons"] = Function("get_evo_drop_dungeons", drops, "evo");
                // The reward of a finished run: a negative cost adds to the player's gold.
                OwnDungeon(data, (ProtoPlayer)player);
                Pvp(data, (ProtoPlayer)player, Fighter(3005, "rival_guard", "Rival Guard", 10, Hit(3105, "jab", "Jab", 2)), knight, orc, wolf, goblin);

                data.RPGSimCommands["complete_dungeon"] = new ProtoCommand { Name = "complete_dungeon",
                    Costs = new List<Cost> { new Cost { Resource = P("player.gold"), Amount = new FunctionExpression(P("sub"), L(0L), P("reward")) }, Gain("player.dungeons_cleared", L(1L)) },
                    Effects = new List<Effect> { new ForEachEffect { In = P("loot"), Var = "drop", Effects = new List<Effect> { Grant(player, "drop") } },
                        new MessageBoxEffect { Title = Text("Victory!"),
                        Message = new LocalizedStringExpression(new LocalizedString("{0} cleared: +{1} gold{2}"), P("dungeon_name"), P("reward"),
                            F("if", P("loot.any"), F("add", L(", "), new FunctionExpression(new PropertyExpression("join", new PropertyExpression("keys",
                                F("loot.aggregate", P("_.proto.ux.friendly_name"), L(1)))), L(", "))), L(""))) } } };
            }
        }
    }
}
