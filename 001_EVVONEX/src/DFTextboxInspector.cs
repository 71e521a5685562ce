using System;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

/** @class DFTextboxInspector
 *  @brief Provides scripting API access to dfTextbox objects placed inside of dfGUIManager.  The underlying
 *  instance can be accessed through the game_object property.
 *
 *  A number of inspectable properties can also be modified to control things like position, rotation and
 *  visibility/opacity.  Additional properties provide common controls for a text field, allowing the font,
 *  text, and font/color of text to be modified.
 *  @see @ref ScriptInspectableProperties for a list of available properties and functionality. 
 */
public partial class DFTextboxInspector : DFControlInspector, IScriptInspectable
{
	/// <summary>
	/// Shared by every instance: the reflected WorldPosition method is resolved once per class.
	/// </summary>
	private static MethodInfo _ScriptMethod_WorldPosition_info_;
	private ScriptFunction _ScriptMethod_WorldPosition;
	private static object[] _ScriptMethod_WorldPosition_default_params_ = new object[1];

	#region Exposed API Fields

	/** @property text
	 *	@brief Value to display inside of this text field.
	 */
    public IValue<string> Text;
    
    /** @property font
     *  @brief Font name to use for this control.  The font name must exist in the atlas that
     *	is set on the control through the editor.  Changing this value changes the font
     *  displayed by this control.
     */
	public IValue<string> Font;

	/** @property font_size
	 *	@brief Size of the text to display.
	 */
	public IValue<int> FontSize;

	#endregion

	private string GetText()
	{
		return _textbox.Text;
	}

	private void SetText(string s)
	{
		GuiHelper.SetText(_textbox, s);
	}

	private string GetFontPath()
	{
		// A font named "Body" yields "UI/DFFonts/Body".
		return "UI/DFFonts/" + _textbox.Font.name;
	}

	private int GetFontSize()
	{
		// Reports the effective size as base font size times TextScale, rounded up. For example,
		// base 16 at scale 1.1 gives 17.6, reported as 18.
		return Mathf.CeilToInt((float)_textbox.Font.FontSize * _textbox.TextScale);
	}

	private void SetFontSize(int i)
	{
		// Stores a size by changing TextScale, not the font. Setting 24 on a 16-point font gives
		// scale 1.5. A font whose FontSize is zero yields an infinite scale, and reading it back
		// then goes through CeilToInt of infinity.
		_textbox.TextScale = (float)i / (float)_textbox.Font.FontSize;
	}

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
	/// Resolves a script property name. A null or unknown key falls through to the wrapped object's
	/// inspectable.
	/// </summary>
	public object ScriptGet(object key_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
			case "camera":
				return Camera;
			case "click_sound":
				return ClickSound;
			case "dialog":
				return Dialog;
			case "enabled":
				return Enabled;
			case "font":
				return Font;
			case "font_size":
				return FontSize;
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
				return BFScriptInspectableExtensions.AsScriptInspectable(_default)?.ScriptGet(key_);
		}
	}

	/// <summary>
	/// Must list exactly the names handled by ScriptGet and ScriptTryGet. Other keys are set only
	/// if the wrapped object is non-null and reports them itself.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
			case "camera":
			case "click_sound":
			case "dialog":
			case "enabled":
			case "font":
			case "font_size":
			case "game_object":
			case "height":
			case "interactive":
			case "opacity":
			case "position":
			case "relative_position":
			case "screen_pos":
			case "screen_rect":
			case "size":
			case "text":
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
			case "dialog":
				result_ = Dialog;
				return true;
			case "enabled":
				result_ = Enabled;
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
		// Routes construction through the shared CreateInspector helper with a factory for this
		// type.
		return DFControlInspector.CreateInspector<DFTextboxInspector>(object_, o => new DFTextboxInspector(o));
	}

	public DFTextboxInspector(object obj_) : base(obj_)
	{
		_textbox = (dfTextbox)obj_;
		Text = Expose<string>(GetText, SetText);
		Font = Expose<string>(GetFontPath, null);
		FontSize = Expose<int>(GetFontSize, SetFontSize);
	}
	private dfTextbox _textbox = null;
}
