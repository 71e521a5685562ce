using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A named group of value definitions; its live form is a ValueCollection.
	/// </summary>
	public class ProtoValueCollection : ProtoValue, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema(".*", Parse.As.Type)]
		public Dictionary<string, IProtoValue> Values;

		/// <summary>
		/// What scripts read as the collection's "value".
		/// </summary>
		[ProtoSchema("@value", Parse.As.Type)]
		public Expression Value;

		/// <summary>
		/// A shared collection is stored on the server under the key SharedKey gives for the
		/// evaluated SharedKeyParams ("params"), in the schema SharedSchemaID.
		/// </summary>
		[ProtoSchema("@shared_key", Parse.As.Type)]
		public Expression SharedKey;

		[ProtoSchema(".shared_params@*", Parse.As.Type)]
		public Dictionary<string, Expression> SharedKeyParams;

		[ProtoSchema("@shared_fetch", Parse.As.Type)]
		public Expression SharedKeyFetch;

		[ProtoSchema("@shared_lifetime", Parse.As.Type)]
		public Expression SharedLifetime;

		[ProtoSchema("@shared_schema_id", Parse.As.Type)]
		public int SharedSchemaID;

		/// <summary>
		/// Scripts read the definitions by name, e.g. a proto's function values invoked with (context, args...).
		/// </summary>
		public override bool ScriptTryGet(object key_, out object result_)
		{
			IProtoValue value = null;
			bool found = Values != null && key_ != null && Values.TryGetValue(key_.ToString(), out value);
			result_ = value;
			return found;
		}

		/// <summary>
		/// The admin settings of the values that have them, by value name.
		/// </summary>
		public Dictionary<string, object> GetAdmins(IScriptInspectable context_)
		{
			var result = new Dictionary<string, object>();
			if (Values == null) return result;
			foreach (var pair in Values)
			{
				var value = pair.Value as ProtoValue;
				if (value != null && value.Admin != null) result[pair.Key] = value.Admin.Evaluate(pair.Key, context_);
			}
			return result;
		}

		public byte VERSION { get { return 0; } }

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Values != null) serializer_.SerializeMember("Values", Values);
			if (Value != null) serializer_.SerializeMember("Value", Value);
			if (SharedKey != null) serializer_.SerializeMember("SharedKey", SharedKey);
			if (SharedKeyParams != null) serializer_.SerializeMember("SharedKeyParams", SharedKeyParams);
			if (SharedKeyFetch != null) serializer_.SerializeMember("SharedKeyFetch", SharedKeyFetch);
			if (SharedLifetime != null) serializer_.SerializeMember("SharedLifetime", SharedLifetime);
			if (SharedSchemaID != 0) serializer_.SerializeMember("SharedSchemaID", SharedSchemaID);
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Values": Values = (Dictionary<string, IProtoValue>)value_; break;
				case "Value": Value = (Expression)value_; break;
				case "SharedKey": SharedKey = (Expression)value_; break;
				case "SharedKeyParams": SharedKeyParams = (Dictionary<string, Expression>)value_; break;
				case "SharedKeyFetch": SharedKeyFetch = (Expression)value_; break;
				case "SharedLifetime": SharedLifetime = (Expression)value_; break;
				case "SharedSchemaID": SharedSchemaID = Convert.ToInt32(value_); break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
	}
}
