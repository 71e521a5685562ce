/*
 * Holds the server error texts of a loaded data set, keyed by name. It exposes them to scripts as
 * error_messages and to the member serializer as ErrorMessages.
 */
using System.Collections.Generic;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// Root of a loaded proto data set: what any game's data holds, here the server error texts.
	/// </summary>
	public class ProtoDataRoot : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema(".error_messages.*", Parse.As.Type)]
		public Dictionary<string, ProtoServerError> ErrorMessages;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			// Only ErrorMessages is written; the base class's Serialize is not called.
			if (ErrorMessages != null) serializer_.SerializeMember("ErrorMessages", ErrorMessages);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "ErrorMessages": ErrorMessages = (Dictionary<string, ProtoServerError>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				// Other keys, including ScriptIsSet and ScriptGet lookups for them, go through the
				// base class's ScriptTryGet.
				case "error_messages": result_ = ErrorMessages; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}
}
