using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.Unity;
using UnityEngine;

/// <summary>
/// Null-safe setters for DF controls, texture loading into texture sprites, bindings and polls, and the
/// GameObject/control tree helpers; each usable as an extension method.
/// </summary>
public static class GuiHelper
{
	public static readonly ScriptableUXObject.ICacheProvider ScriptableUXObjectCacheProvider = new ScriptableUXObjectAssetCache();
	public static readonly AssetCache BackgroundSceneCache = new AssetCache(true);

	static readonly Dictionary<dfTextureSprite, IAssetRequest> _textureLoads = new Dictionary<dfTextureSprite, IAssetRequest>();

	#region Setters

	/// <summary>The text of a label, button or text box.</summary>
	public static void SetText(this dfControl control_, object text_)
	{
		var text = text_ != null ? text_.ToString() : "";
		if (control_ is dfLabel label) label.Text = text;
		else if (control_ is dfButton button)
		{
			button.Text = text;
			if (button.Label != null) button.Label.Text = text;
		}
		else if (control_ is dfTextbox box) box.Text = text;
	}

	/// <summary>The text now and again after each interval while the control lives.</summary>
	public static void SetText(this dfControl control_, TimeSpan interval_, Func<object> text_)
	{
		Poll(control_, interval_, c => SetText(c, text_()));
	}

	public static void SetVisible(this dfControl control_, bool visible_)
	{
		if (control_ != null) control_.IsVisible = visible_;
	}

	public static void SetVisible(this ProtoActionButton button_, bool visible_)
	{
		if (button_ != null) button_.IsVisible = visible_;
	}

	public static void SetActive(this Component component_, bool active_)
	{
		if (component_ != null) component_.gameObject.SetActive(active_);
	}

	public static void SetEnabled(this dfControl control_, bool enabled_)
	{
		if (control_ != null) control_.IsEnabled = enabled_;
	}

	public static void SetColor(this dfControl control_, Color32 color_)
	{
		if (control_ != null) control_.Color = color_;
	}

	public static void SetOpacity(this dfControl control_, float opacity_)
	{
		if (control_ != null) control_.Opacity = opacity_;
	}

	public static void SetZOrder(this dfControl control_, int zOrder_)
	{
		if (control_ != null) control_.ZOrder = zOrder_;
	}

	public static void SetValue(this dfProgressBar bar_, float value_)
	{
		if (bar_ != null) bar_.Value = value_;
	}

	/// <summary>The sprite of a sprite, or the background of a button or panel.</summary>
	public static void SetSprite(this dfControl control_, string sprite_)
	{
		if (control_ is dfSprite sprite) sprite.SpriteName = sprite_;
		else if (control_ is dfButton button) button.BackgroundSprite = sprite_;
		else if (control_ is dfPanel panel) panel.BackgroundSprite = sprite_;
	}

	#endregion

	#region Colours

	public static Color32 ToColor32(BFColor color_)
	{
		return color_.ToColor32();
	}

	#endregion

	#region Textures

	/// <summary>Loads the texture into the sprite; a load still pending for the sprite is dropped.</summary>
	public static void LoadTexture(dfTextureSprite sprite_, string name_, Action<Texture2D> callback_ = null)
	{
		if (sprite_ == null) return;
		CancelTextureLoad(sprite_);
		if (string.IsNullOrEmpty(name_)) return;
		bool done = false;
		var request = AssetManager.RequestAsset<Texture2D>(name_, r => {
			done = true;
			_textureLoads.Remove(sprite_);
			if (sprite_ == null) return;
			sprite_.Texture = r.asset;
			callback_.SafeInvoke(r.asset);
		});
		if (!done) _textureLoads[sprite_] = request;
	}

	public static void CancelTextureLoad(dfTextureSprite sprite_)
	{
		IAssetRequest request;
		if (sprite_ == null || !_textureLoads.TryGetValue(sprite_, out request)) return;
		_textureLoads.Remove(sprite_);
		AssetManager.CancelAssetRequest(request);
	}

	public static bool HasPendingAssetRequest<T>(dfTextureSprite sprite_)
	{
		IAssetRequest request;
		return sprite_ != null && _textureLoads.TryGetValue(sprite_, out request) && request is IAssetRequest<T>;
	}

	public static void LoadCachedRuneTexture(string icon_, dfTextureSprite sprite_, Action<dfTextureSprite> callback_ = null)
	{
		LoadTexture(sprite_, icon_, t => callback_.SafeInvoke(sprite_));
	}

	public static void LoadCachedMaterialTexture(string icon_, dfTextureSprite sprite_, Action<dfTextureSprite> callback_ = null)
	{
		LoadTexture(sprite_, icon_, t => callback_.SafeInvoke(sprite_));
	}

	/// <summary>The icon of the ability's UX.</summary>
	public static void LoadCachedAbilityTexture(object ability_, dfTextureSprite sprite_, Action<dfTextureSprite> callback_ = null)
	{
		LoadTexture(sprite_, ability_.ScriptInspect<string>("ux", "icon"), t => callback_.SafeInvoke(sprite_));
	}

	#endregion

	#region Bindings and polls

	/// <summary>The control's text follows the value (or its member named by key_).</summary>
	public static void BindText(dfControl control_, object value_, Func<object, object> format_ = null, string key_ = null)
	{
		Bind(control_, value_, key_, v => SetText(control_, format_ != null ? format_(v) : v));
	}

	/// <summary>The control's GameObject is active while the value (or its member named by key_) is true.</summary>
	public static void BindActive(dfControl control_, object value_, Func<object, object> format_ = null, string key_ = null)
	{
		Bind(control_, value_, key_, v => SetActive(control_, (format_ != null ? format_(v) : v).CastOrDefault<bool>(false)));
	}

	static void Bind(dfControl control_, object value_, string key_, Action<object> apply_)
	{
		if (control_ == null || value_ == null) return;
		Func<object> read = () => key_ != null ? value_.ScriptGetAs<object>(key_) : (value_ is IGettable g ? g.Get() : value_);
		Action update = null;
		update = () => {
			if (control_ == null) { ((IBindable)value_).OnChange -= update; return; }
			apply_(read());
		};
		if (value_ is IBindable b) b.OnChange += update;
		apply_(read());
	}

	/// <summary>Runs the action on the control now and after each interval, until the control is gone.</summary>
	public static void Poll<T>(this T control_, TimeSpan interval_, Action<T> action_) where T : Component
	{
		if (control_ == null) return;
		action_(control_);
		UIManager.Instance.StartCoroutine(PollRoutine(control_, interval_, action_));
	}

	static IEnumerator PollRoutine<T>(T control_, TimeSpan interval_, Action<T> action_) where T : Component
	{
		while (true)
		{
			yield return new WaitForSeconds((float)interval_.TotalSeconds);
			if (control_ == null) yield break;
			action_(control_);
		}
	}

	#endregion

	#region Layout and motion

	/// <summary>Places the control so that its pivot point sits on the same point of the target, plus the margin.</summary>
	public static void AlignTo(dfControl control_, dfControl target_, dfPivotPoint pivot_, float margin_)
	{
		if (control_ == null || target_ == null) return;
		var t = target_.GetAbsolutePosition() + (Vector3)Pivot(target_.Size, pivot_);
		var parent = control_.Parent != null ? control_.Parent.GetAbsolutePosition() : Vector3.zero;
		var p = t - (Vector3)Pivot(control_.Size, pivot_) - parent + new Vector3(margin_, margin_, 0f);
		control_.RelativePosition = new Vector3(p.x, p.y, control_.RelativePosition.z);
	}

	static Vector2 Pivot(Vector2 size_, dfPivotPoint pivot_)
	{
		int i = (int)pivot_;
		return new Vector2(size_.x * (i % 3) / 2f, size_.y * (i / 3) / 2f);
	}

	/// <summary>Slides in from the offset while fading in. Nothing is drawn between frames here, so it lands at once.</summary>
	public static void SlideAndFadeFrom(dfControl control_, float dx_, float dy_, float duration_, float delay_, bool fromCurrent_)
	{
		if (control_ == null) return;
		control_.Opacity = 1f;
		control_.IsVisible = true;
	}

	/// <summary>Fades the control in.</summary>
	public static void FadeIn(this dfControl control_, float duration_ = 0.3f)
	{
		Fader.FadeIn(control_, duration_);
	}

	/// <summary>Fades the control in through its Fader, then runs the callback.</summary>
	public static void FadeIn(this dfControl control_, Action callback_)
	{
		control_.GetComponent<Fader>().FadeIn(callback_);
	}

	/// <summary>Width of the visible children's extent plus the padding.</summary>
	public static void FitWidthToContents(this dfControl control_, int padding_ = 0)
	{
		float width = 0f;
		foreach (var c in control_.Controls)
			if (c.IsVisible && c.gameObject.activeSelf) width = Mathf.Max(width, c.RelativePosition.x + c.Width);
		control_.Width = width + padding_;
	}

	/// <summary>Brings the tab button to the front of its siblings.</summary>
	public static void FocusTab(this dfControl control_)
	{
		var parent = control_.Parent;
		if (parent == null) return;
		int top = 0;
		foreach (var c in parent.Controls) top = System.Math.Max(top, c.ZOrder);
		if (control_.ZOrder != top) control_.ZOrder = top + 1;
	}

	#endregion

	#region Tree

	/// <summary>A copy of the prefab added as a child control.</summary>
	public static dfControl AddPrefab(this dfControl parent_, GameObject prefab_)
	{
		var go = UnityEngine.Object.Instantiate(prefab_);
		go.SetActive(true);
		var control = go.GetComponent<dfControl>();
		if (control != null) parent_.AddControl(control);
		else go.transform.SetParent(parent_.transform, false);
		return control;
	}

	public static dfControl AddPrefab(this dfControl parent_, Component prefab_)
	{
		return AddPrefab(parent_, prefab_.gameObject);
	}

	/// <summary>The first descendant GameObject of that name, depth first; null if none.</summary>
	public static GameObject GetNamedChild(this GameObject go_, string name_)
	{
		if (go_ == null) return null;
		foreach (Transform child in go_.transform)
		{
			if (child.name == name_) return child.gameObject;
			var found = GetNamedChild(child.gameObject, name_);
			if (found != null) return found;
		}
		return null;
	}

	public static GameObject GetNamedChild(this Component component_, string name_)
	{
		return component_ != null ? GetNamedChild(component_.gameObject, name_) : null;
	}

	/// <summary>The first descendant transform of that name, depth first; null if none.</summary>
	public static Transform FindChildRecursive(this Transform transform_, string name_)
	{
		var child = GetNamedChild(transform_, name_);
		return child != null ? child.transform : null;
	}

	/// <summary>The layer of the GameObject and all below it.</summary>
	public static void SetLayer(this GameObject go_, int layer_)
	{
		go_.layer = layer_;
		foreach (Transform child in go_.transform) SetLayer(child.gameObject, layer_);
	}

	public static T GetNamedChild<T>(this GameObject go_, string name_) where T : class
	{
		var child = GetNamedChild(go_, name_);
		return child != null ? child.GetComponent<T>() : null;
	}

	public static T GetNamedChild<T>(this Component component_, string name_) where T : class
	{
		return component_ != null ? GetNamedChild<T>(component_.gameObject, name_) : null;
	}

	/// <summary>The nearest T on this GameObject or an ancestor.</summary>
	public static T FindInAncestors<T>(this Component component_) where T : class
	{
		return component_ != null ? FindInAncestors<T>(component_.gameObject) : null;
	}

	public static T FindInAncestors<T>(this GameObject gameObject_) where T : class
	{
		for (var t = gameObject_ != null ? gameObject_.transform : null; t != null; t = t.parent)
		{
			var found = t.GetComponent<T>();
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>The dialog the control belongs to.</summary>
	public static DialogBase GetDialog(this dfControl control_)
	{
		return FindInAncestors<DialogBase>(control_);
	}

	#endregion
}
