/*
 * Adapts a dfButton to the script key lookup: a string key selects one of the button's values, and
 * any key not listed is passed on to the _default inspector. ScriptGet, ScriptIsSet and
 * ScriptTryGet each carry the same key list, so a key added to one switch must be added to the
 * other two. Most entries are IValue wrappers built on first read and cached per inspector, each
 * reading and writing the live button through getter and setter delegates. The world_pos entry is
 * instead a callable script function built by reflection over this type's WorldPosition method.
 */
using EVVONEX.Core;
using EVVONEX.Core.Values;
using EVVONEX.Core.BFScript;
using System;
using System.Reflection;
using EVVONEX.Core.Math;
using UnityEngine;

public class DFButtonInspector : DFControlInspector, IScriptInspectable
{
	/// <summary>
	/// Static, so shared by every inspector of this class; filled on the first world_pos lookup and
	/// reused afterwards.
	/// </summary>
	private static MethodInfo _ScriptMethod_WorldPosition_info_;

	/// <summary>
	/// Per instance, because the script function is bound to this inspector; built on the first
	/// world_pos lookup.
	/// </summary>
	private ScriptFunction _ScriptMethod_WorldPosition;

	private dfButton _button;

	private IValue<string> _text;

	private IValue<string> _font;

	private IValue<Color32> _normal;

	private IValue<Color32> _hover;

	private IValue<Color32> _pressed;

	private IValue<Color32> _focus;

	private IValue<Color32> _disabled;

	private IValue<Color32> _spriteColor;

	private IValue<Color32> _spritePressed;

	private IValue<Color32> _spriteDisabled;

	private IValue<int> _fontSize;

	public DFButtonInspector(object obj_)
		: base(obj_)
	{
		// The cast throws if the object is not a dfButton, so only buttons may be passed in.
		_button = (dfButton)obj_;
	}

	public object ScriptGet(object key_)
	{
		// A null key becomes the empty string, matches no case and reaches the default branch,
		// which forwards the original key (still null) to the fallback.
		switch ((key_ == null) ? "" : key_.ToString())
		{
		case "bgsprite_color":
			return BGSpriteColor;
		case "bgsprite_disabled_color":
			return BGSpriteDisabledColor;
		case "bgsprite_pressed_color":
			return BGSpritePressedColor;
		case "camera":
			return Camera;
		case "click_sound":
			return ClickSound;
		case "dialog":
			return Dialog;
		case "disabled_bgcolor":
			return DisabledBGColor;
		case "enabled":
			return Enabled;
		case "focus_bgcolor":
			return FocusBGColor;
		case "font":
			return Font;
		case "font_size":
			return FontSize;
		case "game_object":
			return _default;
		case "height":
			return Height;
		case "hover_bgcolor":
			return HoverBGColor;
		case "interactive":
			return Interactive;
		case "normal_bgcolor":
			return NormalBGColor;
		case "opacity":
			return Opacity;
		case "position":
			return Position;
		case "pressed_bgcolor":
			return PressedBGColor;
		case "relative_position":
			return RelativePosition;
		case "screen_pos":
			return ScreenPosition;
		case "screen_rect":
			return ScreenRect;
		case "size":
			return Size;
		case "text":
			return Text;
		case "visible":
			return Visible;
		case "width":
			return Width;
		case "world_pos":
			return ScriptMethod_WorldPosition;
		case "zorder":
			return ZOrder;
		default:
			return _default.AsScriptInspectable()?.ScriptGet(key_);
		}
	}

	/// <summary>
	/// Answers whether a name exists, not whether it holds data.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		switch ((key_ == null) ? "" : key_.ToString())
		{
		case "bgsprite_color":
		case "bgsprite_disabled_color":
		case "bgsprite_pressed_color":
		case "camera":
		case "click_sound":
		case "dialog":
		case "disabled_bgcolor":
		case "enabled":
		case "focus_bgcolor":
		case "font":
		case "font_size":
		case "game_object":
		case "height":
		case "hover_bgcolor":
		case "interactive":
		case "normal_bgcolor":
		case "opacity":
		case "position":
		case "pressed_bgcolor":
		case "relative_position":
		case "screen_pos":
		case "screen_rect":
		case "size":
		case "text":
		case "visible":
		case "width":
		case "world_pos":
		case "zorder":
			// Every key this class handles reports true whatever its current value.
			return true;
		default:
			// Without a fallback inspector, unknown keys are simply absent.
			if (_default == null)
			{
				return false;
			}
			return _default.AsScriptInspectable().ScriptIsSet(key_);
		}
	}

	/// <summary>
	/// Mirrors ScriptGet key for key but reports success through the return value; game_object
	/// yields true even when _default is null.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_)
	{
		switch ((key_ == null) ? "" : key_.ToString())
		{
		case "bgsprite_color":
			result_ = BGSpriteColor;
			return true;
		case "bgsprite_disabled_color":
			result_ = BGSpriteDisabledColor;
			return true;
		case "bgsprite_pressed_color":
			result_ = BGSpritePressedColor;
			return true;
		case "camera":
			result_ = Camera;
			return true;
		case "click_sound":
			result_ = ClickSound;
			return true;
		case "dialog":
			result_ = Dialog;
			return true;
		case "disabled_bgcolor":
			result_ = DisabledBGColor;
			return true;
		case "enabled":
			result_ = Enabled;
			return true;
		case "focus_bgcolor":
			result_ = FocusBGColor;
			return true;
		case "font":
			result_ = Font;
			return true;
		case "font_size":
			result_ = FontSize;
			return true;
		case "game_object":
			result_ = _default;
			return true;
		case "height":
			result_ = Height;
			return true;
		case "hover_bgcolor":
			result_ = HoverBGColor;
			return true;
		case "interactive":
			result_ = Interactive;
			return true;
		case "normal_bgcolor":
			result_ = NormalBGColor;
			return true;
		case "opacity":
			result_ = Opacity;
			return true;
		case "position":
			result_ = Position;
			return true;
		case "pressed_bgcolor":
			result_ = PressedBGColor;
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
		case "text":
			result_ = Text;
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
			IScriptInspectable inspectable = _default.AsScriptInspectable();
			if (inspectable != null)
			{
				return inspectable.ScriptTryGet(key_, out result_);
			}
			// An out parameter must be assigned on every path, so a missing key leaves null.
			result_ = null;
			return false;
		}
	}

	private ScriptFunction ScriptMethod_WorldPosition
	{
		get
		{
			// Looked up by name as a public instance method matching a delegate that takes the
			// target object and a Camera and returns an FVector3; FlattenHierarchy is included in
			// the flags.
			_ScriptMethod_WorldPosition_info_ = _ScriptMethod_WorldPosition_info_ ?? MemberReferenceExtensions.GetMethod<Func<object, Camera, FVector3>>(GetType(), "WorldPosition", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			// Created once and bound to this inspector, using the shared default-argument array
			// declared below.
			_ScriptMethod_WorldPosition = _ScriptMethod_WorldPosition ?? ScriptFunction.Create(this, _ScriptMethod_WorldPosition_info_, _ScriptMethod_WorldPosition_default_params_, true, false);
			return _ScriptMethod_WorldPosition;
		}
	}

	/// <summary>
	/// A one-element array whose single entry is null; it is never written after initialisation, so
	/// every instance passes the same defaults.
	/// </summary>
	private static object[] _ScriptMethod_WorldPosition_default_params_ = new object[1];

	/// <summary>
	/// Writes go through GuiHelper.SetText rather than assigning _button.Text directly; reads
	/// return the button's Text unchanged.
	/// </summary>
	public IValue<string> Text => _text ?? (_text = Expose(() => _button.Text, delegate(string s)
	{
		GuiHelper.SetText(_button, s);
	}));

	/// <summary>
	/// The null setter leaves this value readable but not writable from scripts; it returns the
	/// font's name prefixed with UI/DFFonts/.
	/// </summary>
	public IValue<string> Font => _font ?? (_font = Expose(() => "UI/DFFonts/" + _button.Font.name, null));

	/// <summary>
	/// Each colour below is created through ExposeColor on first access and then reused, so
	/// repeated lookups return the same wrapper.
	/// </summary>
	public IValue<Color32> NormalBGColor => _normal ?? (_normal = ExposeColor(() => _button.NormalBackgroundColor, delegate(Color32 c)
	{
		_button.NormalBackgroundColor = c;
	}));

	public IValue<Color32> HoverBGColor => _hover ?? (_hover = ExposeColor(() => _button.HoverBackgroundColor, delegate(Color32 c)
	{
		_button.HoverBackgroundColor = c;
	}));

	public IValue<Color32> PressedBGColor => _pressed ?? (_pressed = ExposeColor(() => _button.PressedBackgroundColor, delegate(Color32 c)
	{
		_button.PressedBackgroundColor = c;
	}));

	public IValue<Color32> FocusBGColor => _focus ?? (_focus = ExposeColor(() => _button.FocusBackgroundColor, delegate(Color32 c)
	{
		_button.FocusBackgroundColor = c;
	}));

	/// <summary>
	/// The casts bind to DisabledColor as declared on dfControl rather than to any member of that
	/// name declared on dfButton itself.
	/// </summary>
	public IValue<Color32> DisabledBGColor => _disabled ?? (_disabled = ExposeColor(() => ((dfControl)_button).DisabledColor, delegate(Color32 c)
	{
		((dfControl)_button).DisabledColor = c;
	}));

	public IValue<Color32> BGSpriteColor => _spriteColor ?? (_spriteColor = ExposeColor(() => _button.BgSpriteColor, delegate(Color32 c)
	{
		_button.BgSpriteColor = c;
	}));

	public IValue<Color32> BGSpritePressedColor => _spritePressed ?? (_spritePressed = ExposeColor(() => _button.BgPressedSpriteColor, delegate(Color32 c)
	{
		_button.BgPressedSpriteColor = c;
	}));

	public IValue<Color32> BGSpriteDisabledColor => _spriteDisabled ?? (_spriteDisabled = ExposeColor(() => _button.BgSpriteDisabledColor, delegate(Color32 c)
	{
		_button.BgSpriteDisabledColor = c;
	}));

	/// <summary>
	/// The exposed size is the font's base size times TextScale, rounded up. For example, base 16
	/// with scale 1.3 gives 20.8, which reads as 21. Writing 21 stores 21/16 = 1.3125, which reads
	/// back as exactly 21.
	/// </summary>
	public IValue<int> FontSize => _fontSize ?? (_fontSize = Expose(() => Mathf.CeilToInt((float)_button.Font.FontSize * _button.TextScale), delegate(int i)
	{
		_button.TextScale = (float)i / (float)_button.Font.FontSize;
	}));

	/// <summary>
	/// Passes a factory to the base CreateInspector, which decides how the new inspector is created
	/// and returned.
	/// </summary>
	public static IScriptInspectable Create(object object_)
	{
		return CreateInspector(object_, (object o) => new DFButtonInspector(o));
	}
}
