/*
 * Holds a chat message type's definition: its name, free-form parameter expressions, value
 * collection and the script hooks for JSON conversion and UI formatting. Serialize writes base
 * members first and then each non-null field under its C# field name. Deserialize routes those
 * same names back to the fields and hands every other name to the base class. Scripts read the
 * same six fields through snake_case keys, and unknown keys throw in ScriptGet.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.RPG
{
	[RecursiveImport(true)]
	public class ProtoChatMessage : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@type", Parse.As.Type, Import = false)]
		[ProtoName]
		public string Type;

		[ProtoSchema("@*", Parse.As.Type)]
		public Dictionary<string, Expression> Params;

		[ProtoSchema(".values", Parse.As.Type)]
		public ProtoValueCollection Values;

		[ProtoSchema(".to_json", Parse.As.Type)]
		public ProtoFunc ToJsonFunc;

		[ProtoSchema(".from_json", Parse.As.Type)]
		public ProtoEffect FromJsonEffect;

		[ProtoSchema(".format_ui", Parse.As.Type)]
		public ProtoEffect FormatUI;

		#region IBFSerializable Implementation

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			// Null fields are skipped rather than written, so after a round trip they stay null.
			// Each name string here must match a case label in Deserialize exactly, or that member
			// will fall through to base.Deserialize.
			if(Type != null) serializer_.SerializeMember("Type", Type);
			if(Params != null) serializer_.SerializeMember("Params", Params);
			if(Values != null) serializer_.SerializeMember("Values", Values);
			if(ToJsonFunc != null) serializer_.SerializeMember("ToJsonFunc", ToJsonFunc);
			if(FromJsonEffect != null) serializer_.SerializeMember("FromJsonEffect", FromJsonEffect);
			if(FormatUI != null) serializer_.SerializeMember("FormatUI", FormatUI);
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			// version_ is not examined here, only forwarded to the base; each cast throws
			// InvalidCastException if value_ has another non-null type.
			switch(member_)
			{
				case "Type":
					Type = (string)value_;
					break;
				case "Params":
					Params = (Dictionary<string, Expression>)value_;
					break;
				case "Values":
					Values = (ProtoValueCollection)value_;
					break;
				case "ToJsonFunc":
					ToJsonFunc = (ProtoFunc)value_;
					break;
				case "FromJsonEffect":
					FromJsonEffect = (ProtoEffect)value_;
					break;
				case "FormatUI":
					FormatUI = (ProtoEffect)value_;
					break;
				// Because this switch runs first, a base-class member sharing one of these six
				// names would be captured here instead of reaching the base.
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
		#endregion

		#region Scripting
		public object ScriptGet(object key_)
		{
			switch(key_?.ToString())
			{
				case "format_ui": return FormatUI;
				case "from_json": return FromJsonEffect;
				case "params": return Params;
				case "to_json": return ToJsonFunc;
				case "type": return Type;
				case "values": return Values;
				default: throw new ArgumentException(key_?.ToString() ?? "<null>");
			}
		}

		public bool ScriptIsSet(object key_)
		{
			switch(key_?.ToString())
			{
				case "format_ui": return true;
				case "from_json": return true;
				case "params": return true;
				case "to_json": return true;
				case "type": return true;
				case "values": return true;
				default: return false;
			}
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			switch(key_?.ToString())
			{
				case "format_ui": result_ = FormatUI; return true;
				case "from_json": result_ = FromJsonEffect; return true;
				case "params": result_ = Params; return true;
				case "to_json": result_ = ToJsonFunc; return true;
				case "type": result_ = Type; return true;
				case "values": result_ = Values; return true;
				default: result_ = null; return false;
			}
		}
		#endregion
	}
}
