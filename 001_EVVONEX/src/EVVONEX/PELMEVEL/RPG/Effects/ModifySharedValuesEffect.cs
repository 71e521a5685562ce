/*
 * Runs a shared-value operation as a scripted effect, either locally against the simulation or as
 * a server request from the UX session. Execute builds one request from the evaluated parameters
 * and the operation id. The context's value_scope then picks the path. The UX path reports its
 * outcome through the optional OnSucceed and OnFail effects. Serialize and Deserialize round-trip
 * the five schema fields by member name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	[ProtoData.ProtoName("modify_shared_values")]
	public class ModifySharedValuesEffect : ProtoData.Effect, Core.Serialization.IBFSerializable, Core.Serialization.IBFSerializablePackageID
	{
		[ProtoData.ProtoSchema("@dependent", ProtoData.Parse.As.Type)]
		public Expression Dependent;
		[ProtoData.ProtoSchema("@*", ProtoData.Parse.As.Type)]
		public Dictionary<string, Expression> Params;
		[ProtoData.ProtoSchema(".operation", ProtoData.Parse.As.Type)]
		public ProtoSharedValueOperation Operation;
		[ProtoData.ProtoSchema(".on_succeed", ProtoData.Parse.As.Type)]
		public ProtoEffect OnSucceed;
		[ProtoData.ProtoSchema(".on_fail", ProtoData.Parse.As.Type)]
		public ProtoEffect OnFail;

		public byte VERSION
		{
			get { return 0; }
		}

		string Core.Serialization.IBFSerializablePackageID.PackageID
		{
			get { return null; }
		}

		public void Serialize(Core.Serialization.IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			// Null members are not written, so after loading they keep their defaults. These names
			// must match the case labels in Deserialize.
			if (Dependent != null)
				serializer_.SerializeMember("Dependent", Dependent);
			if (Params != null)
				serializer_.SerializeMember("Params", Params);
			if (Operation != null)
				serializer_.SerializeMember("Operation", Operation);
			if (OnSucceed != null)
				serializer_.SerializeMember("OnSucceed", OnSucceed);
			if (OnFail != null)
				serializer_.SerializeMember("OnFail", OnFail);
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Dependent":
					Dependent = (Expression) value_;
					break;
				case "Params":
					Params = (Dictionary<string, Expression>) value_;
					break;
				case "Operation":
					Operation = (ProtoSharedValueOperation) value_;
					break;
				case "OnSucceed":
					OnSucceed = (ProtoEffect) value_;
					break;
				case "OnFail":
					OnFail = (ProtoEffect) value_;
					break;
				// Names this class does not own go to the base effect, so inherited members still
				// load.
				default:
					base.Deserialize(version_, member_, value_);
					break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			// The effect's own parameters are evaluated first, then combined with the operation's
			// parameters in the same context.
			var parameters = Params.Evaluate(context_).Merge(Operation.Params, context_);
			var opId = Operation.ID;
			var req = Core.NamedValues.Create(
				"id", opId,
				"params", parameters);
			// Any other value_scope, including a missing one, takes the local simulation path.
			if (context_.ScriptGetAs<string>("value_scope") == "UX")
				ExecuteUX(context_, req);
			else
				ExecuteSim(context_, req);
		}

		private void ExecuteSim(IScriptInspectable context_, Dictionary<string, object> req)
		{
			var sim = context_.ScriptGetAs<RPGSim>("sim");
			// Without a sim in the context the effect does nothing.
			if (sim == null)
				return;
			var server_result = Operation.Decode(req, null, sim);
			var event_ = new ServerActionEvent("modify_shared_state", server_result, Dependent.EvaluateAs(context_, true));
			sim.Publish(event_);
		}

		private void ExecuteUX(IScriptInspectable context_, Dictionary<string, object> req)
		{
			if (Hammer.Hammer.UX == null || Hammer.Hammer.UX.Session == null)
				return;
			// Key parameters are added only on the server path and only when the operation yields
			// some.
			var value_key_params = Operation.EvaluateValueSharedKeyParams(context_);
			if (value_key_params != null)
				req["key_params"] = value_key_params;
			Hammer.Hammer.UX.Session.UserRequest(Session.RPGSession.UserRequestType.Queued, "/game/shared/execute",
				(Server.Response resp) =>
				{
					// The response JSON reaches OnSucceed under "response", and the error message
					// reaches OnFail under "error".
					if (!resp.IsError)
					{
						if (OnSucceed != null)
							OnSucceed.Queue(context_, "response", resp.JSONObject);
					}
					else
					{
						if (OnFail != null)
							OnFail.Queue(context_, "error", resp.ErrorMessage);
					}
				},
				"payload", MiniJSON.Json.Serialize(req, RPGJson.CustomSerializer),
				"user", Operation.FetchSim.EvaluateAs(context_, false) ? "true" : "false");
		}

	}
}
