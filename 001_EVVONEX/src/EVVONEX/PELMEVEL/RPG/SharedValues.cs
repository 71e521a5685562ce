/*
 * Resolves shared-value key strings from id parameters. In each entry's array, index 0 holds a
 * collection id and index 1 holds a parameter dictionary, which the collection's SharedKey script
 * reads as "params". Results keep the input's keys, and null arguments throw.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;



namespace EVVONEX.PELMEVEL.RPG
{
	public static class SharedValues
	{
		public static Dictionary<int, string> DecodeKeys(IScriptInspectable context_, Dictionary<int, object[]> idParams_)
		{
			if (context_ == null)
			{
				throw new ArgumentNullException("context_");
			}
			if (idParams_ == null)
			{
				throw new ArgumentNullException("idParams_");
			}

			var result = new Dictionary<int, string>(idParams_.Count);
			// A single Context is reused for every entry; "params" is overwritten before each
			// evaluation, so no entry sees another's parameters.
			Context scriptContext = new Context(context_);
			foreach (KeyValuePair<int, object[]> idParam in idParams_)
			{
				int id = idParam.Value.GetOrDefault(0).CastOrDefault(0);
				Dictionary<string, object> paramsDict = idParam.Value.GetOrDefault(1).CastOrDefault<Dictionary<string, object>>(null);

				ProtoValueCollection sharedValueCollection;
				// Entries whose id has no loaded collection are skipped, so the result can have
				// fewer entries than the input.
				if (RPGData.LoadedData.SharedValueCollections.TryGetValue(id, out sharedValueCollection))
				{
					scriptContext.Set("params", paramsDict);
					string key = sharedValueCollection.SharedKey.EvaluateAs<string>(scriptContext);
					result[idParam.Key] = key;
				}
			}
			return result;
		}
	}
}
