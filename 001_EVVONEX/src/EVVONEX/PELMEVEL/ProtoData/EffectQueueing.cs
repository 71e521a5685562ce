using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.RPG.Effects;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public static partial class EffectHelperExtensions
	{
		/// <summary>
		/// Queues the effects to run one after another on tasks_, else on the context's
		/// "task_manager", else now. A missing list queues nothing.
		/// </summary>
		public static void QueueAll(this List<Effect> effects_, IScriptInspectable context_, ITaskManager tasks_ = null)
		{
			if (effects_ == null) return;
			var task = new EffectTask(context_, effects_, false);
			if (tasks_ != null) tasks_.Add(task);
			else EffectTask.Queue(context_, task);
		}

		/// <summary>
		/// A callback that queues the effects with its arguments named name1_ and name2_.
		/// </summary>
		public static System.Action<A1, A2> ToAction<A1, A2>(this List<Effect> effects_, IScriptInspectable context_, string name1_, string name2_)
		{
			return (a1_, a2_) => effects_.QueueAll(context_.With(name1_, a1_, name2_, a2_));
		}
	}
}
