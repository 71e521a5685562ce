/*
 * Membership is stored as bits in the ulong array _bitfield, and these members expose it as a
 * collection. Counting, clearing and bit tests work on the array directly. Adding, removing and
 * lookups by object first turn the key into a bit index. Enumeration walks the possible protos and
 * yields those whose bit is set. A wrapper, created on first use and then reused, lets the set be
 * handed out as an IGettable value that forwards to this instance.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;

namespace EVVONEX.PELMEVEL.RPG
{
    public partial class BitfieldSet
    {
        // EVVONEX.Core.Values.IPolymorphicCollection

        object[] _possibleProtos;
        /// <summary>
        /// Filled once by the constructor, by evaluating the proto's Protos against the context,
        /// and returned as is.
        /// </summary>
        public object[] PossibleProtos { get { return _possibleProtos; } }
        public bool Any
        {
            get
            {
                for (int i = 0; i < _bitfield.Length; i++)
                {
                    if (_bitfield[i] != 0) return true;
                }
                return false;
            }
        }
        public int Count
        {
            get
            {
                int result = 0;
                for (int i = 0; i < _bitfield.Length; i++)
                {
                    var value = _bitfield[i];
                    while (value != 0)
                    {
                        // Clearing the lowest set bit each pass counts one member per pass, e.g.
                        // 0b1011 becomes 0b1010, then 0b1000, then 0, giving three.
                        value &= (value - 1);
                        result++;
                    }
                }
                return result;
            }
        }
        public bool IsReadOnly { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        private object _syncRoot = null;
        public object SyncRoot {
            get
            {
                // CompareExchange installs the new object only while the field is still null, so
                // concurrent first callers all end up with the same lock object.
                if (_syncRoot == null) Interlocked.CompareExchange(ref _syncRoot, new object(), null);
                return _syncRoot;
            }
        }

        private WrapperClass _wrapper = null;
        Func<bool> ISerializableValue.SkipIf { get { return null; } set { } }
        public IGettable Wrapper {
            get
            {
                if (_wrapper == null)
                {
                    _wrapper = new WrapperClass() { _bitfieldSet = this };
                    _wrapper.Init(_protoBitfield, null);
                }
                return _wrapper;
            }
        }

        public void CopyTo(Array array_, int index_)
        {
            // Elements arrive in possible-proto order, and index_ advances once per yielded
            // element.
            var e = GetEnumerator();
            while (e.MoveNext())
            {
                array_.SetValue(e.Current, index_++);
            }
        }

        public void Add(object key_)
        {
            int bitIndex;
            // A key that cannot be mapped to a non-negative bit index is ignored without error.
            if (ObjectToBitIndex(key_, out bitIndex)) Add(bitIndex);
        }
        public void Add(int bitIndex_)
        {
            int elementIndex, subIndex;
            // Indexes past the array's capacity are ignored; e.g. two ulongs accept indexes 0 to
            // 127.
            if (SplitBitIndex(bitIndex_, out elementIndex, out subIndex))
                _bitfield[elementIndex] |= (1uL << subIndex);
        }
        public void Clear()
        {
            for (int i = 0; i < _bitfield.Length; i++)
            {
                _bitfield[i] = 0;
            }
        }
        public bool Remove(object key_)
        {
            int bitIndex;
            if (ObjectToBitIndex(key_, out bitIndex)) return Remove(bitIndex);
            return false;
        }
        public bool Remove(int bitIndex_)
        {
            int elementIndex, subIndex;
            if (SplitBitIndex(bitIndex_, out elementIndex, out subIndex))
            {
                ulong mask = (1uL << subIndex);
                ulong value = _bitfield[elementIndex];
                // Returns true only when the bit was set before the call.
                if ((value & mask) != 0)
                {
                    _bitfield[elementIndex] = (value & ~(mask));
                    return true;
                }
            }
            return false;
        }
        public bool this[object key_] { get { return Contains(key_); } }
        public bool this[int bitIndex_] { get { return Contains(bitIndex_); } }
        public IEnumerator<object> GetEnumerator()
        {
            // One context is reused for every proto, and each mapping evaluation overwrites its
            // "_" entry. Set bits that no possible proto maps to are never yielded, so enumeration
            // can return fewer items than Count.
            var loopContext = new Context(_context);
            for (int i = 0; i < _possibleProtos.Length; i++)
            {
                var proto = _possibleProtos[i];
                int bitIndex;
                if (ObjectToBitIndex(proto, out bitIndex, loopContext))
                {
                    if (Contains(bitIndex))
                        yield return proto;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
