/*
 * Typed base for prototype values whose starting value comes from a script expression, optionally
 * bounded by a min and a max. Each bound is given either as an expression attribute or as a nested
 * prototype value. Serialize writes only the non-null members after the base members, and
 * Deserialize passes any member name it does not know to the base. CreateValueInstance builds a
 * clamped value when any bound is present, otherwise a plain variable starting at default(T), and
 * in both cases delays evaluating Value until the dependency token is invoked.
 */
using System;
using UnityEngine;

using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.Core.BFScript;

using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	public abstract class ProtoValue<T> : ProtoValue, EVVONEX.Core.Serialization.IBFSerializable where T : struct
	{
		[ProtoSchema("value", As.Type)]
		public Expression Value;

		[ProtoSchema("@min", As.Type)]
		public Expression MinAttrib;

		[ProtoSchema("@max", As.Type)]
		public Expression MaxAttrib;

		[ProtoSchema(".min", As.Type)]
		public ProtoValue MinChild;

		[ProtoSchema(".max", As.Type)]
		public ProtoValue MaxChild;

		protected ProtoValue() {}

		public new void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Value != null) serializer_.SerializeMember("Value", Value);
			if (MinAttrib != null) serializer_.SerializeMember("MinAttrib", MinAttrib);
			if (MaxAttrib != null) serializer_.SerializeMember("MaxAttrib", MaxAttrib);
			if (MinChild != null) serializer_.SerializeMember("MinChild", MinChild);
			if (MaxChild != null) serializer_.SerializeMember("MaxChild", MaxChild);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
			case "Value": Value = (Expression)value_; break;
			case "MinAttrib": MinAttrib = (Expression)value_; break;
			case "MaxAttrib": MaxAttrib = (Expression)value_; break;
			case "MinChild": MinChild = (ProtoValue)value_; break;
			case "MaxChild": MaxChild = (ProtoValue)value_; break;
			default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool Serializable
		{
			get { return true; }
		}

		public override IGettable CreateValueInstance(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_)
		{
			IValue vValue;
			if (MinAttrib != null ||
				MinChild != null ||
				MaxAttrib != null ||
				MaxChild != null)
			{
				// Both bounds start as null and are filled in below. FixedPointNumber gets a
				// Clamped, and every other T gets a ClampedLong, cast to Clamped<T> through
				// object.
				Clamped<T> clampedValue = typeof(T) == typeof(FixedPointNumber)
					?  (object) new Clamped((IBindable<FixedPointNumber>) null, (IBindable<FixedPointNumber>) null) as Clamped<T>
					:  (object) new ClampedLong((IBindable<long>) null, (IBindable<long>) null) as Clamped<T>;

				clampedValue.Init(this, context_);

				// For each side, a nested child bound wins over the attribute expression. A side
				// with neither is left unset, so a value with only a max is bounded above only.
				if (MinChild != null)
				{
					clampedValue.Min = (IBindable<T>) MinChild.CreateValueInstance<T>(context_, simulation_, dependencyToken_);
				}
				else if (MinAttrib != null)
				{
					clampedValue.Min = new BFScriptValue<T>(MinAttrib, context_, true);
				}
				if (MaxChild != null)
				{
					clampedValue.Max = (IBindable<T>) MaxChild.CreateValueInstance<T>(context_, simulation_, dependencyToken_);
				}
				else if (MaxAttrib != null)
				{
					clampedValue.Max = new BFScriptValue<T>(MaxAttrib, context_, true);
				}
				vValue = clampedValue;
			}
			else
			{
				VarValue<T> var = new VarValue<T>(default(T));
				var.Init(this, context_);

				vValue = var;
			}

			// Value is evaluated only when the token fires, so the starting value can use
			// dependencies resolved by then. Until that point the instance keeps the state it was
			// built with, such as default(T) for the unbounded case.
			dependencyToken_.OnInvoke(() =>
			{
				T value = Value.EvaluateAs<T>(context_);
				vValue.Set(value);

				ProtoValue.SetupSkipIf<T>(context_, vValue, Value, value);
			});

			return vValue;
		}
	}
}
