// Stand-in for the game server's record of each player's game (not rebuilt): a game per account, made as the player's own
// game is made (RPGSim.Create on the game's data, its global functions given to it), on which each command the player's
// game sends pays its costs with the game's own code (gold, trophies, crowns...; its effects, the screens it opens, stay
// on the player's side), and each anonymous action it sends runs there (its toasters left out of the data here);
// change_name keeps the name and set_active_title the title. From these games it serves the social entries and profiles
// (rank, xp, trophies, roster power, heroes, campaign, defenders, title, achievements done with their dates and points), the leaderboards (the
// players ranked by the value a board names, "/game/leaderboard"), the crown scoreboard of a guild
// ("/game/event-group-leaderboard/players") and, when a guild cup's event (Schedule.json, "cup") has ended, the cup:
// the guilds ranked by their members' crowns, each member mailed its guild's place and the data's loot for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.Sim;
using MiniJSON;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        sealed class PlayerGame
        {
            public RPGSim Sim;
            public int TitleId;
        }

        readonly Dictionary<long, PlayerGame> _games = new Dictionary<long, PlayerGame>();
        readonly HashSet<string> _cupsAwarded = new HashSet<string>();

        static RPGData _gameData;

        /// <summary>
        /// The game's data, read as the client reads it, in a copy of the stand-in's own: a server presents nothing, so its
        /// player's ChildAdded (the toaster of a hero gained, on the player's screen) and its actions' toasters are left out,
        /// and the client's data, in the same process when the example or a test starts the stand-in, stays untouched.
        /// </summary>
        static RPGData GameData
        {
            get
            {
                if (_gameData != null) return _gameData;
                var data = BFDeserializer.Deserialize<RPGData>(SerializableTypes.Instance, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ProtoData.bytes")));
                foreach (var player in data.ProtoSimObjects.Values.OfType<ProtoPlayer>()) player.ChildAdded = null;
                foreach (var action in data.ProtoSimObjects.Values.OfType<ProtoAction>().Concat(data.AnonymousSimActions?.Values ?? Enumerable.Empty<ProtoCommand>()))
                    action.Effects?.RemoveAll(e => e is TokenToasterEffect);
                if (RPGData.LoadedData == null) RPGData.LoadedData = data; // run alone
                return _gameData = data;
            }
        }

        /// <summary>The account's game, a new one (as the start makes it) until its commands arrive.</summary>
        PlayerGame GameOf(Account a)
        {
            PlayerGame game;
            if (!_games.TryGetValue(a.Bfid, out game))
            {
                var sim = RPGSim.Create(GameData, Now);
                var functions = new ValueCollection();
                functions.Initialize(GameData.GlobalFunctions, sim.Context, sim);
                sim.Context.Import(functions);
                _games[a.Bfid] = game = new PlayerGame { Sim = sim };
            }
            return game;
        }

        /// <summary>A command the player's game ran: its costs paid on the player's game here; a name or a title kept.</summary>
        void Played(Account me, NamedCommand named)
        {
            var proto = named != null ? GameData.RPGSimCommands.GetValueOrDefault(named.Name) : null;
            if (proto == null) return;
            var game = GameOf(me);
            try { proto.Costs.ApplyAll(proto.BuildProxyContext(game.Sim.Context, named.Params)); }
            catch (Exception) { } // a cost the game here cannot pay (its gifts come from mail) is the player's game's to check
            if (named.Name == "change_name" && !string.IsNullOrEmpty(named.Params.GetValueOrDefault("name") as string))
                me.Name = (string)named.Params["name"];
            if (named.Name == "set_active_title")
                game.TitleId = Convert.ToInt32(named.Params.GetValueOrDefault("title_proto_id") ?? 0);
        }

        /// <summary>An anonymous action the player's game ran: run on the player's game here, at its time.</summary>
        void Acted(Account me, AnonymousActionCommand action)
        {
            if (action == null) return;
            try { GameOf(me).Sim.ProcessCommand(action); }
            catch (Exception) { } // an action the game here cannot run is the player's game's to check
        }

        static int Int(SimObject o, string value)
        {
            return o.ScriptGetOrDefault<int>(value, 0);
        }

        /// <summary>The player's characters of a child list of the player's data (heroes, defenders).</summary>
        static List<RPGCharacter> Characters(Player player, string list)
        {
            var protos = ((ProtoPlayer)player.Proto).Children?.GetValueOrDefault(list)?.Children ?? new List<ProtoSimObject>();
            return player.Children.OfType<RPGCharacter>().Where(c => protos.Contains(c.Proto)).ToList();
        }

        /// <summary>A character as the client reads one (GeneratedCharacter.FromDictionary).</summary>
        static object Character(RPGCharacter c)
        {
            return new Dictionary<string, object> { { "proto_id", (long)c.Proto.ProtoID }, { "proto_rpg_character_id", (long)c.Proto.ProtoID } };
        }

        /// <summary>The social entry's part that the player's game holds: rank, trophies, roster power, social character, title.</summary>
        Dictionary<string, object> Social(Account a, Dictionary<string, object> entry)
        {
            var game = GameOf(a);
            var player = game.Sim.Player;
            var heroes = Characters(player, "heroes");
            ((Dictionary<string, object>)entry["user"])["rank"] = (long)Int(player, "rank") + (player.ScriptIsSet("rank") ? 0 : 1);
            entry["trophies"] = (long)Int(player, "trophies");
            entry["roster_power"] = (long)game.Sim.Context.ScriptInvoke<int>("team_power", heroes);
            if (heroes.Count > 0) entry["social_character"] = Character(heroes[0]);
            if (game.TitleId != 0) entry["title_id"] = (long)game.TitleId;
            return entry;
        }

        /// <summary>The extended profile's part that the player's game holds: xp, heroes and their power by colour, campaign, defenders.</summary>
        void GameProfile(Account a, Dictionary<string, object> profile)
        {
            var game = GameOf(a);
            var player = game.Sim.Player;
            var heroes = Characters(player, "heroes");
            profile["xp"] = (long)Int(player, "xp");
            profile["characters"] = heroes.Select(Character).ToList();
            profile["elem_power_levels"] = heroes.Where(h => h.Proto.Tags != null).SelectMany(h => h.Proto.Tags.Where(t => t.StartsWith("type_")).Select(t => new { Color = t.Substring(5), Hero = h }))
                .GroupBy(h => h.Color).ToDictionary(g => g.Key, g => (object)g.Sum(h => (long)game.Sim.Context.ScriptInvoke<int>("generated_char_power", h.Hero.GetGeneratedCharacter())));
            var campaign = (GameData.Dungeons ?? new Dictionary<string, ProtoDungeon>()).Values.Count(d => !d.Hidden.EvaluateAs<bool>(game.Sim.Context, true));
            profile["campaign_info"] = new Dictionary<string, object> { { "completed_normal", (long)Math.Min(campaign, Int(player, "dungeons_cleared")) }, { "max_normal", (long)campaign } };
            profile["my_dungeon_defenders"] = Characters(player, "defenders").Select(Character).ToList();
            // Each achievement done (as its card reads it), by its ProtoID, with its date as the client reads it (DateTime.ToBinary).
            profile["achievements"] = GameData.ProtoSimObjects.Values.OfType<ProtoAchievement>()
                .Where(ach => ach.Values.ScriptInvoke<float>("progress_percentage", game.Sim.Context, ach) >= 1f)
                .ToDictionary(ach => ach.ProtoID.ToString(), ach => (object)new Dictionary<string, object> {
                    { "satisfied_date", ach.Values.ScriptInvoke<DateTime>("satisfied_date", game.Sim.Context, ach).ToBinary() } });
            profile["achievement_points"] = (long)Int(player, "achievement_points");
        }

        /// <summary>The players ranked by the value the board names, highest first.</summary>
        List<object> Ranked(IEnumerable<Account> players, string value)
        {
            return players.Select(a => new { Account = a, Score = Int(GameOf(a).Sim.Player, value) }).OrderByDescending(p => p.Score).ThenBy(p => p.Account.Bfid)
                .Select(p => (object)new Dictionary<string, object> { { "id", p.Account.Bfid }, { "name", p.Account.Name }, { "score", (long)p.Score } }).ToList();
        }

        /// <summary>The leaderboards and the crown scoreboard; null when the path is another.</summary>
        object Boards(string path, Account me, Dictionary<string, string> form)
        {
            switch (path)
            {
                case "/game/leaderboard":
                    var board = GameData.Leaderboards?.GetValueOrDefault(form.GetValueOrDefault("name") ?? "");
                    return board != null ? new Dictionary<string, object> { { "board", Ranked(_accounts.Values, board.Name) } } : Error("notfound");
                case "/game/event-group-leaderboard/players":
                    long gid;
                    long.TryParse(form.GetValueOrDefault("group_id"), out gid);
                    var guild = form.ContainsKey("event_id") ? _guilds.GetValueOrDefault(gid) : null;
                    return new Dictionary<string, object> { { "board", guild != null ? Ranked(guild.Members.Keys.Select(b => _accounts[b]), "crowns") : new List<object>() } };
            }
            return null;
        }

        /// <summary>Each guild cup whose event has ended, once: the guilds ranked by their members' crowns, each member mailed its place and loot.</summary>
        void CupsEnded()
        {
            foreach (var entry in Schedule.Cast<Dictionary<string, object>>().Where(e => e.ContainsKey("cup")))
                foreach (var time in ((List<object>)entry["times"]).Cast<Dictionary<string, object>>())
                {
                    string id = (string)time["id"];
                    if (_started.AddHours(Convert.ToDouble(time["end_hours"])) > Now || !_cupsAwarded.Add(id)) continue;
                    var cup = GameData.PvpGuildTournaments[(string)entry["cup"]];
                    var places = _guilds.Values.OrderByDescending(g => g.Members.Keys.Sum(b => Int(GameOf(_accounts[b]).Sim.Player, "crowns"))).ThenBy(g => g.Gid).ToList();
                    for (int i = 0; i < places.Count; i++)
                        foreach (var member in places[i].Members.Keys)
                        {
                            var context = new Context(new Dictionary<string, object> { { "rank", (long)i + 1 } }, GameOf(_accounts[member]).Sim.Context);
                            Deliver(member, new Dictionary<string, object> { { "type", "guild_tournament" }, { "id", cup.Name }, { "rank", (long)i + 1 },
                                { "gifts", cup.GetPositionRewardFunc.Exp.Evaluate(context) } });
                        }
                }
        }
    }
}
