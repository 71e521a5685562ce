using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG.Generated;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// How game values go into JSON for the server.
	/// </summary>
	public static class RPGJson
	{
		/// <summary>
		/// Numbers for fixed-point values and spans (seconds), ISO text for times, the ID of a
		/// proto, the dictionary of a generated object and the current value of a gettable; other
		/// values are left as they are.
		/// </summary>
		public static object CustomSerializer(object value_)
		{
			if (value_ is FixedPointNumber) return (double)(FixedPointNumber)value_;
			if (value_ is DateTime) return ((DateTime)value_).ToString("o");
			if (value_ is TimeSpan) return ((TimeSpan)value_).TotalSeconds;
			var proto = value_ as ProtoSimObject;
			if (proto != null) return proto.ProtoID;
			var generated = value_ as GeneratedSimObject;
			if (generated != null) return generated.ToDictionary();
			var gettable = value_ as IGettable;
			if (gettable != null) return gettable.Get();
			return value_;
		}
	}
}
