/*
 * Defines a shared-value operation and runs it in two steps: Decode turns a client request into
 * the session keys to fetch and lock, and Execute loads the fetched records, checks requirements
 * and applies effects. Decode reads precomputed "key_params" from the request or builds them with
 * EvaluateValueSharedKeyParams, which maps each ValueCollection's SharedInstanceID to a name and
 * schema. Decode then evaluates each schema's SharedKey with that instance's key params to get a
 * session key, and groups its output by session key. Execute reads the same "names", "schemas",
 * "lock" and "params" entries that Decode produces. It rebuilds a ValueCollection for each record
 * and returns the re-serialized data of any locked collection that the effects changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;

using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoName("shared_value_operation")]
	[RecursiveImport]
	public class ProtoSharedValueOperation : ProtoObject, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// Locked collections are built under SHARED_VALUE_SCOPE and all others under
		/// READ_ONLY_VALUE_SCOPE; Execute also sets the context's "value_scope" to
		/// SHARED_VALUE_SCOPE.
		/// </summary>
		private const string SHARED_VALUE_SCOPE = "_SHARED_VALUE_SCOPE_";
		private const string READ_ONLY_VALUE_SCOPE = "_READ_ONLY_VALUE_SCOPE_";

		/// <summary>
		/// Key under "results" that holds the operation name and its errors when any requirement
		/// fails.
		/// </summary>
		public static readonly string SHARED_VALUE_ERROR_KEY = "shared_value_error";

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public int ID;

		[ProtoName]
		public string Name;

		[ProtoSchema("@*")]
		public Dictionary<string, Expression> Params;

		[ProtoSchema(".params@*")]
		public Dictionary<string, Expression> DecodeParams;

		[ProtoSchema(".fetch@sim")]
		public Expression FetchSim;

		/// <summary>
		/// The "shared_values" entry must evaluate to a map from name to ValueCollection; Decode
		/// evaluates every other entry as external fetch params.
		/// </summary>
		[ProtoSchema(".fetch@*")]
		public Dictionary<string, Expression> Fetch;

		/// <summary>
		/// Each entry evaluates to the ValueCollection to lock under that name; lock entries get a
		/// lifetime in Decode and change tracking in Execute.
		/// </summary>
		[ProtoSchema(".lock@*")]
		public Dictionary<string, Expression> Lock;

		/// <summary>
		/// Evaluated in Execute to the collections whose session keys are returned; when null,
		/// every record key is returned.
		/// </summary>
		[ProtoSchema("@return")]
		public Expression Return;

		/// <summary>
		/// Combined with EvaluateAnd, so one failing requirement marks the whole operation failed
		/// and skips Effects.
		/// </summary>
		[ProtoSchema(".requirement")]
		public List<Requirement> Requirements;

		[ProtoSchema(".errors@*")]
		public Dictionary<string, LocalizedString> Errors;

		[ProtoSchema(".effects.*")]
		public List<Effect> Effects;

		public ProtoSharedValueOperation() : base() { }

		/// <summary>
		/// Writes only members that differ from 0 or null, so absent members keep their defaults
		/// after Deserialize; the member names must match the cases in Deserialize.
		/// </summary>
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);

			if (ID != 0) { serializer_.SerializeMember("ID", ID); }
			if (Name != null) { serializer_.SerializeMember("Name", Name); }
			if (Params != null) { serializer_.SerializeMember("Params", Params); }
			if (DecodeParams != null) { serializer_.SerializeMember("DecodeParams", DecodeParams); }
			if (FetchSim != null) { serializer_.SerializeMember("FetchSim", FetchSim); }
			if (Fetch != null) { serializer_.SerializeMember("Fetch", Fetch); }
			if (Lock != null) { serializer_.SerializeMember("Lock", Lock); }
			if (Return != null) { serializer_.SerializeMember("Return", Return); }
			if (Requirements != null) { serializer_.SerializeMember("Requirements", Requirements); }
			if (Errors != null) { serializer_.SerializeMember("Errors", Errors); }
			if (Effects != null) { serializer_.SerializeMember("Effects", Effects); }
		}
		/// <summary>
		/// Unknown member names go to the base class, and version_ is ignored for this class's own
		/// members. Convert.ToInt32 accepts any boxed numeric type for ID.
		/// </summary>
		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "ID": { ID = Convert.ToInt32(value_); break; }
				case "Name": { Name = (string)value_; break; }
				case "Params": { Params = (Dictionary<string, Expression>)value_; break; }
				case "DecodeParams": { DecodeParams = (Dictionary<string, Expression>)value_; break; }
				case "FetchSim": { FetchSim = (Expression)value_; break; }
				case "Fetch": { Fetch = (Dictionary<string, Expression>)value_; break; }
				case "Lock": { Lock = (Dictionary<string, Expression>)value_; break; }
				case "Return": { Return = (Expression)value_; break; }
				case "Requirements": { Requirements = (List<Requirement>)value_; break; }
				case "Errors": { Errors = (Dictionary<string, LocalizedString>)value_; break; }
				case "Effects": { Effects = (List<Effect>)value_; break; }
				default: { base.Deserialize(version_, member_, value_); break; }
			}
		}

		/// <summary>
		/// Keys are matched on their ToString text and are case-sensitive: "requirement" is
		/// singular, and ID, Name and DecodeParams have no key. A null or unknown key throws
		/// ArgumentException.
		/// </summary>
		public object ScriptGet(object key_)
		{
			switch (key_ == null ? null : key_.ToString())
			{
				case "effects": { return Effects; }
				case "errors": { return Errors; }
				case "fetch": { return Fetch; }
				case "fetchsim": { return FetchSim; }
				case "lock": { return Lock; }
				case "requirement": { return Requirements; }
				case "return": { return Return; }
				case "params": { return Params; }
				default: throw new ArgumentException(key_ == null ? "<null>" : key_.ToString());
			}
		}
		/// <summary>
		/// Reports true for the eight script keys even when the field behind one of them is null.
		/// </summary>
		public bool ScriptIsSet(object key_)
		{
			switch (key_ == null ? null : key_.ToString())
			{
				case "effects": { return true; }
				case "errors": { return true; }
				case "fetch": { return true; }
				case "fetchsim": { return true; }
				case "lock": { return true; }
				case "requirement": { return true; }
				case "return": { return true; }
				case "params": { return true; }
				default: return false;
			}
		}
		/// <summary>
		/// Non-throwing form of ScriptGet: an unknown or null key gives false and a null result.
		/// </summary>
		public bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ == null ? null : key_.ToString())
			{
				case "effects": { result_ = Effects; return true; }
				case "errors": { result_ = Errors; return true; }
				case "fetch": { result_ = Fetch; return true; }
				case "fetchsim": { result_ = FetchSim; return true; }
				case "lock": { result_ = Lock; return true; }
				case "requirement": { result_ = Requirements; return true; }
				case "return": { result_ = Return; return true; }
				case "params": { result_ = Params; return true; }
				default: { result_ = null; return false; }
			}
		}

		/// <summary>
		/// Returns null when neither fetch nor lock evaluates to a map. Otherwise "names" and
		/// "schemas" are keyed by instance ID, with "fetch" and/or "lock" holding each instance's
		/// SharedKeyParams. Example: fetch {"bank": collection with instance 7, schema 3} and a
		/// null Lock give names {7:"bank"}, schemas {7:3}, fetch {7: its key params}.
		/// </summary>
		public Dictionary<string, object> EvaluateValueSharedKeyParams(IScriptInspectable context_)
		{
			Dictionary<string, ValueCollection> fetch = Fetch.GetOrDefault("shared_values", null).EvaluateAs<Dictionary<string, ValueCollection>>(context_);
			// A null Lock gives a null lock map; Fetch without a "shared_values" entry gives a
			// null expression instead.
			Dictionary<string, ValueCollection> @lock = Lock == null ? null : Lock.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Evaluate(context_).CastToType<ValueCollection>());

			if (fetch != null || @lock != null)
			{
				// Fetch and lock entries share the keys and schemas maps, so both sizes are summed
				// for its capacity.
				Dictionary<int, string> keys = new Dictionary<int, string>((fetch == null ? 0 : fetch.Count) + (@lock == null ? 0 : @lock.Count));
				Dictionary<int, int> schemas = new Dictionary<int, int>(keys.Count);
				Dictionary<string, object> result = new Dictionary<string, object>(4) { { "names", keys }, { "schemas", schemas } };

				if (fetch != null)
				{
					Dictionary<int, Dictionary<string, object>> fetchParams = new Dictionary<int, Dictionary<string, object>>(fetch.Count);

					foreach (KeyValuePair<string, ValueCollection> kvp in fetch)
					{
						// Null collections are skipped and get no name, schema or params entry.
						if (kvp.Value == null) { continue; }

						int instanceID = kvp.Value.SharedInstanceID;
						string key = kvp.Key;
						Dictionary<string, object> keyParams = kvp.Value.SharedKeyParams;

						// Add throws ArgumentException when an instance ID appears twice,
						// including once under fetch and once under lock.
						keys.Add(instanceID, key);
						schemas.Add(instanceID, kvp.Value.Proto.SharedSchemaID);
						fetchParams.Add(instanceID, keyParams);
					}

					result["fetch"] = fetchParams;
				}

				if (@lock != null)
				{
					Dictionary<int, Dictionary<string, object>> lockParams = new Dictionary<int, Dictionary<string, object>>(@lock.Count);

					foreach (KeyValuePair<string, ValueCollection> kvp in @lock)
					{
						if (kvp.Value == null) { continue; }

						int instanceID = kvp.Value.SharedInstanceID;
						string key = kvp.Key;
						Dictionary<string, object> keyParams = kvp.Value.SharedKeyParams;

						keys.Add(instanceID, key);
						schemas.Add(instanceID, kvp.Value.Proto.SharedSchemaID);
						lockParams.Add(instanceID, keyParams);
					}

					result["lock"] = lockParams;
				}

				return result;
			}

			return null;
		}

		/// <summary>
		/// Returns, keyed by session key, the name, schema ID and instance ID of each shared
		/// collection. It also returns the fetch key list, a lock map from session key to lifetime
		/// in seconds, the merged params and the external fetch params.
		/// </summary>
		public Dictionary<string, object> Decode(Dictionary<string, object> request_, Dictionary<string, object> externalIDs_, RPGSim sim_)
		{
			Context context = new Context(new object[] { sim_ == null ? ScriptFunctions.Context : sim_.Context });

			// Without a sim the game data is placed in the context directly; with a sim the bfid
			// and gid ids are built from the player, and both are null when there is no player.
			if (sim_ == null) { context.Set(RPGData.ScriptNames, RPGData.LoadedData); }
			else if (externalIDs_ == null)
			{
				externalIDs_ = NamedValues.Create(
					"bfid", sim_.Player == null ? null : sim_.Player.BFID,
					"gid", sim_.Player == null ? (object)null : sim_.Player.ScriptInspect<int>("guild", "params", "guild_id"));
			}

			// Set even when null, which happens when there is no sim and no externalIDs_.
			context.Set("ids", externalIDs_);

			Dictionary<string, object> parameters = request_.GetOrDefaultAs<Dictionary<string, object>>("params", null);
			// The request's params are imported before key params are evaluated, so the Fetch and
			// Lock expressions can read them.
			if (parameters != null) { context.Import(parameters); }
			// Precomputed "key_params" in the request take priority; otherwise they are evaluated
			// here, and are null when there is nothing to fetch or lock.
			Dictionary<string, object> sharedKeyParams = request_.GetOrDefaultAs<Dictionary<string, object>>("key_params", null) ?? EvaluateValueSharedKeyParams(context);
			Dictionary<int, string> keys = sharedKeyParams.GetOrDefaultAs<Dictionary<int, string>>("names", null);
			Dictionary<string, string> sessionKeys = new Dictionary<string, string>(keys == null ? 0 : keys.Count);
			Dictionary<string, int> sessionSchemas = new Dictionary<string, int>(sessionKeys.Count);
			Dictionary<string, int> sessionKeyIDs = new Dictionary<string, int>(sessionKeys.Count);
			List<string> fetchKeys = null;
			Dictionary<string, int> lockKeys = null;

			if (sharedKeyParams != null)
			{
				Dictionary<int, string> names = sharedKeyParams.GetOrDefaultAs<Dictionary<int, string>>("names", null);
				Dictionary<int, int> schemas = sharedKeyParams.GetOrDefaultAs<Dictionary<int, int>>("schemas", null);
				// A child context, so the per-instance "params" set in the loops below lands on
				// dataContext and not on context, which later evaluates DecodeParams and the
				// external fetch.
				Context dataContext = new Context(new object[] { context });
				IDictionary fetch = sharedKeyParams.GetOrDefaultAs<IDictionary>("fetch", null);
				IDictionary @lock = sharedKeyParams.GetOrDefaultAs<IDictionary>("lock", null);

				if (fetch != null)
				{
					fetchKeys = new List<string>(fetch.Count);

					foreach (DictionaryEntry entry in fetch)
					{
						int instanceID = entry.Key.CastToType<int>();
						// The names and schemas indexers throw KeyNotFoundException when a fetch
						// instance ID has no entry in them.
						string name = names[instanceID];
						int schemaID = schemas[instanceID];
						ProtoValueCollection schema = RPGData.LoadedData.SharedValueCollections[schemaID];
						object parameter = entry.Value;
						dataContext.Set("params", parameter);
						string sharedKey = schema.SharedKey.EvaluateAs<string>(dataContext);

						// A session key produced twice, within fetch or across fetch and lock,
						// makes the Add calls throw ArgumentException.
						fetchKeys.Add(sharedKey);
						sessionKeyIDs.Add(sharedKey, instanceID);
						sessionKeys.Add(sharedKey, name);
						sessionSchemas.Add(sharedKey, schemaID);
					}
				}

				if (@lock != null)
				{
					lockKeys = new Dictionary<string, int>(@lock.Count);

					foreach (DictionaryEntry entry in @lock)
					{
						int instanceID = entry.Key.CastToType<int>();
						string name = names[instanceID];
						int schemaID = schemas[instanceID];
						ProtoValueCollection schema = RPGData.LoadedData.SharedValueCollections[schemaID];
						object parameter = entry.Value;
						dataContext.Set("params", parameter);
						string sharedKey = schema.SharedKey.Evaluate(dataContext).CastToType<string>();

						// The lifetime defaults to a zero TimeSpan and is truncated to whole
						// seconds: 90.7 seconds becomes 90.
						lockKeys.Add(sharedKey, (int)schema.SharedLifetime.EvaluateAs<TimeSpan>(dataContext, default(TimeSpan)).TotalSeconds);
						sessionKeyIDs.Add(sharedKey, instanceID);
						sessionKeys.Add(sharedKey, name);
						sessionSchemas.Add(sharedKey, schemaID);
					}
				}
			}

			Dictionary<string, Expression> fetchExpressions = Fetch;

			// "shared_values" was already handled through key params; Remove is called on the
			// CopyOrNew result, not on Fetch itself.
			if (fetchExpressions != null && fetchExpressions.ContainsKey("shared_values"))
			{
				fetchExpressions = fetchExpressions.CopyOrNew();
				fetchExpressions.Remove("shared_values");
			}

			return new Dictionary<string, object>
			{
				{ "id", request_.GetOrDefaultAs<string>("id", null) },
				{ "names", sessionKeys },
				{ "schemas", sessionSchemas },
				{ "ids", sessionKeyIDs },
				{ "params", DecodeParams.Evaluate(context).Merge(parameters) },
				{ "external_fetch", fetchExpressions.EvaluateAsFetchParams(context) },
				{ "fetch", fetchKeys },
				{ "lock", lockKeys },
			};
		}

		/// <summary>
		/// Each record is keyed by session key and holds a Base64 BF-serialized value map. Each one
		/// is rebuilt as a ValueCollection and bound in the context under its collection name, so
		/// requirements, effects and Return can refer to it by that name.
		/// </summary>
		public Dictionary<string, object> Execute(Dictionary<string, object> operation_, Dictionary<string, object> records_, Dictionary<string, object> fetched_)
		{
			Context root = new Context(new object[] { ScriptFunctions.Context });
			root.Set(RPGData.ScriptNames, RPGData.LoadedData);

			Dictionary<string, object> parameters = operation_.GetOrDefaultAs<Dictionary<string, object>>("params", null);
			// Lookups go to the operation's params first, then the fetched data, then the root
			// with the script functions and loaded game data.
			Context context = new Context(new object[] { parameters, fetched_, root });
			context.Set("value_scope", SHARED_VALUE_SCOPE);
			context.Set("now", DateTime.UtcNow);
			context.Set("fetched", fetched_);

			Dictionary<string, int> lockKeys = operation_.GetOrDefaultAs<Dictionary<string, int>>("lock", null);
			Dictionary<string, string> sessionNames = operation_.GetOrDefaultAs<Dictionary<string, string>>("names", null);
			Dictionary<string, int> sessionSchemas = operation_.GetOrDefaultAs<Dictionary<string, int>>("schemas", null);
			Dictionary<ValueCollection, string> sharedKeys = new Dictionary<ValueCollection, string>();
			HashSet<ValueCollection> changedValueCollections = new HashSet<ValueCollection>();

			foreach (KeyValuePair<string, object> record in records_)
			{
				string key = record.Key;
				// A key missing from "schemas" falls back to schema 0, so unless a collection is
				// registered under 0 the loop throws "Invalid Shared Value Collection ID".
				int schemaID = sessionSchemas.GetOrDefault(key, 0);
				ProtoValueCollection sharedValueCollection = RPGData.LoadedData.SharedValueCollections.GetOrDefaultAs<ProtoValueCollection>(schemaID, null);

				if (sharedValueCollection != null)
				{
					string sharedValueCollectionName = sessionNames.GetOrDefault(key, (string)null);
					if (!sharedValueCollectionName.IsNullOrEmpty())
					{
						string sharedValueCollectionData = record.Value as string;
						// An empty or null record gives null serialized values, so the collection
						// starts from the schema's Values alone.
						Dictionary<string, object> serializedValues = (sharedValueCollectionData.IsNullOrEmpty()) ? null : BFDeserializer.Base64DecodeAndDeserialize<Dictionary<string, object>>(SerializableTypes.Instance, sharedValueCollectionData);
						bool isLocked = lockKeys.ContainsKey(key);
						string scopeName = (isLocked) ? SHARED_VALUE_SCOPE : READ_ONLY_VALUE_SCOPE;

						// Stored values are loaded before Initialize is called with the schema's
						// Values definitions, and both use the same scope name.
						ValueCollection values = new ValueCollection(root, scopeName, null);
						values.LoadSerializedValues(serializedValues);
						values.Initialize(sharedValueCollection.Values, root, null, null, scopeName);
						context.Set(sharedValueCollectionName, values);

						// Only locked collections are tracked; changes to read-only collections
						// never reach "modified".
						if (isLocked) { values.OnChange += () => changedValueCollections.Add(values); }

						// Maps each collection back to its session key for the "modified" and
						// "session_data_keys" outputs.
						sharedKeys[values] = key;
					}
					else { throw new InvalidOperationException("No name found for key: " + key); }
				}
				else { throw new InvalidOperationException("Invalid Shared Value Collection ID: " + schemaID); }
			}

			Dictionary<string, object> modified = null;
			List<string> resultingKeys = null;
			List<LocalizedString> errors = new List<LocalizedString>();
			bool failed = !Requirements.EvaluateAnd(context, errors);

			if (!failed)
			{
				// Effects run only when every requirement holds, so a failed operation never has
				// "modified".
				Effects.ExecuteAll(context);

				if (changedValueCollections.Count > 0)
				{
					modified = new Dictionary<string, object>(changedValueCollections.Count);

					foreach (ValueCollection collection in changedValueCollections)
					{
						// Each changed collection is re-serialized in full with
						// GetSerializedValues(false) and Base64-encoded under its session key.
						modified.Add(sharedKeys[collection], BFSerializer.SerializeAndBase64Encode(SerializableTypes.Instance, collection.GetSerializedValues(false), null, null));
					}
				}
			}

			if (Return != null)
			{
				// Evaluated even when the requirements failed; a collection not built from
				// records_ has no entry in sharedKeys and makes the indexer throw.
				resultingKeys = Return.EvaluateAsArray<ValueCollection>(context).Select(v => sharedKeys[v]).ToList();
			}
			else { resultingKeys = records_.Keys.ToList(); } // Return everything by default.

			Dictionary<string, object> result = new Dictionary<string, object>(4)
			{
				{ "failed", failed },
				{ "session_data_keys", resultingKeys }
			};

			if (modified != null) { result["modified"] = modified; }
			// On failure "results" holds {shared_value_error: {op: Name, errors: [...]}}, with the
			// requirement errors converted to strings.
			if (failed) { result["results"] = NamedValues.Create(SHARED_VALUE_ERROR_KEY, NamedValues.Create("op", Name, "errors", errors.ToStrings())); }

			return result;
		}
	}
}
