/*
 * Describes a leaderboard category with a name, a localized display name and a default flag, and
 * lets it be serialized by member name and read from script. Serialize writes the base members
 * first and then only the fields that differ from their defaults. Deserialize maps those same
 * member names back and hands any other name to the base class.
 */
#region

using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

#endregion

namespace EVVONEX.PELMEVEL.RPG
{
	[RecursiveImport(true)]
	public class ProtoLeaderboardCategory : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoName]
		public string Name;
		[ProtoSchema("@display_name")]
		public EVVONEX.Core.Localization.LocalizedString DisplayName;
		[ProtoSchema("@is_default")]
		public Boolean IsDefault = false;

		public byte VERSION { get { return 0; } }

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);

			// Null or false fields are skipped, so on load they keep their initial values: null,
			// or false for IsDefault.
			if (this.Name != null)
			{
				serializer_.SerializeMember("Name", this.Name);
			}

			if (this.DisplayName != null)
			{
				serializer_.SerializeMember("DisplayName", this.DisplayName);
			}

			if (this.IsDefault != false)
			{
				serializer_.SerializeMember("IsDefault", this.IsDefault);
			}
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Name":
					this.Name = (string)value_;
					break;
				case "DisplayName":
					this.DisplayName = (EVVONEX.Core.Localization.LocalizedString)value_;
					break;
				case "IsDefault":
					// Unboxing requires the value to be a boxed bool; any other type throws
					// InvalidCastException, and null throws NullReferenceException.
					this.IsDefault = (Boolean)value_;
					break;
				default:
					base.Deserialize(version_, member_, value_);
					break;
			}
		}

		public object ScriptGet(object key_)
		{
			object result;
			if (ScriptTryGet(key_, out result))
			{
				return result;
			}
			throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
		}

		public bool ScriptIsSet(object key_)
		{
			// Script keys are the schema names without the "@" prefix.
			switch (key_ != null ? key_.ToString() : null)
			{
				case "display_name":
				case "is_default":
				case "name":
					return true;
				default:
					return false;
			}
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "display_name":
					result_ = this.DisplayName;
					return true;
				case "is_default":
					result_ = this.IsDefault;
					return true;
				case "name":
					result_ = this.Name;
					return true;
				default:
					result_ = null;
					return false;
			}
		}
	}
}
