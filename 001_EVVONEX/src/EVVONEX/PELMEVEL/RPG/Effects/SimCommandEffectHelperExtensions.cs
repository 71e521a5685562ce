/*
 * Routes a server Response to one of two script effects: on success the response JSON is queued
 * under "response", on error the code and message are queued under "error_code" and
 * "error_message". A null effect for the chosen branch means nothing is queued.
 */
using System.Collections.Generic;

using UnityEngine;

using EVVONEX.Core;
using EVVONEX.Core.Values;
using EVVONEX.Core.BFScript;

using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;
using EVVONEX.Server;


namespace EVVONEX.PELMEVEL.RPG.Effects
{
	public static class SimCommandEffectHelperExtensions
	{
		public static void DispatchResponse(this Response resp_, IScriptInspectable context_, ProtoEffect onSuccess_, ProtoEffect onError_)
		{
			if (!resp_.IsError)
			{
				if (onSuccess_ != null)
				{
					onSuccess_.Queue(context_, "response", resp_.JSONObject);
				}
			}
			else
			{
				if (onError_ != null)
				{
					onError_.Queue(context_, "error_code", resp_.ErrorResponseCode, "error_message", resp_.ErrorMessage);
				}
			}
		}
	}
}
