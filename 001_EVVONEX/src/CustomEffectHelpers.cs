using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;

/// <summary>Named effect lists made reachable from scripts, for the "custom" effect to run.</summary>
public static class CustomEffectHelpers
{
	/// <summary>
	/// Sets "named_effects" (read by UXObject.GetNamedEffect) in the context to the named effects it already sees (from the layers it imports) with
	/// these added over them.
	/// </summary>
	public static void MergeNamedEffects(Context context_, Dictionary<string, ProtoEffect> effects_)
	{
		if (effects_ == null || effects_.Count == 0) return;
		object inherited;
		var merged = context_.TryGet("named_effects", out inherited) && inherited is Dictionary<string, ProtoEffect> parent
			? new Dictionary<string, ProtoEffect>(parent) : new Dictionary<string, ProtoEffect>();
		foreach (var pair in effects_) merged[pair.Key] = pair.Value;
		context_.Set("named_effects", merged);
	}
}
