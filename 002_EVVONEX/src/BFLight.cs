using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script handle on a scene light. Enabled lights are listed in Lights, which the light probes
/// read when fast lighting is on; TintMultiply/TintAdd tint the colours BFLightmapped pushes.
/// </summary>
[RequireComponent(typeof(Light))]
public class BFLight : MonoBehaviour
{
	public static bool EnableFastLighting;
	public static readonly List<BFLight> Lights = new List<BFLight>();

	public Color TintMultiply = Color.white;
	public Color TintAdd = Color.clear;

	public Light Light { get; private set; }
	public Transform Transform { get; private set; }

	public int CullingMask
	{
		get { return Light.cullingMask; }
	}

	public LightType LightType
	{
		get { return Light.type; }
	}

	private void Awake()
	{
		Light = GetComponent<Light>();
		Transform = transform;
	}

	private void OnEnable()
	{
		Lights.Add(this);
	}

	private void OnDisable()
	{
		Lights.Remove(this);
	}
}
