using System.Collections.Generic;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// Root of a loaded proto data set: what any game's data holds, here the server error texts.
	/// </summary>
	public class ProtoDataRoot : ProtoFields, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema(".error_messages.*", Parse.As.Type)]
		public Dictionary<string, ProtoServerError> ErrorMessages;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoDataRoot), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoDataRoot), member_, value_); }
	}
}
