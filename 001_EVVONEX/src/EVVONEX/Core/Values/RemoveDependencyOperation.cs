/*
 * A serializable callback that, when executed, asks the depender to remove its dependency on the
 * dependee, the counterpart of AddDependency. Each of the two members is written only when it is
 * non-null. Deserialize accepts only "depender" and "dependee" and throws
 * InvalidOperationException for any other name.
 */
using System;

using EVVONEX.Core.Weak;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core.Values
{
	public class RemoveDependencyOperation : ICallbackOperation, IBFSerializable {
		private IBindable _depender;
		private IBindable _dependee;

		public RemoveDependencyOperation() { }

		public RemoveDependencyOperation(IBindable depender_, IBindable dependee_) {
			_depender = depender_;
			_dependee = dependee_;
		}


		#region ICallbackOperation
		public void Execute() {
			// What gets detached depends on the depender's override: BFScriptValue removes its
			// OnDependencyChanged handler, while Bindable and VarValue remove their chained event.
			_depender.RemoveDependency(_dependee);
		}

		public bool IsValid() {
			return true;
		}

		public byte VERSION { get { return 0; } }

		public void Serialize(IBFMemberSerializer s) {
			if (_depender != null) {
				s.SerializeMember("depender", _depender);
			}
			if (_dependee != null) {
				s.SerializeMember("dependee", _dependee);
			}
		}

		public void Deserialize(byte version_, string member_, object value_) {
			switch (member_) {
				case "depender": _depender = (IBindable)value_; break;
				case "dependee": _dependee = (IBindable)value_; break;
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
