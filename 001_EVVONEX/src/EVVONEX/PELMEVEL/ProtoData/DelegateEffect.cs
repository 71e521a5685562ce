/*
 * Effect that runs the base Execute first, then passes the same context to the delegate given at
 * construction.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public class DelegateEffect : Effect
	{
		private Action<IScriptInspectable> _action;

		public DelegateEffect(Action<IScriptInspectable> action_) { _action = action_; }

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			_action.SafeInvoke(context_);
		}
	}
}
