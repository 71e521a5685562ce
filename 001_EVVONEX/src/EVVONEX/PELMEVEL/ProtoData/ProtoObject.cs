using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// Base of every proto. It holds no data of its own: a subclass writes its members after
	/// base.Serialize, hands the names it does not know to base.Deserialize (where they are
	/// ignored), and answers its own script keys.
	/// </summary>
	public abstract class ProtoObject : IBFSerializable, IScriptInspectable
	{
		public byte VERSION { get { return 0; } }

		public virtual void Serialize(IBFMemberSerializer serializer_)
		{}

		public virtual void Deserialize(byte version_, string member_, object value_)
		{}

		public void PreObjectSerialize()
		{}

		public void PostObjectDeserialize()
		{}

		public bool MemberDeserializationError(string member_, Exception exception_)
		{
			return false;
		}

		public virtual object ScriptGet(object key_)
		{
			throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
		}

		public virtual bool ScriptIsSet(object key_)
		{
			return false;
		}

		public virtual bool ScriptTryGet(object key_, out object result_)
		{
			result_ = null;
			return false;
		}
	}
}
