using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// Fires at the start of a new day: moves the day counter on by Delta (which raises Event),
	/// publishes the day's event and runs the day's sim command, where the data does its resets,
	/// then queues the command for the day after.
	/// </summary>
	public abstract class NewDayCommand : SimCommand, IBFSerializable
	{
		/// <summary>
		/// How many days this firing moves on; more than one after missed days.
		/// </summary>
		public int Delta;

		protected abstract string Name { get; }

		protected abstract Core.Weak.WeakEvent Event(RPGSim sim_);

		protected abstract NewDayCommand Create(RPGSim sim_, DateTime? updateTo_ = null);

		/// <summary>
		/// The day counter this command moves on.
		/// </summary>
		protected virtual VarValue<int> Day(RPGSim sim_)
		{
			return sim_.BindableServerDay;
		}

		public override void OnProcess(Simulation sim_)
		{
			base.OnProcess(sim_);
			var sim = (RPGSim)sim_;
			var args = new Dictionary<string, object> { { "delta", Delta } };
			// Setting the counter raises Event for whatever listens to the day.
			var day = Day(sim);
			day.Set(day.Get() + Delta);
			sim.Publish(new NamedEvent(Name, args));
			sim.DispatchAction(Name, args);
			if (sim.Player != null) sim.Player.DispatchAction(Name, args);
			sim.QueueCommand(Create(sim));
		}

		/// <summary>
		/// Replaces the queued command of type T by create_(sim_, updateTo_) when none is queued or
		/// the queued one is due by updateTo_ (days were missed); a later one is left alone.
		/// </summary>
		public static void ConditionallyReschdule<T>(RPGSim sim_, DateTime updateTo_, Func<RPGSim, DateTime?, T> create_) where T : NewDayCommand
		{
			var queued = sim_.QueuedCommands.OfType<T>().FirstOrDefault();
			if (queued != null)
			{
				if (queued.Time > updateTo_) return;
				sim_.RemoveQueuedCommand(queued);
			}
			sim_.QueueCommand(create_(sim_, updateTo_));
		}

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("Delta", Delta);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Delta") Delta = Convert.ToInt32(value_);
			else base.Deserialize(version_, member_, value_);
		}
	}

	/// <summary>
	/// The game day: like the server day, but it turns at the game day's time.
	/// </summary>
	public class NewGameDayCommand : NewDayCommand, IBFSerializable, IBFSerializablePackageID
	{
		public NewGameDayCommand()
		{
		}

		private NewGameDayCommand(RPGSim sim_, DateTime? updateTo_)
		{
			Time = updateTo_ == null ? sim_.Now + sim_.GameDayRemaining : updateTo_.Value.Date + sim_.GameDayOffset;
			while (Time < sim_.Now) Time += TimeSpan.FromDays(1);
			Delta = sim_.GameDay(Time) - sim_.CurrentGameDay;
		}

		string IBFSerializablePackageID.PackageID { get { return null; } }

		protected override string Name { get { return "new_game_day"; } }

		protected override Core.Weak.WeakEvent Event(RPGSim sim_)
		{
			return sim_.BindableGameDay.OnChange;
		}

		protected override VarValue<int> Day(RPGSim sim_)
		{
			return sim_.BindableGameDay;
		}

		protected override NewDayCommand Create(RPGSim sim_, DateTime? updateTo_ = null)
		{
			return new NewGameDayCommand(sim_, updateTo_);
		}

		public static void ConditionallyReschedule(RPGSim sim_, DateTime updateTo_)
		{
			ConditionallyReschdule<NewGameDayCommand>(sim_, updateTo_, (s, t) => new NewGameDayCommand(s, t));
		}
	}
}
