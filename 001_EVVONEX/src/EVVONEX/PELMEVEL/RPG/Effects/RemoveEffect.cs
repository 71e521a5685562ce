using System;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Effect that removes its target. What can be removed implements Handler.
	/// </summary>
	public class RemoveEffect : Effect
	{
		public interface Handler
		{
			/// <summary>
			/// Removes now, or at the given time, or after the given delay.
			/// </summary>
			void Remove(IScriptInspectable context, DateTime? maybeSpecificTime, TimeSpan? maybeDelay);
		}
	}
}
