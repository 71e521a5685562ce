// Stand-in for the game server's mailbox (not rebuilt): each player's messages in memory, in the game's mail format
// (msgid, type, sent, to, from, sub, msg, gifts, read). Mail comes from other players (Deliver, e.g. guild mail) and from
// the system: SystemMail.json next to the program, read at the start, lists messages each player receives a number of
// seconds ("after") past the first time the player asks for mail. The unread count is computed from the box; a
// "process_mail" command that the client sends marks its message read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.Mail;
using EVVONEX.PELMEVEL.RPG;
using MiniJSON;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        readonly Dictionary<long, List<Dictionary<string, object>>> _inboxes = new Dictionary<long, List<Dictionary<string, object>>>();
        readonly Dictionary<long, DateTime> _mailSince = new Dictionary<long, DateTime>();
        List<object> _systemMail;
        long _nextMessage = 1;

        /// <summary>The stand-in's clock: the real time moved on by ClockOffset (set to play a given hour, e.g. just before midnight).</summary>
        public TimeSpan ClockOffset;
        DateTime Now { get { return DateTime.UtcNow + ClockOffset; } }

        /// <summary>The system messages every player receives, each with its "after" (seconds); read once from SystemMail.json.</summary>
        List<object> SystemMail
        {
            get
            {
                var file = Path.Combine(AppContext.BaseDirectory, "SystemMail.json");
                return _systemMail ?? (_systemMail = File.Exists(file) ? (List<object>)Json.Deserialize(File.ReadAllText(file)) : new List<object>());
            }
        }

        /// <summary>Puts message in bfid's inbox, unread; its id, sending time, recipient and a system sender are filled in when missing.</summary>
        public void Deliver(long bfid, Dictionary<string, object> message)
        {
            var copy = new Dictionary<string, object>(message);
            copy["msgid"] = copy.TryGetValue("msgid", out var id) ? id : "m" + _nextMessage++;
            copy["to"] = bfid;
            copy["read"] = false;
            if (!copy.ContainsKey("sent")) copy["sent"] = Millis(Now);
            if (!copy.ContainsKey("from")) copy["from"] = new Dictionary<string, object> { { "bfid", 0L }, { "user", "system" } };
            Inbox(bfid).Add(copy);
        }

        List<Dictionary<string, object>> Inbox(long bfid)
        {
            List<Dictionary<string, object>> box;
            if (!_inboxes.TryGetValue(bfid, out box)) _inboxes[bfid] = box = new List<Dictionary<string, object>>();
            return box;
        }

        /// <summary>The player's box, after the system messages now due have arrived.</summary>
        List<Dictionary<string, object>> MailOf(Account me)
        {
            if (!_mailSince.ContainsKey(me.Bfid)) _mailSince[me.Bfid] = Now;
            var box = Inbox(me.Bfid);
            for (int i = 0; i < SystemMail.Count; i++)
            {
                var message = (Dictionary<string, object>)SystemMail[i];
                var due = _mailSince[me.Bfid].AddSeconds(Convert.ToDouble(message.GetValueOrDefault("after") ?? 0L));
                string id = "system" + i;
                if (due > Now || box.Any(m => (string)m["msgid"] == id)) continue;
                var copy = message.Where(p => p.Key != "after").ToDictionary(p => p.Key, p => p.Value);
                copy["msgid"] = id;
                copy["sent"] = Millis(due);
                Deliver(me.Bfid, copy);
            }
            return box;
        }

        /// <summary>The mailbox's requests of player me; null when the path is not one of them.</summary>
        object Mail(string path, Account me, Dictionary<string, string> form)
        {
            switch (path)
            {
                case "/game/mail/unread_count":
                    return new Dictionary<string, object> { { "count", (long)MailOf(me).Count(m => !(bool)m["read"]) } };
                case "/game/mail/inbox":
                    return new Dictionary<string, object> { { "messages", MailOf(me).Select(m => (object)m).ToList() } };
            }
            return null;
        }

        /// <summary>A command the client ran: a processed mail message is read from then on.</summary>
        void MailCommand(Account me, NamedCommand named)
        {
            var message = named != null && named.Name == "process_mail" ? named.Params.GetValueOrDefault("message") as MailMessage : null;
            var stored = message != null ? Inbox(me.Bfid).FirstOrDefault(m => (string)m["msgid"] == message.ID) : null;
            if (stored != null) stored["read"] = true;
        }
    }
}
