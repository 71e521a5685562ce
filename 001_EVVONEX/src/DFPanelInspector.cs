/*
 * Exposes a dfPanel's properties to the script system as named keys. The constructor wraps three
 * panel properties as getter/setter values. ScriptGet, ScriptIsSet and ScriptTryGet share one
 * table of key names, answering from this inspector's fields or from members not declared here.
 * Keys outside the table go to the inspector of _default. The key "world_pos" yields a script
 * function, built on first use from a reflected method, rather than a plain value. Keys are
 * matched by their ToString text, so any object whose string form equals a listed key is accepted.
 */
using UnityEngine;
using System;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.Core.Math;

public class DFPanelInspector : DFControlInspector, IScriptInspectable {

	/// <summary>
	/// The cast throws if obj_ is not a dfPanel. The Expose lambdas read _panel only when they are
	/// called, so each read or write reaches the live panel rather than a copy taken here.
	/// </summary>
	public DFPanelInspector(object obj_) : base(obj_) {
		_panel = (dfPanel)obj_;
		ClipChildren = Expose(() => _panel.ClipChildren, b => _panel.ClipChildren = b);
		BackgroundSprite = Expose(() => _panel.BackgroundSprite, s => _panel.BackgroundSprite = s);
		BackgroundColor = ExposeColor(() => _panel.BackgroundColor, c => _panel.BackgroundColor = c);
	}

	/// <summary>
	/// A null key skips every case and is forwarded with the unmatched keys below.
	/// </summary>
	public object ScriptGet(object key_) {
		switch (key_ == null ? null : key_.ToString()) {
			case "background_color": return BackgroundColor;
			case "background_sprite": return BackgroundSprite;
			case "camera": return Camera;
			case "click_sound": return ClickSound;
			case "clip_children": return ClipChildren;
			case "dialog": return Dialog;
			case "enabled": return Enabled;
			case "game_object": return _default;
			case "height": return Height;
			case "interactive": return Interactive;
			case "opacity": return Opacity;
			case "position": return Position;
			case "relative_position": return RelativePosition;
			case "screen_pos": return ScreenPosition;
			case "screen_rect": return ScreenRect;
			case "size": return Size;
			case "visible": return Visible;
			case "width": return Width;
			case "world_pos": return ScriptMethod_WorldPosition;
			case "zorder": return ZOrder;
		}
		// Any key not matched above, including a null key, is forwarded to the scene object's
		// inspector; a null _default gives null, as in ScriptIsSet and ScriptTryGet.
		return _default.AsScriptInspectable()?.ScriptGet(key_);
	}

	/// <summary>
	/// Hands CreateInspector a factory that builds this inspector for the given object.
	/// </summary>
	public static IScriptInspectable Create(object object_) {
		return CreateInspector(object_, o => new DFPanelInspector(o));
	}

	/// <summary>
	/// The MethodInfo is held in a static field, so the lookup runs at most once and every instance
	/// reuses it.
	/// </summary>
	private static System.Reflection.MethodInfo _ScriptMethod_WorldPosition_info_;
	/// <summary>
	/// One default parameter whose value is null.
	/// </summary>
	static object[] _ScriptMethod_WorldPosition_default_params_ = new object[]{ null };
	/// <summary>
	/// The function is cached per instance because ScriptFunction.Create binds it to this.
	/// </summary>
	ScriptFunction _ScriptMethod_WorldPosition;
	private ScriptFunction ScriptMethod_WorldPosition {
		get {
			// Finds the public instance method named "WorldPosition" whose signature matches
			// Func<object, Camera, FVector3>.
			_ScriptMethod_WorldPosition_info_ = _ScriptMethod_WorldPosition_info_ ?? GetType().GetMethod<Func<object, Camera, FVector3>>("WorldPosition", System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
			_ScriptMethod_WorldPosition = _ScriptMethod_WorldPosition ?? ScriptFunction.Create(this, _ScriptMethod_WorldPosition_info_, _ScriptMethod_WorldPosition_default_params_, true, false);
			return _ScriptMethod_WorldPosition;
		}
	}

	#pragma warning disable 0429
	/// <summary>
	/// Every listed key reports true, whatever its current value. When _default is null, any other
	/// key reports false.
	/// </summary>
	public bool ScriptIsSet(object key_) {
		switch (key_ == null ? null : key_.ToString()) {
			case "background_color": return true;
			case "background_sprite": return true;
			case "camera": return true;
			case "click_sound": return true;
			case "clip_children": return true;
			case "dialog": return true;
			case "enabled": return true;
			case "game_object": return true;
			case "height": return true;
			case "interactive": return true;
			case "opacity": return true;
			case "position": return true;
			case "relative_position": return true;
			case "screen_pos": return true;
			case "screen_rect": return true;
			case "size": return true;
			case "visible": return true;
			case "width": return true;
			case "world_pos": return true;
			case "zorder": return true;
		}
		return _default != null && _default.AsScriptInspectable().ScriptIsSet(key_);
	}
	#pragma warning restore 0429

	#pragma warning disable 0429
	/// <summary>
	/// Uses the same key table as ScriptGet. An unmatched key is delegated when _default's
	/// inspector exists; otherwise result_ is null and the call returns false.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_) {
		switch (key_ == null ? null : key_.ToString()) {
			case "background_color": { result_ = BackgroundColor; return true; }
			case "background_sprite": { result_ = BackgroundSprite; return true; }
			case "camera": { result_ = Camera; return true; }
			case "click_sound": { result_ = ClickSound; return true; }
			case "clip_children": { result_ = ClipChildren; return true; }
			case "dialog": { result_ = Dialog; return true; }
			case "enabled": { result_ = Enabled; return true; }
			case "game_object": { result_ = _default; return true; }
			case "height": { result_ = Height; return true; }
			case "interactive": { result_ = Interactive; return true; }
			case "opacity": { result_ = Opacity; return true; }
			case "position": { result_ = Position; return true; }
			case "relative_position": { result_ = RelativePosition; return true; }
			case "screen_pos": { result_ = ScreenPosition; return true; }
			case "screen_rect": { result_ = ScreenRect; return true; }
			case "size": { result_ = Size; return true; }
			case "visible": { result_ = Visible; return true; }
			case "width": { result_ = Width; return true; }
			case "world_pos": { result_ = ScriptMethod_WorldPosition; return true; }
			case "zorder": { result_ = ZOrder; return true; }
		}
		var __x = _default.AsScriptInspectable();
		if(__x != null) return __x.ScriptTryGet(key_, out result_);
		result_ = null;
		return false;
	}
	#pragma warning restore 0429

	private dfPanel _panel;
	/// <summary>
	/// Assigned in the constructor; reads and writes go straight through to _panel.
	/// </summary>
	public IValue<bool> ClipChildren;
	public IValue<string> BackgroundSprite;
	public IValue<Color32> BackgroundColor;
} // END class DFPanelInspector
