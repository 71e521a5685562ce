/*
 * BitfieldSet keeps a fixed-size set of bit flags sized from the proto's MaxIndex and exposes it
 * to scripts by name or by key. ObjectToBitIndex resolves a key to a bit index: numeric keys are
 * cast directly, and other keys go through the proto's BitIndexMapping with the key bound as "_".
 * SplitBitIndex then turns the index into an array element and a bit position. Script lookups
 * answer the names any, count, payload and possible_protos first, and treat any other key as a
 * membership test. The payload copies the raw ulong array out and back in, so state can be saved
 * and restored.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
    public partial class BitfieldSet : IScriptInspectable, ISerializableValue, IPolymorphicCollection, IEnumerable<object>, IEnumerable, ICollection
    {
        public BitfieldSet(ProtoBitfieldSet proto_, IScriptInspectable context_, Simulation simulation_ = null)
        {
            if (proto_ == null) throw new ArgumentNullException("proto_");
            if (context_ == null) throw new ArgumentNullException("context_");

            _protoBitfield = proto_;
            _context = context_;

            // The list of possible members is fixed at construction; later changes in the context
            // are not seen here.
            _possibleProtos = _protoBitfield.Protos.EvaluateAsArray<object>(_context);
            // Rounds up to whole ulongs, e.g. MaxIndex 64 gives (64+63)/64 = 1 element and
            // MaxIndex 65 gives 2.
            int arraySize = (proto_.MaxIndex + BITS_IN_A_ULONG - 1) / BITS_IN_A_ULONG;
            _bitfield = new ulong[arraySize];
        }

        public object ScriptGet(object key_)
        {
            // A null key yields a null string and falls through to the default branch.
            switch (key_?.ToString())
            {
                case "any": return Any;
                case "count": return Count;
                case "payload": return Payload;
                case "possible_protos": return PossibleProtos;
                // Any other key returns the boxed membership flag for that key.
                default: return InspectableGet(key_);
            }
        }
        public bool ScriptIsSet(object key_)
        {
            switch (key_?.ToString())
            {
                case "any": return true;
                case "count": return true;
                case "payload": return true;
                case "possible_protos": return true;
                default: return InspectableIsSet(key_);
            }
        }
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case "any":
                    result_ = Any;
                    return true;
                case "count":
                    result_ = Count;
                    return true;
                case "payload":
                    result_ = Payload;
                    return true;
                case "possible_protos":
                    result_ = PossibleProtos;
                    return true;
                default:
                    return InspectableTryGet(key_, out result_);
            }
        }

        private const int BITS_IN_A_ULONG = 64;
        private ProtoBitfieldSet _protoBitfield;
        private IScriptInspectable _context;
        private ulong[] _bitfield;
        private bool ObjectToBitIndex(object key_, out int bitIndex_, Context context_ = null)
        {
            bitIndex_ = 0;
            if (key_.IsNumericValue())
            {
                if (!key_.TryCastToType(out bitIndex_)) return false;
            }
            else if (_protoBitfield.BitIndexMapping != null && key_ != null)
            {
                // Uses the caller's context when given, which lets enumeration share one;
                // otherwise a new Context is built from _context for each call.
                var evaluationContext = context_ ?? new Context(_context);
                evaluationContext.Set("_", key_);
                if (!_protoBitfield.BitIndexMapping.TryEvaluateAs(evaluationContext, out bitIndex_)) return false;
            }
            // A negative result from a cast or from the mapping counts as a failed lookup.
            return bitIndex_ >= 0;
        }
        private bool SplitBitIndex(int bitIndex_, out int elementIndex_, out int subIndex_)
        {
            // E.g. index 70 gives element 1, bit 6; an element past the array's end is rejected.
            elementIndex_ = bitIndex_ / BITS_IN_A_ULONG;
            subIndex_ = bitIndex_ % BITS_IN_A_ULONG;
            return elementIndex_ < _bitfield.Length;
        }
        public bool Contains(object key_)
        {
            int bitIndex;
            return ObjectToBitIndex(key_, out bitIndex) && Contains(bitIndex);
        }
        public bool Contains(int bitIndex_)
        {
            int elementIndex, subIndex;
            if (!SplitBitIndex(bitIndex_, out elementIndex, out subIndex)) return false;
            return (_bitfield[elementIndex] & (1uL << subIndex)) != 0;
        }

        public object Payload
        {
            get
            {
                object payload = null;
                GetPayload(out payload, false);
                return payload;
            }
        }
        public bool GetPayload(out object payload_, bool withMeta_)
        {
            ulong[] payload = null;
            // An empty set produces a null payload and false. A non-empty set hands out a copy of
            // the array, so the caller cannot change the live bits.
            if (Any)
            {
                payload = (ulong[])_bitfield.Clone();
            }
            payload_ = payload;
            return payload != null;
        }
        public void SetPayload(object payload_)
        {
            // Payload elements beyond the array's length are dropped. A shorter payload leaves the
            // remaining elements unchanged rather than clearing them.
            var payload = payload_.CastToType<ulong[]>();
            if (payload != null)
            {
                for (int i = 0; i < payload.Length; i++)
                {
                    if (i >= _bitfield.Length) break;
                    _bitfield[i] = payload[i];
                }
            }
        }

        // EVVONEX.Core.BFScript.IScriptInspectable

        private object InspectableGet(object key_)
        {
            return this[key_];
        }
        /// <summary>
        /// IsSet reports whether the key resolves to a bit index, not whether that bit is set.
        /// </summary>
        private bool InspectableIsSet(object key_)
        {
            int bitIndex;
            return ObjectToBitIndex(key_, out bitIndex);
        }
        private bool InspectableTryGet(object key_, out object value_)
        {
            int bitIndex;
            if (!ObjectToBitIndex(key_, out bitIndex))
            {
                value_ = null;
                return false;
            }
            // Returns true for any resolvable key; the value carries the actual membership flag.
            value_ = this[bitIndex];
            return true;
        }
        public override string ToString()
        {
            // Built from enumeration, so only set bits that match a possible proto appear.
            return "[" + string.Join(",", this.Select(p => p.ToString()).ToArray()) + "]";
        }

        /// <summary>
        /// Presents the set as a value object: Get returns the owning set itself, and the
        /// collection and payload members delegate to it. Scope is a plain settable property.
        /// </summary>
        private class WrapperClass : BaseValue, IGettable, ICollection, IPolymorphicCollection, ISerializableValue, IScopedValue, IEnumerable
        {
            public BitfieldSet _bitfieldSet;

            public string Scope { get; set; }

            object IGettable.Get() { return _bitfieldSet; }

            bool ISerializableValue.GetPayload(out object payload_, bool withMeta_)
            {
                return _bitfieldSet.GetPayload(out payload_, withMeta_);
            }
            void ISerializableValue.SetPayload(object payload_)
            {
                _bitfieldSet.SetPayload(payload_);
            }
            Func<bool> ISerializableValue.SkipIf { get { return null; } set { } }
            public int Count { get { return _bitfieldSet.Count; } }
            public bool IsSynchronized { get { return _bitfieldSet.IsSynchronized; } }
            public object SyncRoot { get { return _bitfieldSet.SyncRoot; } }
            public void CopyTo(Array array_, int index_)
            {
                _bitfieldSet.CopyTo(array_, index_);
            }
            public IEnumerator GetEnumerator()
            {
                return _bitfieldSet.GetEnumerator();
            }
            public void Add(object element_)
            {
                _bitfieldSet.Add(element_);
            }
            public void Clear()
            {
                _bitfieldSet.Clear();
            }
            public bool Remove(object element_)
            {
                return _bitfieldSet.Remove(element_);
            }
            public bool Contains(object element_)
            {
                return _bitfieldSet.Contains(element_);
            }
        }
    }
}
