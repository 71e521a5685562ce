/*
 * Exposes fog settings and the main camera's background color to BF Script as value holders under
 * the "UX" scope, and, while enabled, writes them into Unity's global RenderSettings and
 * Camera.main. The public constructor also builds a Home instance that keeps the initial values,
 * so scripts can read the starting state next to the live one. Reset copies a BFRenderSettings, or
 * the last one stored, into the holders. When enabled, it then applies every value once and
 * subscribes change handlers so later edits reach Unity. Flipping Enabled re-runs Reset with the
 * stored settings.
 */
using System;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

/** BF Script-compliant renderer settings.
 */
public class ScriptableUXRenderSettings: IScriptInspectable {
    /// <summary>
    /// Home settings inspectable
    /// </summary>
    public ScriptableUXRenderSettings Home;

    /// <summary>
    /// Last or current render settings
    /// </summary>
    private BFRenderSettings _settings;

    /// <summary>
    /// Whether overriding settings is enabled.
    /// </summary>
    private bool _enabled;

    /// <summary>
    /// Home is built through the private constructor and its Enabled is never set here, so its
    /// Reset only stores values and never touches the scene; the live instance starts disabled too,
    /// so nothing is applied until Enabled becomes true.
    /// </summary>
    public ScriptableUXRenderSettings(BFRenderSettings settings) : this() {
        Home = new ScriptableUXRenderSettings();
        Home.Reset(settings);
        Reset(settings);
    }

    public VarValue<bool> FogEnabled = new VarValue<bool>(false, null);

    public ScriptColor FogColor = new ScriptColor(BFColor.gray, (string)null);

    public VarValue<FogMode> FogMode = new VarValue<FogMode>(default(FogMode), null);

    public VarValue<FixedPointNumber> FogDensity = new VarValue<FixedPointNumber>(default(FixedPointNumber), null);

    public VarValue<FixedPointNumber> FogStartDistance = new VarValue<FixedPointNumber>(default(FixedPointNumber), null);

    public VarValue<FixedPointNumber> FogEndDistance = new VarValue<FixedPointNumber>(default(FixedPointNumber), null);

    public ScriptColor MainBackgroundColor = new ScriptColor(BFColor.black, (string)null);

    /// <summary>
    /// Field initializers run before this body, so every holder exists by the time its scope is
    /// set.
    /// </summary>
    private ScriptableUXRenderSettings() : base() {
        const string k_Scope = "UX";
        FogEnabled.Scope = k_Scope;
        FogColor.Scope = k_Scope;
        FogMode.Scope = k_Scope;
        FogDensity.Scope = k_Scope;
        FogStartDistance.Scope = k_Scope;
        FogEndDistance.Scope = k_Scope;
        MainBackgroundColor.Scope = k_Scope;
    }

    /// <summary>
    /// "enabled" returns the current bool, while every other key returns the holder object itself
    /// rather than its current value; a null or unknown key throws ArgumentException carrying the
    /// key text or "&lt;null&gt;".
    /// </summary>
    public object ScriptGet(object key_) {
        switch (key_?.ToString()) {
            case "enabled": return this.Enabled;
            case "fog_color": return this.FogColor;
            case "fog_density": return this.FogDensity;
            case "fog_enabled": return this.FogEnabled;
            case "fog_end_distance": return this.FogEndDistance;
            case "fog_mode": return this.FogMode;
            case "fog_start_distance": return this.FogStartDistance;
            case "home": return this.Home;
            case "main_background_color": return this.MainBackgroundColor;
            default: throw new ArgumentException(key_?.ToString() ?? "<null>");
        }
    }

    /// <summary>
    /// True for exactly the nine keys ScriptGet accepts; null and any other key give false instead
    /// of throwing.
    /// </summary>
    public bool ScriptIsSet(object key_) {
        switch (key_?.ToString()) {
            case "enabled": return true;
            case "fog_color": return true;
            case "fog_density": return true;
            case "fog_enabled": return true;
            case "fog_end_distance": return true;
            case "fog_mode": return true;
            case "fog_start_distance": return true;
            case "home": return true;
            case "main_background_color": return true;
            default: return false;
        }
    }


    /// <summary>
    /// Non-throwing form of ScriptGet with the same key table; an unknown or null key yields null
    /// and false.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_) {
        switch (key_?.ToString()) {
            case "enabled": result_ = this.Enabled; return true;
            case "fog_color": result_ = this.FogColor; return true;
            case "fog_density": result_ = this.FogDensity; return true;
            case "fog_enabled": result_ = this.FogEnabled; return true;
            case "fog_end_distance": result_ = this.FogEndDistance; return true;
            case "fog_mode": result_ = this.FogMode; return true;
            case "fog_start_distance": result_ = this.FogStartDistance; return true;
            case "home": result_ = this.Home; return true;
            case "main_background_color": result_ = this.MainBackgroundColor; return true;
            default: result_ = null; return false;
        }
    }


    /// <summary>
    /// Only a real change acts. Turning on applies all values and subscribes the handlers. Turning
    /// off only detaches them, and values already written to RenderSettings and the camera stay as
    /// they are.
    /// </summary>
    public bool Enabled {
        get {
            return _enabled;
        } set {
            if (_enabled != value) {
                _enabled = value;
                Reset(null);
            }
        }
    }


    /// <summary>
    /// A null argument falls back to the stored _settings, so Reset(null) re-applies the last known
    /// source.
    /// </summary>
    public void Reset(BFRenderSettings settings = null) {
        settings = settings ?? _settings;

        // Detaching first keeps repeated Reset calls from stacking duplicate handlers, and the Set
        // calls below cannot reach them.
        FogEnabled.OnChange -= OnFogEnabledChanged;
        FogColor.OnChange -= OnFogColorChanged;
        FogMode.OnChange -= OnFogModeChanged;
        FogDensity.OnChange -= OnFogDensityChanged;
        FogStartDistance.OnChange -= OnFogStartDistanceChanged;
        FogEndDistance.OnChange -= OnFogEndDistanceChanged;
        MainBackgroundColor.OnChange -= OnMainBackgroundColorChanged;

        _settings = settings;
        // With no source ever given, the holders keep their current values and only the enabled
        // branch below runs.
        if (_settings != null) {
            FogEnabled.Set(settings.fog);
            // Source colors and floats are converted to BF types here; the handlers convert them
            // back to Unity types.
            FogColor.Set(settings.fogColor.ToBFColor());
            FogMode.Set(settings.fogMode);
            FogDensity.Set(settings.fogDensity.ToFixedPointNumber());
            FogStartDistance.Set(settings.linearFogStart.ToFixedPointNumber());
            FogEndDistance.Set(settings.linearFogEnd.ToFixedPointNumber());
            MainBackgroundColor.Set(settings.mainBackgroundColor.ToBFColor());
        }

        // Every handler runs once before subscribing, so the scene matches all values even where a
        // Set above changed nothing.
        if (_enabled) {
            OnFogEnabledChanged();
            OnFogColorChanged();
            OnFogModeChanged();
            OnFogDensityChanged();
            OnFogStartDistanceChanged();
            OnFogEndDistanceChanged();
            OnMainBackgroundColorChanged();
            FogEnabled.OnChange += OnFogEnabledChanged;
            FogColor.OnChange += OnFogColorChanged;
            FogMode.OnChange += OnFogModeChanged;
            FogDensity.OnChange += OnFogDensityChanged;
            FogStartDistance.OnChange += OnFogStartDistanceChanged;
            FogEndDistance.OnChange += OnFogEndDistanceChanged;
            MainBackgroundColor.OnChange += OnMainBackgroundColorChanged;
        }
    }


    private void OnFogEnabledChanged() {
        RenderSettings.fog = FogEnabled.Get();
    }

    private void OnFogColorChanged() {
        RenderSettings.fogColor = FogColor.Get().ToUnityColor();
    }

    private void OnFogModeChanged() {
        RenderSettings.fogMode = FogMode.Get();
    }

    /// <summary>
    /// The three fixed-point distance and density values reach Unity as floats through ToFloat.
    /// </summary>
    private void OnFogDensityChanged() {
        RenderSettings.fogDensity = FogDensity.Get().ToFloat();
    }

    private void OnFogStartDistanceChanged() {
        RenderSettings.fogStartDistance = FogStartDistance.Get().ToFloat();
    }

    private void OnFogEndDistanceChanged() {
        RenderSettings.fogEndDistance = FogEndDistance.Get().ToFloat();
    }

    /// <summary>
    /// Writes to whatever Camera.main returns when this runs.
    /// </summary>
    private void OnMainBackgroundColorChanged() {
        Camera.main.backgroundColor = MainBackgroundColor.Get().ToUnityColor();
    }

}
