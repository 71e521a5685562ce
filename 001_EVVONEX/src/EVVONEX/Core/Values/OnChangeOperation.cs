/*
 * A serializable callback that, when executed, raises the stored bindable's OnChange with no
 * arguments. It serializes a single "bindable" member, which is left out when null. Deserialize
 * throws InvalidOperationException for any other member name. IsValid is always true, and member
 * deserialization errors are never handled.
 */
using System;

using EVVONEX.Core.Weak;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core.Values
{
	public class OnChangeOperation : ICallbackOperation, IBFSerializable {
		private IBindable _bindable;

		public OnChangeOperation() { }

		public OnChangeOperation(IBindable bindable_) {
			_bindable = bindable_;
		}


		#region ICallbackOperation
		public void Execute() {
			_bindable.OnChange.Invoke();
		}

		public bool IsValid() {
			return true;
		}

		public byte VERSION { get { return 0; } }

		public void Serialize(IBFMemberSerializer s) {
			if (_bindable != null) {
				s.SerializeMember("bindable", _bindable);
			}
		}

		public void Deserialize(byte version_, string member_, object value_) {
			switch (member_) {
				case "bindable": _bindable = (IBindable)value_; break;
				default: throw new InvalidOperationException("unexpected member '"+member_+"'");
			}
		}

		public void PostObjectDeserialize()
		{
		}

		public void PreObjectSerialize()
		{
		}

		public bool MemberDeserializationError(string member_, System.Exception exception_)
		{
			return false;
		}
		#endregion ICallbackOperation
	}
}
