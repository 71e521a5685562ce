// Stand-in for the game server's shared values (not rebuilt): it keeps each shared record (a shared collection's values,
// the game's base64 BF record) by its shared key, one for all players, in memory. "/game/shared/execute" runs an operation the
// client's sim decoded (its "modify_shared_state" event) with the game's own ProtoSharedValueOperation: the operation is the
// data's one with the payload's "id", run on the records of the keys it fetches and locks; the records it changed are kept,
// and the reply is its result (failed, session_data_keys, modified, results).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using MiniJSON;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        readonly Dictionary<string, string> _sharedRecords = new Dictionary<string, string>();

        /// <summary>The operation's result; null when the path is another.</summary>
        object Shared(string path, Account me, Dictionary<string, string> form)
        {
            if (path != "/game/shared/execute") return null;
            // Run alone, the stand-in reads the game's data as the client does.
            var data = RPGData.LoadedData ?? (RPGData.LoadedData = BFDeserializer.Deserialize<RPGData>(SerializableTypes.Instance, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ProtoData.bytes"))));
            var payload = Json.Deserialize(form.GetValueOrDefault("payload") ?? "{}") as Dictionary<string, object> ?? new Dictionary<string, object>();
            var operation = data.RPGSimCommands.Values.SelectMany(c => c.Effects ?? new List<Effect>())
                .Concat(data.ProtoSimObjects.Values.Where(o => o.EventHandlers != null && o.EventHandlers.EventHandlers != null)
                    .SelectMany(o => o.EventHandlers.EventHandlers.Values.SelectMany(h => h.Effects ?? new List<Effect>())))
                .OfType<ModifySharedValuesEffect>().Select(e => e.Operation).FirstOrDefault(o => o.ID.ToString() == Convert.ToString(payload.GetValueOrDefault("id")));
            if (operation == null || !payload.ContainsKey("names")) return Error("notfound");
            Dictionary<string, T> Typed<T>(string key) => (payload.GetValueOrDefault(key) as Dictionary<string, object> ?? new Dictionary<string, object>())
                .ToDictionary(p => p.Key, p => (T)Convert.ChangeType(p.Value, typeof(T)));
            var decoded = new Dictionary<string, object>(payload) { ["names"] = Typed<string>("names"), ["schemas"] = Typed<int>("schemas"), ["lock"] = Typed<int>("lock") };
            var records = ((Dictionary<string, string>)decoded["names"]).Keys.ToDictionary(k => k, k => (object)_sharedRecords.GetValueOrDefault(k, ""));
            var result = operation.Execute(decoded, records, new Dictionary<string, object>());
            foreach (var record in result.GetValueOrDefault("modified") as Dictionary<string, object> ?? new Dictionary<string, object>())
                _sharedRecords[record.Key] = (string)record.Value;
            return result;
        }
    }
}
