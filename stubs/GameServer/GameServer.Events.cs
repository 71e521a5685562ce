// Stand-in for the game server's event scheduler (not rebuilt): the schedule in Schedule.json next to the program, read at
// its start, lists the scheduled events (by the data's event name) with their times as hours from the stand-in's start;
// "/game/fetch_session_data" answers a fetch of "scheduled_events" with that schedule in the game's format (absStart, absEnd).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        readonly DateTime _started = DateTime.UtcNow;
        List<object> _schedule;

        /// <summary>The schedule: each event with its times, from Schedule.json (nothing when there is none).</summary>
        List<object> Schedule
        {
            get
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Schedule.json");
                return _schedule ?? (_schedule = File.Exists(file) ? (List<object>)Json.Deserialize(File.ReadAllText(file)) : new List<object>());
            }
        }

        /// <summary>The session data a client fetches; null when the path is another.</summary>
        object Events(string path, Account me, Dictionary<string, string> form)
        {
            if (path != "/game/fetch_session_data") return null;
            var fetch = Json.Deserialize(form.GetValueOrDefault("fetch") ?? "{}") as Dictionary<string, object> ?? new Dictionary<string, object>();
            var reply = new Dictionary<string, object> { { "server_time", Millis(Now) } };
            if (fetch.ContainsKey("scheduled_events"))
                reply["scheduled_events"] = Schedule.Cast<Dictionary<string, object>>().Select(e => (object)new Dictionary<string, object> {
                    { "id", e["id"] }, { "event", e["event"] },
                    { "times", ((List<object>)e["times"]).Cast<Dictionary<string, object>>().Select(t => (object)new Dictionary<string, object> {
                        { "id", t["id"] },
                        { "absStart", Millis(_started.AddHours(Convert.ToDouble(t["start_hours"]))) },
                        { "absEnd", Millis(_started.AddHours(Convert.ToDouble(t["end_hours"]))) } }).ToList() } }).ToList();
            return reply;
        }
    }
}
