using System;
using System.Linq;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A clamped value that grows by Step (or Rate) every Interval (or Per), or at each of Times
	/// of day, up to RegenMax (or Max). The next growth is a command in the simulation's queue;
	/// with RestartOnChange a change of the value starts the wait again.
	/// </summary>
	public class Regen : Clamped
	{
		public IBindable<FixedPointNumber> RegenMax;
		public IBindable<FixedPointNumber> Rate;
		public IBindable<FixedPointNumber> Step;
		public IBindable<TimeSpan> Interval;
		public TimeSpan Per;
		public TimeSpan[] Times;
		public bool RestartOnChange;

		public Regen(Simulation sim_)
		{
			_sim = sim_;
			OnChange.Add(OnValueChanged);
		}

		/// <summary>
		/// Setting it also starts the regeneration when the value is below its cap.
		/// </summary>
		public new FixedPointNumber Value
		{
			get { return Get(); }
			set { Set(value); Schedule(); }
		}

		public FixedPointNumber Cap
		{
			get { return RegenMax != null ? RegenMax.Get() : Max != null ? Max.Get() : FixedPointNumber.MaxValue; }
		}

		public void Schedule()
		{
			if (_command != null || _sim == null || Get() >= Cap) return;
			DateTime? next = null;
			var now = _sim.Now;
			if (Times != null && Times.Length > 0)
			{
				next = Times.Select(t => now.Date + t).Select(t => t > now ? t : t.AddDays(1)).Min();
			}
			else
			{
				var interval = Interval != null ? Interval.Get() : Per;
				if (interval > TimeSpan.Zero) next = now + interval;
			}
			if (next == null) return;
			_command = new Command { Regen = this, Time = next.Value };
			_sim.QueueCommand(_command);
		}

		void Grow()
		{
			_command = null;
			var step = Step != null ? Step.Get() : Rate != null ? Rate.Get() : FixedPointNumber.One;
			var cap = Cap;
			var value = Get();
			if (value < cap) Set(value + step > cap ? cap : value + step);
			Schedule();
		}

		void OnValueChanged()
		{
			if (RestartOnChange && _command != null && _sim != null)
			{
				_sim.RemoveQueuedCommand(_command);
				_command = null;
			}
			Schedule();
		}

		/// <summary>
		/// Grows its Regen when processed; a command left from before a load has none and does
		/// nothing (the loaded value queues its own).
		/// </summary>
		public class Command : SimCommand
		{
			[NonSerialized]
			public Regen Regen;

			public override void OnProcess(Simulation sim_)
			{
				base.OnProcess(sim_);
				if (Regen != null && Regen._command == this) Regen.Grow();
			}
		}

		Simulation _sim;
		Command _command;
	}

	/// <summary>
	/// A clamped number value; Initial is what a value made from it starts at.
	/// </summary>
	[ProtoName("clamped")]
	public class ProtoClamped : ProtoValue<FixedPointNumber>
	{
		[ProtoSchema("@initial", Parse.As.Type)]
		public Core.BFScript.Expression Initial;
	}
}
