/*
 * Extends a server action event with a response handler ID. Names returns one shared static array
 * listing both event type names.
 */
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RPG {
	public class ServerTransactionEvent : ServerActionEvent {
		public int ResponseHandlerID;

		public ServerTransactionEvent(string name_, int responseHandlerID_, Dictionary<string, object> params_) : base(name_, params_) {
			ResponseHandlerID = responseHandlerID_;
		}

		static string[] _names_ = new string[] { "ServerActionEvent", "ServerTransactionEvent" };
		public override string[] Names { get { return _names_; } }
	}
}
