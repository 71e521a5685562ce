// Stand-in for the game server (not rebuilt): a loopback HTTP server for the account sign-in (/account/...), the game session (/game/...) and the stats (/auth/create_session, /stat), over accounts, sessions, friends, mail and stats kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using MiniJSON;

namespace GameServer
{
    public sealed partial class LocalGameServer : IDisposable
    {
        sealed class Account
        {
            public long Bfid;
            public string Token;
            public string Name;
            public DateTime LastLogin;
            public readonly HashSet<long> Friends = new HashSet<long>();
            public readonly HashSet<long> Invited = new HashSet<long>();
        }

        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<long, Account> _accounts = new Dictionary<long, Account>();
        readonly Dictionary<string, long> _bindings = new Dictionary<string, long>();
        readonly Dictionary<string, long> _sessions = new Dictionary<string, long>();
        readonly HashSet<string> _tickets = new HashSet<string>();
        readonly Dictionary<string, string> _statsSessions = new Dictionary<string, string>();
        // Account ids numbered from the stand-in's start (a thousand a second), so a restarted stand-in, whose accounts are gone,
        // gives no new account the id of one a device still holds a game of.
        long _nextBfid = DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 1000000 * 1000;

        /// <summary>The stats received, as the client sends each one (n, v, st1..., server_sid).</summary>
        public readonly ConcurrentQueue<Dictionary<string, object>> Stats = new ConcurrentQueue<Dictionary<string, object>>();

        public string Url { get; private set; }

        /// <summary>Listens on a free port of 127.0.0.1 until disposed.</summary>
        public LocalGameServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = await _listener.GetContextAsync(); } catch { return; }
                // One request's failure (a client gone with its reply in flight) ends that request only.
                try
                {
                    if (ServeContent(c)) continue;
                    var form = new Dictionary<string, string>();
                    var body = new StreamReader(c.Request.InputStream).ReadToEnd();
                    foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                    {
                        int eq = pair.IndexOf('=');
                        form[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
                    }
                    object reply;
                    lock (_accounts)
                    {
                        try { reply = c.Request.Url.AbsolutePath == "/stat" ? Stat(body) : Answer(c.Request.Url.AbsolutePath, form); }
                        catch (Exception e) { reply = Error("bad_request: " + e.Message); }
                    }
                    var bytes = Encoding.UTF8.GetBytes(Json.Serialize(reply));
                    c.Response.ContentType = "application/json";
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    c.Response.Close();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + c.Request.Url.AbsolutePath + ": " + e.Message);
                    c.Response.Abort();
                }
            }
        }

        static Dictionary<string, object> Error(string error)
        {
            return new Dictionary<string, object> { { "error", error } };
        }

        static long Millis(DateTime t)
        {
            return (long)(t - DateTime.UnixEpoch).TotalMilliseconds;
        }

        Account Find(string bfid)
        {
            long id;
            Account a;
            return long.TryParse(bfid, out id) && _accounts.TryGetValue(id, out a) ? a : null;
        }

        Account SignedIn(Dictionary<string, object> auth)
        {
            var a = Find(Json.GetValue<string>(auth, "bfid"));
            return a != null && a.Token == Json.GetValue<string>(auth, "token") ? a : null;
        }

        Dictionary<string, object> Entry(Account a)
        {
            return Social(a, new Dictionary<string, object>
            {
                { "bfid", a.Bfid }, { "user", new Dictionary<string, object> { { "name", a.Name } } }, { "last_login", Millis(a.LastLogin) }, { "gid", GuildOf(a.Bfid)?.Gid ?? -1L },
            });
        }

        /// <summary>A batch of stats (JSON) on a stats session: kept, or refused when the session is unknown.</summary>
        object Stat(string body)
        {
            var batch = (Dictionary<string, object>)Json.Deserialize(body);
            string token;
            if (!_statsSessions.TryGetValue(Json.GetValue<string>(batch, "sid") ?? "", out token) || token != Json.GetValue<string>(batch, "token"))
                return Error("Unauthorized");
            foreach (Dictionary<string, object> stat in (List<object>)batch["stats"])
                Stats.Enqueue(stat);
            return new Dictionary<string, object>();
        }

        object Answer(string path, Dictionary<string, string> form)
        {
            if (path == "/auth/create_session")
            {
                string sid = Guid.NewGuid().ToString("N");
                _statsSessions[sid] = Guid.NewGuid().ToString("N");
                return new Dictionary<string, object> { { "sid", sid }, { "token", _statsSessions[sid] } };
            }
            if (path.StartsWith("/account/"))
            {
                var auth = (Dictionary<string, object>)Json.Deserialize(form.GetValueOrDefault("auth") ?? "{}");
                var signedIn = SignedIn(auth);
                switch (path)
                {
                    case "/account/create_guest_account":
                        var guest = new Account { Bfid = _nextBfid++, Token = Guid.NewGuid().ToString("N"), LastLogin = DateTime.UtcNow };
                        guest.Name = "Guest" + guest.Bfid;
                        _accounts[guest.Bfid] = guest;
                        return new Dictionary<string, object> { { "bfid", guest.Bfid.ToString() }, { "token", guest.Token } };
                    case "/account/authenticate":
                        long bound;
                        if (auth.ContainsKey("bfid"))
                            return signedIn != null ? new Dictionary<string, object> { { "bfid", signedIn.Bfid.ToString() }, { "token", signedIn.Token } } : Error("Unauthorized");
                        if (!_bindings.TryGetValue(Json.GetValue<string>(auth, "provider") + ":" + Json.GetValue<string>(auth, "uuid"), out bound))
                            return Error("UnboundProviderUUID");
                        return new Dictionary<string, object> { { "bfid", bound.ToString() }, { "token", _accounts[bound].Token } };
                    case "/account/create_auth_binding":
                        if (signedIn == null)
                            return Error("Unauthorized");
                        var binding = Json.Deserialize(form.GetValueOrDefault("binding") ?? "{}");
                        string key = Json.GetValue<string>(binding, "provider") + ":" + Json.GetValue<string>(binding, "uuid");
                        if (_bindings.TryGetValue(key, out bound) && bound != signedIn.Bfid && !form.ContainsKey("merge"))
                            return new Dictionary<string, object> { { "error", "ExistingAuthBinding" }, { "bfid", bound.ToString() } };
                        _bindings[key] = signedIn.Bfid;
                        signedIn.Token = Guid.NewGuid().ToString("N");
                        return new Dictionary<string, object> { { "token", signedIn.Token } };
                }
            }
            else if (path == "/game/session/start")
            {
                var a = Find(form.GetValueOrDefault("bfid"));
                if (a == null || a.Token != form.GetValueOrDefault("token"))
                    return Error("Unauthorized");
                string sid = Guid.NewGuid().ToString("N");
                _sessions[sid] = a.Bfid;
                a.LastLogin = DateTime.UtcNow;
                return new Dictionary<string, object> { { "sid", sid }, { "server_time", Millis(Now) } };
            }
            else if (path.StartsWith("/game/"))
            {
                long me;
                if (!_sessions.TryGetValue(form.GetValueOrDefault("sid") ?? "", out me))
                    return Error("invalid_session");
                CupsEnded();
                return Mail(path, _accounts[me], form) ?? Events(path, _accounts[me], form) ?? Shared(path, _accounts[me], form) ?? Boards(path, _accounts[me], form) ?? Game(path, _accounts[me], form) ?? new Dictionary<string, object> { { "server_time", Millis(Now) } };
            }
            return new Dictionary<string, object> { { "error", "notfound" }, { "code", 404L } };
        }

        /// <summary>A session request of player me; null is a plain acceptance.</summary>
        object Game(string path, Account me, Dictionary<string, string> form)
        {
            Account other = form.ContainsKey("name") ? _accounts.Values.FirstOrDefault(a => a.Name == form["name"]) : Find(form.GetValueOrDefault("bfid"));
            if (path.StartsWith("/game/guild/")) return Guild(path.Substring(12), me, form);
            if (path.StartsWith("/game/chat/")) return Chat(path.Substring(11), me, form);
            switch (path)
            {
                case "/game/command":
                    // Read once with the game's serializer (an unreadable command is a bad request); named null when not a named command.
                    var command = BFDeserializer.Base64DecodeAndDeserialize<object>(SerializableTypes.Instance, form.GetValueOrDefault("command"));
                    var named = command as NamedCommand;
                    MailCommand(me, named);
                    if (SecondGuild(me, named))
                        return Error("already_in_guild");
                    Command(me, named);
                    Played(me, named);
                    Acted(me, command as AnonymousActionCommand);
                    return null;
                case "/game/client_exception":
                    return null;
                case "/game/friends/list":
                    return FriendList(me);
                case "/game/friends/data":
                    return other != null ? Entry(other) : Error("notfound");
                case "/game/profile":
                    return other != null ? Profile(other) : Error("notfound");
                case "/game/mail/send_guild":
                    foreach (var member in GuildOf(me.Bfid)?.Members.Keys.Where(b => b != me.Bfid) ?? Enumerable.Empty<long>())
                        Deliver(member, new Dictionary<string, object> { { "type", "msg_guild" }, { "sub", form.GetValueOrDefault("subject") }, { "msg", form.GetValueOrDefault("body") },
                            { "from", new Dictionary<string, object> { { "bfid", me.Bfid }, { "user", me.Name } } } });
                    return null;
                case "/game/friends/invite":
                    if (other == null || other == me)
                        return Error("notfound");
                    if (other.Invited.Remove(me.Bfid))
                    {
                        me.Friends.Add(other.Bfid);
                        other.Friends.Add(me.Bfid);
                        Deliver(other.Bfid, new Dictionary<string, object> { { "type", "acc" }, { "from", new Dictionary<string, object> { { "bfid", me.Bfid }, { "user", me.Name } } } }); // invite accepted
                    }
                    else if (!me.Friends.Contains(other.Bfid) && me.Invited.Add(other.Bfid))
                    {
                        Deliver(other.Bfid, new Dictionary<string, object> { { "type", "inv" }, { "from", new Dictionary<string, object> { { "bfid", me.Bfid }, { "user", me.Name } } } }); // friend invite
                    }
                    return null;
                case "/game/friends/remove":
                    if (other == null || !me.Friends.Remove(other.Bfid))
                        return Error("notfound");
                    other.Friends.Remove(me.Bfid);
                    return null;
                case "/game/replays/check":
                    // No battle replays are kept: every key asked about is gone.
                    return ((List<object>)Json.Deserialize(form.GetValueOrDefault("keys") ?? "[]")).ToDictionary(k => (string)k, k => (object)false);
                case "/game/purchase/ticket":
                    string pid = Guid.NewGuid().ToString("N");
                    _tickets.Add(pid);
                    return new Dictionary<string, object> { { "pid", pid } };
                case "/game/purchase/verify":
                    // The store stand-in never pays, so no receipt is ever valid.
                    return Error(_tickets.Remove(form.GetValueOrDefault("pid") ?? "") ? "receipt_invalid" : "notfound");
            }
            return new Dictionary<string, object> { { "error", "notfound" }, { "code", 404L } };
        }
    }
}
