/*
 * Builds a live Regen value from regen proto data. For min, max, regen max, rate and interval, a
 * child element wins over the attribute. A child becomes its own bound value instance, while an
 * attribute is evaluated once into a fixed VarValue and passed to SetupSkipIf. Per and times have
 * only attribute forms and are stored as plain values. The initial value is assigned only when the
 * dependency token fires. CanEvaluateDependencies and GetDependencies extend the base checks with
 * the four extra child values.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoName("regen")]
	public class ProtoRegen : ProtoClamped
	{
		[ProtoSchema("@rate", Parse.As.Type)]
		public Expression RateAttrib;
		[ProtoSchema("@per", Parse.As.Type)]
		public Expression PerAttrib;
		[ProtoSchema("@interval", Parse.As.Type)]
		public Expression IntervalAttrib;
		[ProtoSchema("@times", Parse.As.Type)]
		public Expression TimesAttrib;
		[ProtoSchema("@step", Parse.As.Type)]
		public Expression StepAttrib;
		[ProtoSchema("@regen_max", Parse.As.Type)]
		public Expression RegenMaxAttrib;

		[ProtoSchema(".regen_max", Parse.As.Type)]
		public ProtoValue RegenMaxChild;
		[ProtoSchema(".rate", Parse.As.Type)]
		public ProtoValue RateChild;
		[ProtoSchema(".interval", Parse.As.Type)]
		public ProtoValue IntervalChild;
		[ProtoSchema(".step", Parse.As.Type)]
		public ProtoValue StepChild;

		[ProtoSchema("@restart_on_change", Parse.As.Type)]
		public Expression RestartOnChange;

		public override bool Lazy { get { return false; } }
		public override bool Serializable { get { return true; } }

		public override IGettable CreateValueInstance(
			IScriptInspectable context_,
			Simulation simulation_,
			CallbackToken dependencyToken_)
		{
			Regen result = new Regen(simulation_);

			// Setup min
			if (MinChild != null)
			{
				// The cast throws InvalidCastException if the child's instance is not an
				// IBindable<FixedPointNumber>. The same applies to each child branch below.
				result.Min = (IBindable<FixedPointNumber>)MinChild.CreateValueInstance<FixedPointNumber>(context_, simulation_, dependencyToken_);
			}
			else if (MinAttrib != null)
			{
				result.Min = new VarValue<FixedPointNumber>(MinAttrib.EvaluateAs<FixedPointNumber>(context_));
				SetupSkipIf<FixedPointNumber>(context_, result.Min, MinAttrib);
			}

			// Setup max
			if (MaxChild != null)
			{
				result.Max = (IBindable<FixedPointNumber>)MaxChild.CreateValueInstance<FixedPointNumber>(context_, simulation_, dependencyToken_);
			}
			else if (MaxAttrib != null)
			{
				result.Max = new VarValue<FixedPointNumber>(MaxAttrib.EvaluateAs<FixedPointNumber>(context_));
				SetupSkipIf<FixedPointNumber>(context_, result.Max, MaxAttrib);
			}

			// Setup regen max
			if (RegenMaxChild != null)
			{
				result.RegenMax = (IBindable<FixedPointNumber>)RegenMaxChild.CreateValueInstance<FixedPointNumber>(context_, simulation_, dependencyToken_);
			}
			else if (RegenMaxAttrib != null)
			{
				result.RegenMax = new VarValue<FixedPointNumber>(RegenMaxAttrib.EvaluateAs<FixedPointNumber>(context_));
				SetupSkipIf<FixedPointNumber>(context_, result.RegenMax, RegenMaxAttrib);
			}

			// Setup rate
			if (RateChild != null)
			{
				result.Rate = (IBindable<FixedPointNumber>)RateChild.CreateValueInstance<FixedPointNumber>(context_, simulation_, dependencyToken_);
			}
			else if (RateAttrib != null)
			{
				result.Rate = new VarValue<FixedPointNumber>(RateAttrib.EvaluateAs<FixedPointNumber>(context_));
				SetupSkipIf<FixedPointNumber>(context_, result.Rate, RateAttrib);
			}

			// Setup per
			if (PerAttrib != null)
			{
				// Per has no child form, so it cannot be bound. It is evaluated once here and left
				// unset when the attribute is absent.
				result.Per = PerAttrib.EvaluateAs<TimeSpan>(context_);
			}

			// Interval
			if (IntervalChild != null)
			{
				result.Interval = (IBindable<TimeSpan>)IntervalChild.CreateValueInstance<TimeSpan>(context_, simulation_, dependencyToken_);
			}
			else if (IntervalAttrib != null)
			{
				result.Interval = new VarValue<TimeSpan>(IntervalAttrib.EvaluateAs<TimeSpan>(context_));
				SetupSkipIf<TimeSpan>(context_, result.Interval, IntervalAttrib);
			}

			// Times
			if (TimesAttrib != null)
			{
				// The times attribute is evaluated as an array of TimeSpan values and has no child
				// form.
				result.Times = TimesAttrib.EvaluateAsArray<TimeSpan>(context_);
			}

			// Step
			if (StepChild != null)
			{
				result.Step = (IBindable<FixedPointNumber>)StepChild.CreateValueInstance<FixedPointNumber>(context_, simulation_, dependencyToken_);
			}
			else
			{
				// Unlike the settings above, step has no branch that leaves it unset: whenever
				// there is no child, this path runs. FixedPointNumber.One is passed as the default
				// both here and to SetupSkipIf.
				result.Step = new VarValue<FixedPointNumber>(
					StepAttrib.EvaluateAs<FixedPointNumber>(context_, FixedPointNumber.One));
				SetupSkipIf(context_, result.Step, StepAttrib, FixedPointNumber.One);
			}

			// Initial
			if (Initial != null)
			{
				// Initial is assigned inside the token callback rather than now. It therefore runs
				// only when dependencyToken_ invokes its callbacks, which can be after Init below.
				dependencyToken_.OnInvoke(() =>
				{
					result.Value = Initial.EvaluateAs<FixedPointNumber>(context_);
					SetupSkipIf<FixedPointNumber>(context_, result, Initial);
				});
			}

			// Init is called only after every setting above has been assigned.
			result.Init(this, context_);

			// Restart
			result.RestartOnChange = RestartOnChange.EvaluateAs(context_, false);

			return result;
		}

		public override bool CanEvaluateDependencies(IScriptInspectable context_)
		{
			// A child is checked only when present, so a missing child never blocks evaluation.
			return base.CanEvaluateDependencies(context_) &&
				(RegenMaxChild == null || RegenMaxChild.CanEvaluateDependencies(context_)) &&
				(RateChild == null || RateChild.CanEvaluateDependencies(context_)) &&
				(IntervalChild == null || IntervalChild.CanEvaluateDependencies(context_)) &&
				(StepChild == null || StepChild.CanEvaluateDependencies(context_));
		}

		public override Expression[] GetDependencies()
		{
			IEnumerable<Expression> dependencies = base.GetDependencies();
			foreach (ProtoValue child in new ProtoValue[] { RegenMaxChild, RateChild, IntervalChild, StepChild })
			{
				if (child != null)
				{
					// Union drops duplicates, so an expression shared by several children is
					// listed once.
					dependencies = dependencies.Union(child.GetDependencies()).ToArray();
				}
			}

			return dependencies.ToArray();
		}
	}
}
