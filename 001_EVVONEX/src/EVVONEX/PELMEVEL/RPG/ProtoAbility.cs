using System;
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// An ability's template: what it does when added (Add), when it meets an ability it stacks
	/// with (Stack) and when used (Execute).
	/// </summary>
	[ProtoName("ability")]
	public class ProtoAbility : ProtoSimObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema(".stack", Parse.As.Type)]
		public ProtoAction Stack;

		[ProtoSchema(".add", Parse.As.Type)]
		public ProtoAction Add;

		[ProtoSchema(".execute", Parse.As.Type)]
		public ProtoAction Execute;

		public LocalizedString FriendlyName { get { return UX != null ? UX.FriendlyName : null; } }
		public LocalizedString FriendlyDescription { get { return UX != null ? UX.Description : null; } }

		/// <summary>
		/// The ability is put on parent_ through Add, which stacks it or runs its add action.
		/// </summary>
		public override SimObject Instantiate(SimObject parent_, Simulation sim_, Dictionary<string, object> params_, TimeSpan? lifetime_ = null)
		{
			var ability = new Ability(this, parent_, params_);
			ability.Add(null);
			return ability;
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Stack != null) serializer_.SerializeMember("Stack", Stack);
			if (Add != null) serializer_.SerializeMember("Add", Add);
			if (Execute != null) serializer_.SerializeMember("Execute", Execute);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Stack": Stack = (ProtoAction)value_; break;
				case "Add": Add = (ProtoAction)value_; break;
				case "Execute": Execute = (ProtoAction)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
	}
}
