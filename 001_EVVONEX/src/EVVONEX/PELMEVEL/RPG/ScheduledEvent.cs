using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A live scheduled event: it starts at "start_time" (now, when not given) and ends after its
	/// lifetime (the proto's Duration, when not given), running the proto's "start" and "end"
	/// effects and actions; at the end it leaves the simulation.
	/// </summary>
	public class ScheduledEvent : SimObject, IBFSerializable, IBFSerializablePackageID
	{
		public bool Active;

		public ScheduledEvent()
		{
		}

		public ScheduledEvent(ProtoScheduledEvent proto_, Simulation sim_, Dictionary<string, object> params_, TimeSpan? lifetime_ = null)
			: base(null, proto_, null, sim_, params_)
		{
			var start = Params.GetOrDefaultAs("start_time", sim_.Now);
			sim_.QueueCommand(new StartCommand { Event = this, Time = start });
			sim_.QueueCommand(new EndCommand { Event = this, Time = start + (lifetime_ ?? proto_.Duration) });
		}

		public override string ScriptName { get { return "event"; } }

		public ProtoScheduledEvent ScheduledEventProto { get { return Proto as ProtoScheduledEvent; } }

		public string SchedulerInstanceID { get { return Params.GetOrDefaultAs<string>("scheduler_instance_id", null); } }

		void Run(string name_)
		{
			var effect = ScheduledEventProto.Effects?.GetOrDefault(name_);
			if (effect != null) effect.Execute(Context);
			DispatchAction("event_" + name_);
		}

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Active) serializer_.SerializeMember("Active", Active);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Active") Active = (bool)value_;
			else base.Deserialize(version_, member_, value_);
		}

		/// <summary>
		/// Starts or ends Event when processed, if it is still in the simulation.
		/// </summary>
		public abstract class EventCommand : SimCommand, IBFSerializable
		{
			public ScheduledEvent Event;

			public new void Serialize(IBFMemberSerializer serializer_)
			{
				base.Serialize(serializer_);
				serializer_.SerializeMember("Event", Event);
			}

			public new void Deserialize(byte version_, string member_, object value_)
			{
				if (member_ == "Event") Event = (ScheduledEvent)value_;
				else base.Deserialize(version_, member_, value_);
			}
		}

		public class StartCommand : EventCommand
		{
			public override void OnProcess(Simulation sim_)
			{
				base.OnProcess(sim_);
				if (Event.Sim == null || Event.Active) return;
				Event.Active = true;
				Event.Run("start");
			}
		}

		public class EndCommand : EventCommand
		{
			public override void OnProcess(Simulation sim_)
			{
				base.OnProcess(sim_);
				if (Event.Sim == null) return;
				Event.Active = false;
				Event.Run("end");
				Event.RemoveFromSim();
			}
		}
	}
}
