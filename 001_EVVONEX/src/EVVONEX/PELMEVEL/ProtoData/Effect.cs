using System.Collections.Generic;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// A step a script runs. Subclasses call base.Execute first, then do their work.
	/// </summary>
	public abstract class Effect : ProtoObject
	{
		public virtual void Execute(IScriptInspectable context_)
		{}
	}

	public static partial class EffectHelperExtensions
	{
		/// <summary>
		/// Runs the effects in order, now, in one context. A missing list runs nothing.
		/// </summary>
		public static void ExecuteAll(this List<Effect> effects_, IScriptInspectable context_)
		{
			if (effects_ == null) return;
			for (int i = 0; i < effects_.Count; i++)
			{
				effects_[i].Execute(context_);
			}
		}
	}
}
