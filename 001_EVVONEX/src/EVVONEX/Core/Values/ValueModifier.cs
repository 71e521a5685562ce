/*
 * Defines number modifiers and an ordered list that runs them in turn over an input. Each
 * ValueModifier converts its input to a FixedPointNumber and applies one operation. ModifierList
 * chains the modifiers and hooks each one's OnChange onto its own. Both serialize by named
 * members, and ModifierList hooks its modifiers again after reading them back.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Values
{
	/// <summary>
	/// Changes a number: adds Amount, multiplies by it, or replaces the number with it.
	/// </summary>
	public class ValueModifier : IModifier, IBFSerializable {
		public enum Ops { Add, Multiply, Set }

		public Ops Op;
		private FixedPointNumber _amount;

		public ValueModifier() { OnChange = new WeakEvent(); }

		public ValueModifier(Ops op_, FixedPointNumber amount_) : this() {
			Op = op_;
			_amount = amount_;
		}

		public FixedPointNumber Amount {
			get { return _amount; }
			// Op and Deserialize write their fields directly, so only changing Amount through this
			// setter fires OnChange.
			set { if (_amount != value) { _amount = value; OnChange.Invoke(); } }
		}

		public object Modify(object input_) {
			var input = input_.ToFixedPointNumber();
			switch (Op) {
				// On input 10 with amount 2, Multiply gives 20, Set gives 2 and Add gives 12. Any
				// other Op value falls through to Add.
				case Ops.Multiply: return input * _amount;
				case Ops.Set: return _amount;
				default: return input + _amount;
			}
		}

		public WeakEvent OnChange { get; set; }
		public void AddDependency(IBindable value_) { if (value_ != null) value_.OnChange += OnChange; }
		public void RemoveDependency(IBindable value_) { if (value_ != null) value_.OnChange -= OnChange; }

		public byte VERSION { get { return 0; } }

		public void Serialize(IBFMemberSerializer s) {
			s.SerializeMember("Op", Op);
			s.SerializeMember("Amount", _amount);
		}

		public void Deserialize(byte version_, string member_, object value_) {
			switch (member_) {
				case "Op": Op = (Ops)value_; break;
				case "Amount": _amount = (FixedPointNumber)value_; break;
				default: throw new InvalidOperationException("unexpected member '" + member_ + "'");
			}
		}

		public void PreObjectSerialize() { }
		public void PostObjectDeserialize() { }
		public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
	}

	/// <summary>
	/// Modifiers applied in the order added. A change of any of them fires OnChange.
	/// </summary>
	public class ModifierList : IBindable, IBFSerializable {
		private List<IModifier> _modifiers = new List<IModifier>();

		public ModifierList() { OnChange = new WeakEvent(); }

		public static void RegisterTypes(BFSerializableTypeRegistry reg_) {
			reg_.RegisterListType<IModifier>();
		}

		public int Count { get { return _modifiers.Count; } }

		/// <summary>
		/// Invoking token_ removes the modifier again.
		/// </summary>
		public void Add(IModifier modifier_, CallbackToken token_ = null) {
			// The same modifier may be added twice and is then applied twice.
			_modifiers.Add(modifier_);
			AddDependency(modifier_);
			// Remove returns false for a modifier that is already gone, so a token fired after a
			// manual Remove does nothing.
			if (token_ != null) token_.OnInvoke(() => Remove(modifier_));
			OnChange.Invoke();
		}

		public bool Remove(IModifier modifier_) {
			if (!_modifiers.Remove(modifier_)) return false;
			RemoveDependency(modifier_);
			OnChange.Invoke();
			return true;
		}

		public object Apply(object input_) {
			// Order matters: Add 5 then Multiply 2 on 10 gives 30, while the reverse gives 25, and
			// a Set discards everything before it. An empty list returns the input unconverted.
			foreach (var modifier in _modifiers) input_ = modifier.Modify(input_);
			return input_;
		}

		public WeakEvent OnChange { get; set; }
		public void AddDependency(IBindable value_) { if (value_ != null) value_.OnChange += OnChange; }
		public void RemoveDependency(IBindable value_) { if (value_ != null) value_.OnChange -= OnChange; }

		public byte VERSION { get { return 0; } }

		public void Serialize(IBFMemberSerializer s) {
			s.SerializeMember("modifiers", _modifiers);
		}

		public void Deserialize(byte version_, string member_, object value_) {
			if (member_ != "modifiers") throw new InvalidOperationException("unexpected member '" + member_ + "'");
			_modifiers = (List<IModifier>)value_;
			// Change hooks are not stored, so each restored modifier is hooked again here; no
			// OnChange fires.
			foreach (var modifier in _modifiers) AddDependency(modifier);
		}

		public void PreObjectSerialize() { }
		public void PostObjectDeserialize() { }
		public bool MemberDeserializationError(string member_, Exception exception_) { return false; }
	}
}
