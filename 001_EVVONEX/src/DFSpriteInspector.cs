using System;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

/** @class DFSpriteInspector
 *  @brief Provides scripting API access to dfSprite objects placed inside of dfGUIManager.  The underlying
 *  instance can be accessed through the game_object property.
 *
 *  A number of inspectable properties can also be modified to control things like position, rotation and
 *  visibility/opacity.
 *  @see @ref ScriptInspectableProperties for a list of available properties and functionality. 
 */
public partial class DFSpriteInspector : DFControlInspector, IScriptInspectable
{
	/// <summary>
	/// Cached per class, not per instance: the reflected WorldPosition lookup is done once and
	/// shared by every instance of this inspector.
	/// </summary>
	private static MethodInfo _ScriptMethod_WorldPosition_info_;
	private ScriptFunction _ScriptMethod_WorldPosition;
	/// <summary>
	/// One-slot default argument array passed to ScriptFunction.Create for WorldPosition; it is
	/// static, so all instances share the same array.
	/// </summary>
	private static object[] _ScriptMethod_WorldPosition_default_params_ = new object[1];

	#region Exposed API Fields

    /** @property color
     *  @brief Default color of this control prior to any animated effects
     */
    public IValue<Color32> Color;
    
    /** @property sprite
     *  @brief Sprite name to use for this control.  The sprite name must exist in the atlas that
     *	is set on the control through the editor.  Changing this value changes the image displayed by
     *	this control.
     */
	public IValue<string> Sprite;

    public IValue<string> Atlas;

	#endregion

	private Color32 GetColorValue()
	{
		return _sprite.Color;
	}

	private void SetColorValue(Color32 c)
	{
		GuiHelper.SetColor(_sprite, c);
	}

	private string GetSpriteName()
	{
		return _sprite.SpriteName;
	}

	private string GetAtlasPath()
	{
		// Builds the resource path from the atlas asset name, e.g. an atlas named "Hud" gives
		// "UI/Atlases/Hud". Throws if the sprite has no atlas assigned.
		return "UI/Atlases/" + _sprite.Atlas.name;
	}

	/// <summary>
	/// Lazily builds the script-callable wrapper for WorldPosition the first time "world_pos" is
	/// read. The result is cached per instance, so scripts get the same ScriptFunction on repeated
	/// reads.
	/// </summary>
	private ScriptFunction ScriptMethod_WorldPosition
	{
		get
		{
			// FlattenHierarchy and Public are needed because WorldPosition is looked up by name on
			// the runtime type, which can find it on a base class.
			_ScriptMethod_WorldPosition_info_ = _ScriptMethod_WorldPosition_info_ ?? MemberReferenceExtensions.GetMethod<Func<object, UnityEngine.Camera, FVector3>>(GetType(), "WorldPosition", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			_ScriptMethod_WorldPosition = _ScriptMethod_WorldPosition ?? ScriptFunction.Create(this, _ScriptMethod_WorldPosition_info_, _ScriptMethod_WorldPosition_default_params_, true, false);
			return _ScriptMethod_WorldPosition;
		}
	}

	/// <summary>
	/// Looks up a script property by name. Keys are matched on ToString(), so any key object whose
	/// text matches a case works. Unknown keys go to the wrapped object's own inspectable.
	/// </summary>
	public object ScriptGet(object key_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
			case "atlas":
				return Atlas;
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
				// A null key, or one not listed here, is forwarded; no inspectable gives null, as
				// in ScriptIsSet and ScriptTryGet.
				return BFScriptInspectableExtensions.AsScriptInspectable(_default)?.ScriptGet(key_);
		}
	}

	/// <summary>
	/// The listed names must stay in step with the cases in ScriptGet and ScriptTryGet, or scripts
	/// will see a key as set that cannot be read, or the reverse.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
			case "atlas":
			case "camera":
			case "click_sound":
			case "color":
			case "dialog":
			case "enabled":
			case "game_object":
			case "height":
			case "interactive":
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
	/// Same lookup as ScriptGet, but it reports false with a null result instead of calling through
	/// when nothing can handle the key.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
			case "atlas":
				result_ = Atlas;
				return true;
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
		// The factory passed to CreateInspector builds a new inspector for the given object.
		return DFControlInspector.CreateInspector<DFSpriteInspector>(object_, o => new DFSpriteInspector(o));
	}
	
	public DFSpriteInspector(object obj_) : base(obj_)
	{
		_sprite = (dfSprite)obj_;
		Color = ExposeColor(GetColorValue, SetColorValue);
		Sprite = Expose(GetSpriteName, n => GuiHelper.SetSprite(_sprite, n));
		Atlas = Expose<string>(GetAtlasPath, null);
	}
	private dfSprite _sprite = null;
}
