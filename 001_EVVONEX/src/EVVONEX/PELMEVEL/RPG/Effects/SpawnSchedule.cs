/*
 * Resolves when a spawn starts and how long it lasts. A SpawnDelay from now takes priority over a
 * fixed StartTime, and an EndTime takes priority over Lifetime.
 */
using System;

namespace EVVONEX.PELMEVEL.RPG.Effects {
	public struct SpawnSchedule {
		public DateTime? StartTime;
		public DateTime? EndTime;
		public TimeSpan? SpawnDelay;
		public TimeSpan? Lifetime;

		public DateTime? DetermineStartTime(DateTime now) {
			if (SpawnDelay != null) {
				var delay = SpawnDelay;
				return now + delay;
			}

			return StartTime;
		}

		public TimeSpan? DetermineLifetime(DateTime now) {
			if (EndTime != null) {
                var start = DetermineStartTime(now);
                var end = EndTime;

				// With now 10:00, a 5-minute delay and EndTime 11:00, this gives 55 minutes. A
				// null start measures from now.
				return end - (start != null ? start.Value : now);
			}

			return Lifetime;
		}
	}
}
