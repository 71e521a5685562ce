using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Script effect "remove". It removes each target: now, or at the time "at", or after the
	/// delay "in" (a TimeSpan or a number of seconds). What can be removed implements Handler.
	/// </summary>
	[ProtoName("remove")]
	public class RemoveEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		public interface Handler
		{
			/// <summary>
			/// Removes now, or at the given time, or after the given delay.
			/// </summary>
			void Remove(IScriptInspectable context, DateTime? maybeSpecificTime, TimeSpan? maybeDelay);
		}

		[ProtoSchema("@target", Parse.As.Type)]
		public Expression Target;

		[ProtoSchema("@at", Parse.As.Type)]
		public Expression At;

		[ProtoSchema("@in", Parse.As.Type)]
		public Expression In;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Target != null) serializer_.SerializeMember("Target", Target);
			if (At != null) serializer_.SerializeMember("At", At);
			if (In != null) serializer_.SerializeMember("In", In);
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Target": Target = (Expression)value_; break;
				case "At": At = (Expression)value_; break;
				case "In": In = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);

			var at = At.EvaluateAs<DateTime?>(context_);
			var delay = In.Evaluate(context_);
			var after = delay == null ? (TimeSpan?)null : delay.IsNumericValue() ? TimeSpan.FromSeconds(delay.ToFixedPointNumber().ToDouble()) : delay.CastToType<TimeSpan>();
			var targets = Target.EvaluateAsArray<Handler>(context_);
			for (int i = 0; targets != null && i < targets.Length; ++i)
			{
				if (targets[i] != null) targets[i].Remove(context_, at, after);
			}
		}
	}
}
