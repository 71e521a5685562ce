// Stand-in for the game server's guild, profile and chat services (not rebuilt): guilds (created when a player's guild_create
// command arrives, read with the game's own serializer), their members, ranks and invites; guild mail, invites and kicks delivered as mail;
// the extended profile of each account; chat messages per channel. It keeps these records and runs no game rule.
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using MiniJSON;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        sealed class GuildRecord
        {
            public long Gid;
            public readonly Dictionary<string, object> Options = new Dictionary<string, object> { { "name", "" } };
            public readonly Dictionary<long, int> Members = new Dictionary<long, int>();
            public readonly Dictionary<long, Dictionary<string, object>> Invites = new Dictionary<long, Dictionary<string, object>>();
        }

        readonly Dictionary<long, GuildRecord> _guilds = new Dictionary<long, GuildRecord>();
        readonly Dictionary<string, List<Dictionary<string, object>>> _chat = new Dictionary<string, List<Dictionary<string, object>>>();
        long _nextGid = 1;

        GuildRecord GuildOf(long bfid)
        {
            return _guilds.Values.FirstOrDefault(g => g.Members.ContainsKey(bfid));
        }

        /// <summary>A guild as the client reads it: its options, members by bfid with their rank, invites, and the social entries of all of them.</summary>
        Dictionary<string, object> GuildJson(GuildRecord g)
        {
            var json = new Dictionary<string, object>(g.Options) { { "gid", g.Gid }, { "size", (long)g.Members.Count } };
            json["members"] = g.Members.ToDictionary(m => m.Key.ToString(), m => (object)new Dictionary<string, object> { { "rank", (long)m.Value } });
            json["invites"] = g.Invites.ToDictionary(i => i.Key.ToString(), i => (object)i.Value);
            json["social"] = g.Members.Keys.Concat(g.Invites.Keys).Where(_accounts.ContainsKey).ToDictionary(b => b.ToString(), b => (object)Entry(_accounts[b]));
            return json;
        }

        /// <summary>The player's guild command: a guild_create command makes a guild led by the player (when in none).</summary>
        void Command(Account me, NamedCommand named)
        {
            if (named != null && named.Name == "guild_create" && GuildOf(me.Bfid) == null)
            {
                var g = new GuildRecord { Gid = _nextGid++ };
                g.Members[me.Bfid] = 0;
                _guilds[g.Gid] = g;
            }
        }

        /// <summary>A guild_create command of a player already in a guild, which the server refuses.</summary>
        bool SecondGuild(Account me, NamedCommand named)
        {
            return named != null && named.Name == "guild_create" && GuildOf(me.Bfid) != null;
        }

        /// <summary>The extended profile of an account: its social entry (with its guild), and its game's xp, heroes, powers, campaign, defenders and achievements.</summary>
        Dictionary<string, object> Profile(Account a)
        {
            var profile = Entry(a);
            GameProfile(a, profile);
            return profile;
        }

        /// <summary>The player's friends, then the players who invited them (suggested, to be invited back).</summary>
        object FriendList(Account me)
        {
            var inviters = _accounts.Values.Where(a => a.Invited.Contains(me.Bfid)).Select(a => (object)new Dictionary<string, object>(Entry(a)) { { "suggested", true } });
            return new Dictionary<string, object> { { "friends", me.Friends.Select(f => (object)Entry(_accounts[f])).Concat(inviters).ToList() } };
        }

        /// <summary>/game/guild/OP: the guild records of player me; invite/accept joins the guild of an invite mail (msgid).</summary>
        object Guild(string op, Account me, Dictionary<string, string> form)
        {
            var mine = GuildOf(me.Bfid);
            long gid, bfid;
            long.TryParse(form.GetValueOrDefault("gid"), out gid);
            long.TryParse(form.GetValueOrDefault("bfid"), out bfid);
            GuildRecord target;
            switch (op)
            {
                case "load":
                    target = form.ContainsKey("gid") ? _guilds.GetValueOrDefault(gid) : mine;
                    return target != null ? GuildJson(target) : Error("notfound");
                case "find":
                    var name = form.GetValueOrDefault("name") ?? "";
                    return _guilds.Values.Where(g => ((string)g.Options["name"]).Contains(name, StringComparison.OrdinalIgnoreCase))
                        .Select(g => (object)new Dictionary<string, object>(g.Options) { { "gid", g.Gid }, { "size", (long)g.Members.Count } }).ToList();
                case "invite/accept":
                    // The invite mail names its guild; the player joins it as an invited player does.
                    var invite = Inbox(me.Bfid).FirstOrDefault(m => (string)m["msgid"] == form.GetValueOrDefault("msgid") && (string)m["type"] == "guild_invite");
                    if (invite == null)
                        return Error("notfound");
                    gid = Convert.ToInt64(invite.GetValueOrDefault("gid") ?? -1L);
                    goto case "join";
                case "join":
                    if (mine != null || !_guilds.TryGetValue(gid, out target) || !(target.Invites.Remove(me.Bfid) || Equals(target.Options.GetValueOrDefault("open"), true)))
                        return Error("notfound");
                    target.Members[me.Bfid] = 2;
                    return GuildJson(target);
            }
            if (mine == null)
                return Error("notfound");
            switch (op)
            {
                case "options":
                    foreach (var key in new[] { "name", "motto", "motd", "cc" }.Where(form.ContainsKey))
                        mine.Options[key] = form[key];
                    if (form.ContainsKey("open"))
                        mine.Options["open"] = form["open"] == "true";
                    break;
                case "invite":
                    var invited = _accounts.Values.FirstOrDefault(a => a.Name == form.GetValueOrDefault("player") || a.Bfid.ToString() == form.GetValueOrDefault("player"));
                    if (invited == null)
                        return Error("invalid_player");
                    if (mine.Members.ContainsKey(invited.Bfid))
                        return Error("already_member");
                    mine.Invites[invited.Bfid] = new Dictionary<string, object> { { "fromBfid", me.Bfid }, { "sent", Millis(DateTime.UtcNow) } };
                    Deliver(invited.Bfid, new Dictionary<string, object> { { "type", "guild_invite" }, { "name", mine.Options.GetValueOrDefault("name") }, { "gid", mine.Gid }, { "from", new Dictionary<string, object> { { "bfid", me.Bfid }, { "user", me.Name } } } });
                    break;
                case "uninvite":
                    mine.Invites.Remove(bfid);
                    break;
                case "remove":
                    if (!mine.Members.Remove(bfid))
                        return Error("notfound");
                    Deliver(bfid, new Dictionary<string, object> { { "type", "guild_kick" }, { "name", mine.Options.GetValueOrDefault("name") }, { "from", new Dictionary<string, object> { { "bfid", me.Bfid }, { "user", me.Name } } } });
                    break;
                case "setrank":
                    if (!mine.Members.ContainsKey(bfid))
                        return Error("notfound");
                    mine.Members[bfid] = int.Parse(form.GetValueOrDefault("rank") ?? "2");
                    break;
                case "leave":
                    mine.Members.Remove(me.Bfid);
                    if (mine.Members.Count == 0)
                        _guilds.Remove(mine.Gid);
                    return null;
                default:
                    return Error("notfound");
            }
            return GuildJson(mine);
        }

        /// <summary>/game/chat/OP: a channel per language (languages lists them); each message numbered in its channel, polled after the last one seen.</summary>
        object Chat(string op, Account me, Dictionary<string, string> form)
        {
            if (op == "languages") // each language of the channels, with its number of channels
                return new Dictionary<string, object> { { "languages", _chat.Keys.Where(c => c.StartsWith("primary_")).GroupBy(c => c.Substring(8)).ToDictionary(l => l.Key, l => (object)(long)l.Count()) } };
            var channel = op == "channel" ? "primary_" + (form.GetValueOrDefault("language") ?? "en") : form.GetValueOrDefault("channel") ?? "";
            if (!_chat.TryGetValue(channel, out var messages))
                _chat[channel] = messages = new List<Dictionary<string, object>>();
            if (op == "send")
                messages.Add(new Dictionary<string, object> { { "id", (long)messages.Count + 1 }, { "bfid", me.Bfid }, { "name", me.Name },
                    { "message", form.GetValueOrDefault("message") ?? "" }, { "time", Millis(DateTime.UtcNow) } });
            else if (op != "poll" && op != "channel")
                return Error("notfound");
            long after;
            long.TryParse(form.GetValueOrDefault("after"), out after);
            return new Dictionary<string, object> { { "channel", channel }, { "messages", messages.Skip((int)Math.Min(after, messages.Count)).Cast<object>().ToList() } };
        }
    }
}
