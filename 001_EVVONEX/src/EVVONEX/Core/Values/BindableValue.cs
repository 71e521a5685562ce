/*
 * Adds settable and serializable behaviour to bindable struct values, with an optional SkipIf
 * predicate that suppresses saving.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core.Math;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core.Values
{
	public abstract class BindableValue<T> : Bindable<T>, IBindableValue<T> where T:struct
	{
		private Func<bool> _skipIf;
		public Func<bool> SkipIf { get { return _skipIf; } set { _skipIf = value; } }

		protected BindableValue() : base() { }
		public virtual string Scope { get; set; }

		public abstract void Set(T value_);

		void ISettable.Set(object value_) {
			Set(value_.CastToType<T>());
		}


		#region ISerializableValue
		/// <summary>
		/// payload_ is always filled. The return is true only when the value can be serialized and
		/// either withMeta_ is set, no SkipIf exists, or SkipIf returns false.
		/// </summary>
		public virtual bool GetPayload(out object payload_, bool withMeta_) {
			payload_ = Get();
			return ((withMeta_ || _skipIf==null || !_skipIf()) && BFSerializer.CanSerialize(payload_, SerializableTypes.Instance));
		}

		/// <summary>
		/// Accepts either a dictionary holding a "value" entry or a raw value; payloads that can't
		/// be cast to T are ignored.
		/// </summary>
		public virtual void SetPayload(object payload_) {
			var dict_ = payload_ as Dictionary<string, object>;
			if (dict_!=null) {
				T value_;
				if (dict_.ScriptTryGetAs<T>("value", out value_)) {
					Set(value_);
				}
			} else {
				T strippedValue_;
				if (payload_.TryCastToType<T>(out strippedValue_)) {
					Set(strippedValue_);
				}
			}
		}
		#endregion ISerializableValue
	}
}
