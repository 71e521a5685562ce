using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// An action being run by its owner (Parent), seen by the UX while it lasts: the proto action,
	/// its params and the event that triggered it. Scripts read its keys, then its params.
	/// </summary>
	public class Action : SimObject, IScriptInspectable
	{
		public Event Trigger;

		public Action()
		{
		}

		public Action(ProtoAction proto_, SimObject owner_, Dictionary<string, object> params_ = null, Event trigger_ = null, Simulation sim_ = null)
			: base(null, proto_, owner_, sim_, params_)
		{
			Trigger = trigger_;
		}

		public override string ScriptName { get { return "action"; } }

		public ProtoAction ProtoAction { get { return (ProtoAction)Proto; } }

		public string Name { get { return Proto.Name; } }

		/// <summary>
		/// Runs the proto action for the owner if it can, then leaves the simulation; true when it
		/// ran.
		/// </summary>
		public bool Perform()
		{
			bool ok = ProtoAction.CanExecute(Context, Params);
			if (ok) Perform(Context, Params);
			else RemoveFromSim();
			return ok;
		}

		/// <summary>
		/// Runs the proto action in context_ with params_ between "begin_action" and "end_action",
		/// published in the scopes of the owner (none for the simulation's own actions) and of this
		/// action, then leaves the simulation.
		/// </summary>
		public void Perform(IScriptInspectable context_, Dictionary<string, object> params_)
		{
			var sim = Sim;
			IEventScope owner = Parent;
			sim.Publish(new NamedEvent("begin_action", "action", this), owner, this);
			try
			{
				ProtoAction.Run((object)Parent ?? sim, context_, params_, Trigger);
			}
			finally
			{
				sim.Publish(new NamedEvent("end_action", "action", this), owner, this);
				RemoveFromSim();
			}
		}

		public new object ScriptGet(object key_)
		{
			object result;
			return ScriptTryGet(key_, out result) ? result : Params.AsScriptInspectable()?.ScriptGet(key_);
		}

		public new bool ScriptIsSet(object key_)
		{
			object result;
			return ScriptTryGet(key_, out result);
		}

		public new bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_?.ToString())
			{
				case "trigger": result_ = Trigger; return true;
				case "name": result_ = Name; return true;
			}
			if (base.ScriptTryGet(key_, out result_)) return true;
			var script = Params.AsScriptInspectable();
			return script != null && script.ScriptTryGet(key_, out result_);
		}
	}
}
