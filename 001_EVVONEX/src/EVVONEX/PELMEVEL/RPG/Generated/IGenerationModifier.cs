using System.Collections.Generic;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.RPG.Generated
{
	/// <summary>
	/// Takes part in generation: gets each modify_* step (effectName_) with its params, found in
	/// the context under GeneratedSimObject.GENERATION_MODIFIER.
	/// </summary>
	public interface IGenerationModifier
	{
		void ModifySimObjectGeneration(IScriptInspectable context_, string effectName_, Dictionary<string, object> params_);
	}
}
