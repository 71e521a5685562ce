/*
 * When enabled, also in edit mode, copies its fog, ambient, skybox and background settings into
 * RenderSettings and the main camera. The hidden serialized flag useCurrentRenderSettings defaults
 * to true; while it stays true, enabling changes nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BFRenderSettings : MonoBehaviour
{	
    public bool fog;
	public float linearFogStart;
	public Material skyboxMaterial;

    public Color fogColor = Color.gray;
    public FogMode fogMode = FogMode.Linear;
	public float fogDensity = 0.5f;
    public float linearFogEnd = 100.0f;
    public Color ambientLight = Color.black;
    public Color mainBackgroundColor = Color.black;

    [SerializeField]
    [HideInInspector]
    private bool useCurrentRenderSettings = true;
    
    private void OnEnable()
    {
        if (!useCurrentRenderSettings)
            RefreshSettings();
    }
    
    private void RefreshSettings()
    {
		RenderSettings.fog = fog;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogMode = fogMode;
		RenderSettings.fogDensity = fogDensity;
		RenderSettings.fogStartDistance = linearFogStart;
		RenderSettings.fogEndDistance = linearFogEnd;
		RenderSettings.ambientLight = ambientLight;
		RenderSettings.skybox = skyboxMaterial;
		
		// Camera.main is null when no camera is tagged MainCamera; then only RenderSettings
		// change.
		if (Camera.main != null)
		{
			Camera.main.backgroundColor = mainBackgroundColor;
		}
    }
}
