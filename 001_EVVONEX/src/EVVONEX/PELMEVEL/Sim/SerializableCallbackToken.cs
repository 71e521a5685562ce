/*
 * Records every ICallbackOperation it registers, both in _operations and on the base token. Saving
 * writes that list, and loading replays each operation through OnInvoke so that it is registered
 * again.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.Sim
{
    /// <summary>
    /// A callback token that keeps its operations when saved; delegates cannot be saved, so it
    /// takes operations only.
    /// </summary>
    public class SerializableCallbackToken : CallbackToken, IBFSerializable
    {
        private List<ICallbackOperation> _operations = new List<ICallbackOperation>();

        public void OnInvoke(ICallbackOperation operation_)
        {
            // On the first operation of a batch, the list's Clear is registered on the base token,
            // so invoking the token empties the list and the next operation registers Clear again.
            if (_operations.Count == 0) base.OnInvoke(_operations.Clear);
            _operations.Add(operation_);
            base.OnInvoke(null, operation_);
        }

        public byte VERSION { get { return 0; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            serializer_.SerializeMember("_operations", _operations);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            if (member_ != "_operations") throw new InvalidOperationException("unexpected member '" + member_ + "'");
            // The list is reset to empty before the replay, so the first replayed operation
            // registers Clear again and OnInvoke rebuilds the list rather than taking it from
            // value_.
            _operations = new List<ICallbackOperation>();
            foreach (var operation in (List<ICallbackOperation>)value_) OnInvoke(operation);
        }

        public void PreObjectSerialize() { }
        public void PostObjectDeserialize() { }
        public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
    }
}
