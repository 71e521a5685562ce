using System;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

/** @class DFTextureSpriteInspector
 *  @brief Provides scripting API access to dfTextureSprite objects placed inside of dfGUIManager.  The underlying
 *  instance can be accessed through the game_object property.
 *
 *  A number of inspectable properties can also be modified to control things like position, rotation and
 *  visibility/opacity.  Additional properties allow a custom texture object to be loaded and data checked to
 *  ensure that the texture has been loaded.
 *  @see @ref ScriptInspectableProperties for a list of available properties and functionality. 
 */
public class DFTextureSpriteInspector : DFControlInspector, IScriptInspectable
{
	/// <summary>
	/// Shared by every instance: the reflected WorldPosition method is resolved once per class.
	/// </summary>
	private static MethodInfo _ScriptMethod_WorldPosition_info_;
	private ScriptFunction _ScriptMethod_WorldPosition;
	private static object[] _ScriptMethod_WorldPosition_default_params_ = new object[1];

	public DFTextureSpriteInspector(object obj_) : base(obj_)
	{
        // The direct cast throws if the object is not a dfTextureSprite. _sprite must be assigned
        // before the lambdas below, which read it on every access.
        _sprite = (dfTextureSprite)obj_;

		Color = ExposeColor(() => _sprite.Color, c => GuiHelper.SetColor(_sprite, c));
		// Reading gives the loaded texture's name, or null when none is set yet. Writing starts a
		// load by name, so reading straight after a write can still give the old name or null
		// until the load completes.
		Sprite = Expose(() => _sprite.Texture != null ? _sprite.Texture.name : null, n => GuiHelper.LoadTexture(_sprite, n));
	}

	#region Exposed API Fields

    /** @property color
     *  @brief Default color of this control prior to any animated effects
     */
    public IValue<Color32> Color;

	/** @property loaded
	 *	@brief Indicates whether or not the texture used by this control has been loaded into memory
	 *	and is available for display on the control.
	 */
	public bool TextureIsLoaded { get { return _sprite.Texture != null && !GuiHelper.HasPendingAssetRequest<Texture2D>(_sprite); } }

    /** @property sprite
     *  @brief Texture name to use for this control.  The texture will be automatically adjusted after it
     *  is loaded into this control.  Use @ref loaded to check to see when the texture has been loaded
     *  and why the control can be visible.
     */
    public IValue<string> Sprite;

	#endregion

	/// <summary>
	/// Lazily creates and caches this instance's script-callable wrapper for WorldPosition.
	/// </summary>
	private ScriptFunction ScriptMethod_WorldPosition
	{
		get
		{
			_ScriptMethod_WorldPosition_info_ = _ScriptMethod_WorldPosition_info_ ?? MemberReferenceExtensions.GetMethod<Func<object, UnityEngine.Camera, FVector3>>(GetType(), "WorldPosition", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			_ScriptMethod_WorldPosition = _ScriptMethod_WorldPosition ?? ScriptFunction.Create(this, _ScriptMethod_WorldPosition_info_, _ScriptMethod_WorldPosition_default_params_, true, false);
			return _ScriptMethod_WorldPosition;
		}
	}

	/// <summary>
	/// "loaded" returns the current bool value rather than an IValue, so scripts must read it again
	/// to see a change. Other unknown keys are forwarded to the wrapped object.
	/// </summary>
	public object ScriptGet(object key_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
			case "camera":
				return Camera;
			case "click_sound":
				return ClickSound;
			case "color":
				return Color;
			case "dialog":
				return Dialog;
			case "enabled":
				return Enabled;
			case "game_object":
				return _default;
			case "height":
				return Height;
			case "interactive":
				return Interactive;
			case "loaded":
				return TextureIsLoaded;
			case "opacity":
				return Opacity;
			case "position":
				return Position;
			case "relative_position":
				return RelativePosition;
			case "screen_pos":
				return ScreenPosition;
			case "screen_rect":
				return ScreenRect;
			case "size":
				return Size;
			case "sprite":
				return Sprite;
			case "visible":
				return Visible;
			case "width":
				return Width;
			case "world_pos":
				return ScriptMethod_WorldPosition;
			case "zorder":
				return ZOrder;
			default:
				return BFScriptInspectableExtensions.AsScriptInspectable(_default)?.ScriptGet(key_);
		}
	}

	/// <summary>
	/// Must list exactly the names handled by ScriptGet and ScriptTryGet, including "loaded".
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
			case "camera":
			case "click_sound":
			case "color":
			case "dialog":
			case "enabled":
			case "game_object":
			case "height":
			case "interactive":
			case "loaded":
			case "opacity":
			case "position":
			case "relative_position":
			case "screen_pos":
			case "screen_rect":
			case "size":
			case "sprite":
			case "visible":
			case "width":
			case "world_pos":
			case "zorder":
				return true;
			default:
				return _default != null && BFScriptInspectableExtensions.AsScriptInspectable(_default).ScriptIsSet(key_);
		}
	}

	/// <summary>
	/// Unknown keys are forwarded when the wrapped object exposes an inspectable. Otherwise the
	/// method returns false with a null result.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
			case "camera":
				result_ = Camera;
				return true;
			case "click_sound":
				result_ = ClickSound;
				return true;
			case "color":
				result_ = Color;
				return true;
			case "dialog":
				result_ = Dialog;
				return true;
			case "enabled":
				result_ = Enabled;
				return true;
			case "game_object":
				result_ = _default;
				return true;
			case "height":
				result_ = Height;
				return true;
			case "interactive":
				result_ = Interactive;
				return true;
			case "loaded":
				result_ = TextureIsLoaded;
				return true;
			case "opacity":
				result_ = Opacity;
				return true;
			case "position":
				result_ = Position;
				return true;
			case "relative_position":
				result_ = RelativePosition;
				return true;
			case "screen_pos":
				result_ = ScreenPosition;
				return true;
			case "screen_rect":
				result_ = ScreenRect;
				return true;
			case "size":
				result_ = Size;
				return true;
			case "sprite":
				result_ = Sprite;
				return true;
			case "visible":
				result_ = Visible;
				return true;
			case "width":
				result_ = Width;
				return true;
			case "world_pos":
				result_ = ScriptMethod_WorldPosition;
				return true;
			case "zorder":
				result_ = ZOrder;
				return true;
			default:
				IScriptInspectable inspectable = BFScriptInspectableExtensions.AsScriptInspectable(_default);
				if (inspectable != null)
				{
					return inspectable.ScriptTryGet(key_, out result_);
				}
				result_ = null;
				return false;
		}
	}

	public static IScriptInspectable Create(object object_)
	{
		// The factory hands the object to the constructor, which requires a dfTextureSprite.
		return DFControlInspector.CreateInspector<DFTextureSpriteInspector>(object_, o => new DFTextureSpriteInspector(o));
	}

	private dfTextureSprite _sprite = null;
}
