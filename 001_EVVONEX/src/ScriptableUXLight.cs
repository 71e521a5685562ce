using EVVONEX.Core;
using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using UnityEngine;

/// <summary>A light of a UX object as script values: each value set is applied to the light at once.</summary>
public class ScriptableUXLight
{
	readonly BFLight _light;

	public readonly GetterSetter<BFColor> Color;
	public readonly GetterSetter<float> Range;
	public readonly GetterSetter<float> Intensity;
	public readonly GetterSetter<bool> Enabled;
	public readonly GetterSetter<int> CullingMask;
	public readonly GetterSetter<FVector3> Position;

	public ScriptableUXLight(BFLight light_)
	{
		_light = light_;
		var light = light_.GetComponent<Light>();
		Color = new GetterSetter<BFColor>(() => light.color.ToBFColor(), v => light.color = v.ToUnityColor(), "UX");
		Range = new GetterSetter<float>(() => light.range, v => light.range = v, "UX");
		Intensity = new GetterSetter<float>(() => light.intensity, v => light.intensity = v, "UX");
		Enabled = new GetterSetter<bool>(() => light.enabled, v => light.enabled = v, "UX");
		CullingMask = new GetterSetter<int>(() => light.cullingMask, v => light.cullingMask = v, "UX");
		Position = new GetterSetter<FVector3>(() => light_.transform.localPosition.ToFVector3(), v => light_.transform.localPosition = v.ToVector3(), "UX");
	}

	public BFLight Light { get { return _light; } }

	/// <summary>
	/// "everything" (or nothing given) is every layer, "nothing" none; else layer names or numbers separated by
	/// commas, a leading '~' inverting the whole.
	/// </summary>
	public static int ParseCullingMaskDescription(string description_)
	{
		var text = (description_ ?? "").Trim();
		bool invert = text.StartsWith("~");
		if (invert) text = text.Substring(1);
		int mask = 0;
		if (text.Length == 0 || text.Equals("everything", StringComparison.OrdinalIgnoreCase)) mask = ~0;
		else if (!text.Equals("nothing", StringComparison.OrdinalIgnoreCase))
			foreach (var part in text.Split(','))
			{
				var name = part.Trim();
				int layer;
				if (!int.TryParse(name, out layer)) layer = LayerMask.NameToLayer(name);
				if (layer >= 0 && layer < 32) mask |= 1 << layer;
			}
		return invert ? ~mask : mask;
	}
}
