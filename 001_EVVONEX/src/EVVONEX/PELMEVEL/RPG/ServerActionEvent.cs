using System.Collections.Generic;
using EVVONEX.Core.Events;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The result of an action the server ran, published in the simulation. Dependent: whether
	/// later commands depend on it.
	/// </summary>
	public class ServerActionEvent : NamedEvent
	{
		public string ActionName;
		public bool Dependent;

		public ServerActionEvent(string name_, Dictionary<string, object> params_, bool dependent_ = false)
			: base(new[] { "ServerActionEvent", name_ }, params_)
		{
			ActionName = name_;
			Dependent = dependent_;
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_?.ToString())
			{
				case "action_name": result_ = ActionName; return true;
				case "dependent": result_ = Dependent; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}
	}
}
