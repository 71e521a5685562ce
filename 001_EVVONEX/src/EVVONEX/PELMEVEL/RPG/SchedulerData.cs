namespace EVVONEX.PELMEVEL.RPG {
	using System;
	using System.Collections.Generic;
	using EVVONEX.Core;

	/// <summary>Provides methods for interacting with RPG Scheduler Data</summary>
	public static class SchedulerData {
		/// <summary>
		/// Attempts to parse Scheduler Data out of a raw server data list.
		/// </summary>
		/// <param name="data_">list of Scheduled Events from server data.</param>
		/// <param name="result_">dictionary of Scheduler Entries.</param>
		/// <param name="onError_">callback to invoke on error.</param>
		/// <returns>true if successful, false otherwise.</returns>
		public static bool TryParse(List<object> data_, out Dictionary<string, SchedulerEntry> result_, Action<string> onError_) {
			// result_ stays null when the list or RPGData.LoadedData is missing, and false is
			// returned only in those two cases.
			result_ = default(Dictionary<string, SchedulerEntry>);
			if (data_ == null) {
				onError_.SafeInvoke("data_ == null");
				return false;
			}
			RPGData protoData = RPGData.LoadedData;
			if (protoData == null) {
				onError_.SafeInvoke("protoData == null");
				return false;
			}
			// Looked up once before the loop. It may be null, in which case any unknown event name
			// is treated as an error.
			var pvpSeasonsSim = protoData.SimObjectCollections.GetOrDefault("pvp_seasons");
			result_ = new Dictionary<string, SchedulerEntry>();
			SchedulerEntry entry;
			foreach(var o in data_) {
				Dictionary<string, object> entryData = o as Dictionary<string, object>;

				if (entryData == null) {
					onError_.SafeInvoke("SchedulerData.TryParse - entry in list is not an object");
					continue;
				}

				string entryID = entryData.GetOrDefaultAs<string>("id", null);
				if (string.IsNullOrEmpty(entryID)) {
					onError_.SafeInvoke("SchedulerData.TryParse - entry missing or invalid param: 'id'");
					continue;
				}

				string eventName = entryData.GetOrDefaultAs<string>("event", null);
				if (string.IsNullOrEmpty(eventName)) {
					onError_.SafeInvoke("SchedulerData.TryParse - entry missing or invalid param: 'event'");
					continue;
				}

				// verify event exists in ScheduledEvents data
				var evt = protoData.ScheduledEvents.GetOrDefault(eventName);
				if (evt == null) {
					// Events that are not regular scheduled events may instead be PvP seasons,
					// which come from a separate data collection.
					if (pvpSeasonsSim == null || !pvpSeasonsSim.ProtoSimObjects.ContainsKey(eventName)) {
						onError_.SafeInvoke("SchedulerData.TryParse - entry event Name (" + eventName + ") not found in ProtoScheduledEvents or PvP Seasons Data");
					}
					// Names missing from ScheduledEvents but present in pvp_seasons are skipped
					// without an error, so PvP seasons never produce scheduler entries here.
					continue;
				}

				// values may be absent and is passed on as null. times is required, and an empty
				// list adds nothing.
				var providedValues = entryData.GetOrDefaultAs<Dictionary<string, object>>("values", null);
				var times = entryData.GetOrDefaultAs<List<object>>("times", null);
				if (times == null) {
					onError_.SafeInvoke(string.Format("'{0}' data missing or invalid: 'times'", eventName));
					continue;
				}

				foreach(var t in times) {
					if (SchedulerEntry.TryParse(t, evt, providedValues, out entry, onError_)) {
						// Instance IDs must be unique across every event, not only within one
						// event. The first entry with an ID is kept, and later duplicates are
						// reported and dropped.
						if (entry.InstanceID == null) {
							onError_.SafeInvoke(string.Format("Scheduler entry missing or invalid param: 'id' for event: '{0}'", eventName));
						} else if (result_.ContainsKey(entry.InstanceID)) {
							onError_.SafeInvoke(string.Format("Scheduler event ID collision: '{0}' for event: '{1}'", entry.InstanceID, eventName));
						} else {
							result_.Add(entry.InstanceID, entry);
						}
					}
				}
			}

			// Bad records are reported and skipped rather than failing the parse, so true can come
			// back with a partial or empty dictionary.
			return true;
		}
	}
}
