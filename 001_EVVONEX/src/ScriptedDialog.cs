/*
 * Connects a dialog to BF Script. A fixed table of keys maps to dialog state, and any other key
 * falls back to the inspectable from the base's ScriptDefault. Setup can rename the game object
 * and load a prefab into the control before running the base setup. Clicks are forwarded to the
 * first scriptable UX object found under the pointer, checking cameras from the highest layer
 * down.
 */
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.Unity;
using UnityEngine;

public class ScriptedDialog : DialogBase, EVVONEX.Core.BFScript.IScriptInspectable {

    public ScriptedDialog() : base() { }




    private static System.Reflection.MethodInfo _ScriptMethod_Subscribe_info_;
    private EVVONEX.Core.BFScript.ScriptFunction _ScriptMethod_Subscribe;
    /// <summary>
    /// The MethodInfo for "Subscribe" is looked up once and kept in a static field shared by all
    /// instances. The ScriptFunction bound to this instance is created on first access and cached
    /// per instance.
    /// </summary>
    private EVVONEX.Core.BFScript.ScriptFunction ScriptMethod_Subscribe { get { _ScriptMethod_Subscribe_info_ = _ScriptMethod_Subscribe_info_ ?? this.GetType().GetMethod< System.Func<EVVONEX.Core.BFScript.IScriptInspectable, EVVONEX.Core.BFScript.Expression[], EVVONEX.Core.Values.IBindable>>("Subscribe"); _ScriptMethod_Subscribe = _ScriptMethod_Subscribe ?? EVVONEX.Core.BFScript.ScriptFunction.Create(this, _ScriptMethod_Subscribe_info_, false); return _ScriptMethod_Subscribe; } }
    /// <summary>
    /// Keys outside the table go to the ScriptDefault's inspectable; when that converts to null,
    /// the result is null instead of an exception.
    /// </summary>
    public new object ScriptGet(object key_) {
        switch (key_?.ToString()) {
            case "input_enabled": return this._scriptInputEnabled;
            case "is_focused": return _scriptFocused;
            case "is_showing": return _scriptShowing;
            case "name": return this.Name;
            case "pending_asset_requests": return this.PendingAssetRequests;
            case "resources": return this.ResourceWidgets;
            case "shown_before": return ShownBefore;
            case "subscribe": return this.ScriptMethod_Subscribe;
            case "ux_dialog": return this.UXDialog;
            default: return base.ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
        }
    }

    /// <summary>
    /// Keys outside the table are set only when ScriptDefault is non-null and its inspectable
    /// reports the key.
    /// </summary>
    public new bool ScriptIsSet(object key_) {
        switch (key_?.ToString()) {
            case "input_enabled": return true;
            case "is_focused": return true;
            case "is_showing": return true;
            case "name": return true;
            case "pending_asset_requests": return true;
            case "resources": return true;
            case "shown_before": return true;
            case "subscribe": return true;
            case "ux_dialog": return true;
            default: return base.ScriptDefault != null && base.ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
        }
    }

    /// <summary>
    /// Keys outside the table are delegated with the same out parameter; with no fallback
    /// inspectable the result is null and false.
    /// </summary>
    public new bool ScriptTryGet(object key_, out object result_) {
        switch (key_?.ToString()) {
            case "input_enabled": result_ = this._scriptInputEnabled; return true;
            case "is_focused": result_ = _scriptFocused; return true;
            case "is_showing": result_ = _scriptShowing; return true;
            case "name": result_ = this.Name; return true;
            case "pending_asset_requests": result_ = this.PendingAssetRequests; return true;
            case "resources": result_ = this.ResourceWidgets; return true;
            case "shown_before": result_ = ShownBefore; return true;
            case "subscribe": result_ = this.ScriptMethod_Subscribe; return true;
            case "ux_dialog": result_ = this.UXDialog; return true;
            default: IScriptInspectable _base = base.ScriptDefault.AsScriptInspectable(); if (_base != null) { return _base.ScriptTryGet(key_, out result_); } result_ = null; return false;
        }
    }


    public new class ScriptedSetupState : ScriptSetupState {
        public ScriptedSetupState() : base() { }
    }

    public override void Setup(object state, System.Action callback) {
        // The name comes from state.proto.name, and an empty or missing name leaves the game
        // object's name untouched.
        string name = state.ScriptInspect<string>("proto", "name");
        if (!name.IsNullOrEmpty()) {
            gameObject.name = name;
        }
        // A top-level "prefab" entry wins over proto.params.prefab, which is only the default.
        string prefab = state.ScriptGetAs<string>("prefab", state.ScriptInspect<string>("proto", "params", "prefab"));
        if (prefab.IsNullOrEmpty()) {
            base.Setup(state, callback);
        } else {
            // Base setup, and so the callback, runs after the request finishes whether or not the
            // asset loaded; only a non-null asset is added.
            this.DialogAssetRequest<GameObject>(prefab, (req) => {
                if (req.asset != null) {
                    _dfControl.AddPrefab(req.asset);
                }
                base.Setup(state, callback);
            });
        }
    }


    // All cameras, highest layer first
    private static List<Camera> _cameras_;
    /// <summary>
    /// The list is built on first access and rebuilt when cameras are created or destroyed.
    /// Layers 0, 8 and 5 sort as 8, 5, 0.
    /// </summary>
    protected static List<Camera> Cameras {
        get {
            // Rebuilt when none exists yet, when the camera count changed, or when any entry
            // compares equal to null after its camera was destroyed.
            if (_cameras_ == null || _cameras_.Count != Camera.allCamerasCount || _cameras_.Exists(c => c == null)) {
                _cameras_ = new List<Camera>(Camera.allCameras);
                _cameras_.Sort((a, b) => (b.gameObject.layer).CompareTo(a.gameObject.layer));
            }
            return _cameras_;
        }
    }

    public void OnClick(dfControl control, dfMouseEventArgs args) {
        if (this.InputEnabled) {
            ScriptableUXObject uxScript = null;
            // The loop body is empty. Each pass probes Cameras[i] and then advances i, and the
            // test stops at the first hit or when the list ends. With cameras on layers 8, 5 and
            // 0, a hit from the layer-8 camera ends the search after one probe.
            for (int i = 0; uxScript == null && (i < Cameras.Count); uxScript = ScriptableUXObject.AtScreenPosition(args.Position, Cameras[i], false), i++) { }
            if (uxScript != null) {
                // The event is marked used only when an object was hit, and that object is then
                // touched with this dialog's UXDialog.
                args.Use();
                uxScript.Touch(this.UXDialog);
            }
        }
    }


}
