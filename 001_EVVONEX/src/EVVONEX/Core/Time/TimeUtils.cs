using System;

namespace EVVONEX.Core.Time
{
	public static class TimeUtils
	{
		public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime FromMillisecondsSinceUnixEpoch(this long milliseconds_)
		{
			return UnixEpoch.AddMilliseconds(milliseconds_);
		}
	}

	/// <summary>
	/// When something starts and ends: In (a delay) takes precedence over At, Until over For.
	/// Any field may be null.
	/// </summary>
	public class Schedule
	{
		public DateTime? At;
		public TimeSpan? In;
		public DateTime? Until;
		public TimeSpan? For;

		public DateTime? Start(DateTime now_)
		{
			return In != null ? now_ + In.Value : At;
		}

		/// <summary>
		/// Without a start, For runs from now_.
		/// </summary>
		public DateTime? End(DateTime now_)
		{
			return Until ?? (For != null ? (Start(now_) ?? now_) + For.Value : (DateTime?)null);
		}
	}
}
