using System.Collections.Generic;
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

		public byte VERSION { get { return 0; } }

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Values != null) serializer_.SerializeMember("Values", Values);
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Values": Values = (Dictionary<string, IProtoValue>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
	}
}
