using EVVONEX.Core;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// Values of a group of timed (scheduled) events.
	/// </summary>
	public static class TimedEventsGroup
	{
		/// <summary>
		/// The value key_ has when nothing is scheduled: the param of that name of the scheduled
		/// event group_, evaluated; null when either is missing.
		/// </summary>
		public static object GetScheduledValueDefault(RPGData protoData_, string group_, string key_)
		{
			var proto = protoData_.ScheduledEvents != null ? protoData_.ScheduledEvents.GetOrDefault(group_) : null;
			var expression = proto != null && proto.Params != null ? proto.Params.GetOrDefault(key_) : null;
			return expression != null ? expression.Evaluate(ScriptFunctions.Context) : null;
		}
	}
}
