/*
 * Turns a map of script expressions into fetch request parameters and rewrites two special keys.
 * Shared value collections become per-schema key parameters, and any "scheduled_events" entry is
 * replaced by the simulation's time zone offset.
 */
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.RPG
{
	public static class FetchExtensions
	{
		public static Dictionary<string, object> EvaluateAsFetchParams(this Dictionary<string, Expression> expressions_, IScriptInspectable context_)
		{
			Dictionary<string, object> parameters = null;
			if (expressions_ != null)
			{
				parameters = expressions_.Evaluate(context_);

				if (parameters.ContainsKey("shared_values"))
				{
					List<ValueCollection> sharedValues = parameters.RemoveOrDefaultAs<List<ValueCollection>>("shared_values");
					// override the value to only be idParams instead of full ValueCollection info
					parameters["shared_values"] = sharedValues.GetSharedKeyParams();
				}

				// UTC offset needs to be added when on event fetches
				if (parameters.ContainsKey("scheduled_events"))
				{
					// Stays 0 when the context has no "sim", so scheduled-event fetches still send
					// a tz_offset; an offset of minus five hours becomes -18000.
					int tzOffset = 0;
					RPGSim sim = context_.ScriptGetAs<RPGSim>("sim");
					if (sim != null)
					{
						tzOffset = (int) sim.TimeZoneOffset.TotalSeconds;
					}

					// Whatever the expression produced for "scheduled_events" is discarded; only
					// the offset is sent.
					parameters["scheduled_events"] = NamedValues.Create
					(
						"tz_offset", tzOffset
					);
				}
			}

			return parameters;
		}

		public static Dictionary<int, Dictionary<string, object>> GetSharedKeyParams(this List<ValueCollection> sharedValues_)
		{
			if (sharedValues_ != null)
			{
				var result = new Dictionary<int, Dictionary<string, object>>(sharedValues_.Count);
				foreach (ValueCollection value_ in sharedValues_)
				{
					// Dictionary.Add throws if two collections have the same SharedSchemaID. A
					// null list gives null rather than an empty map.
					result.Add(value_.Proto.SharedSchemaID, value_.SharedKeyParams);
				}
				return result;
			}
			return null;
		}
	}
}
