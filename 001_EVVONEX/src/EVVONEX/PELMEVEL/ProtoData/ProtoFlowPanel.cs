/*
 * Exposes a flow panel's layout, style and behavior properties to script code by name, and
 * supplies the version and package values its serializer interfaces ask for. The three script
 * methods share one key set of lowercase snake_case names. ScriptGet returns a value or throws,
 * ScriptTryGet returns it through an out parameter with a success flag, and ScriptIsSet reports
 * whether a key is known. Keys are turned into text with ToString before matching, so any object
 * whose text equals a key name works. These methods only read properties and assign nothing on the
 * panel.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using System;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.ProtoData
{
	[ProtoName(new string[] { "vertical", "horizontal" })]
	public class ProtoFlowPanel : ProtoPanel, EVVONEX.Core.Serialization.IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID, EVVONEX.Core.BFScript.IScriptInspectable
	{
		private static Dictionary<string, int> bkl;
		private static Dictionary<string, int> bkm;
		private static Dictionary<string, int> bkn;
		// Has no setter and yields 0 on every read, so every instance reports the same version.
		public byte VERSION
		{
			get
			{
				return 0;
			}
		}
		// Implemented explicitly, so it is reachable only through an IBFSerializablePackageID
		// reference and not on a ProtoFlowPanel variable; it always yields null.
		string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID
		{
			get
			{
				return null;
			}
		}
		// Looks up one property by its script key and returns it as object. For example, the key
		// "z_order" returns ZOrder. Unlike ScriptTryGet, an unknown key is an error here rather
		// than a false result.
		public object ScriptGet(object key_)
		{
			// A null key becomes a null switch value, which matches no case and falls to default.
			// Matching is exact and case-sensitive, so "Width" is not the same key as "width".
			switch (key_ != null ? key_.ToString() : null)
			{
				case "anchor":
					return Anchor;
				case "aspect_ratio":
					return AspectRatio;
				case "back_color":
					return BackColor;
				case "background":
					return Background;
				case "click_sound":
					return ClickSound;
				case "clip_children":
					return ClipChildren;
				case "control_name":
					return ControlName;
				// Some keys differ from the property they read: "controls" gives Children,
				// "effects" NamedEffects, "init" InitEffects, "on_click" ClickEffects, and "flow"
				// FlowLayout.
				case "controls":
					return Children;
				case "effects":
					return NamedEffects;
				case "enabled":
					return Enabled;
				case "exclude_if":
					return ExcludeIf;
				case "fit_to_contents":
					return FitToContents;
				case "flow":
					return FlowLayout;
				case "height":
					return Height;
				case "hot_zone_scale":
					return HotZoneScale;
				case "include_if":
					return IncludeIf;
				case "init":
					return InitEffects;
				case "interactive":
					return Interactive;
				case "left":
					return Left;
				case "max_height":
					return MaxHeight;
				case "max_size":
					return MaxSize;
				case "max_width":
					return MaxWidth;
				case "min_height":
					return MinHeight;
				case "min_size":
					return MinSize;
				case "min_width":
					return MinWidth;
				case "name":
					return Name;
				case "on_click":
					return ClickEffects;
				case "opacity":
					return Opacity;
				case "pad":
					return Pad;
				case "pad_bottom":
					return PadBottom;
				case "pad_left":
					return PadLeft;
				case "pad_right":
					return PadRight;
				case "pad_top":
					return PadTop;
				case "pivot":
					return Pivot;
				case "position":
					return Position;
				case "prefab":
					return Prefab;
				case "rotation":
					return Rotation;
				case "scale":
					return Scale;
				case "size":
					return Size;
				case "style":
					return Style;
				case "tooltip":
					return ToolTip;
				case "top":
					return Top;
				case "visible":
					return Visible;
				case "width":
					return Width;
				case "z_order":
					return ZOrder;
				default:
					// The message carries the key text, or "<null>" when no key was given. For
					// example, the key "colour" throws with message "colour".
					throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
			}
		}
		// Answers whether the key names a known property, not whether that property holds a value.
		// "tooltip" yields true even while ToolTip is null.
		public bool ScriptIsSet(object key_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				// These cases list the same keys that ScriptGet handles, only in a different
				// order. A key added to one method has to be added to all three to stay
				// consistent.
				case "control_name":
					return true;
				case "controls":
					return true;
				case "effects":
					return true;
				case "enabled":
					return true;
				case "exclude_if":
					return true;
				case "fit_to_contents":
					return true;
				case "flow":
					return true;
				case "height":
					return true;
				case "hot_zone_scale":
					return true;
				case "include_if":
					return true;
				case "init":
					return true;
				case "interactive":
					return true;
				case "left":
					return true;
				case "max_height":
					return true;
				case "max_size":
					return true;
				case "max_width":
					return true;
				case "min_height":
					return true;
				case "min_size":
					return true;
				case "min_width":
					return true;
				case "name":
					return true;
				case "on_click":
					return true;
				case "opacity":
					return true;
				case "pad":
					return true;
				case "pad_bottom":
					return true;
				case "pad_left":
					return true;
				case "pad_right":
					return true;
				case "pad_top":
					return true;
				case "pivot":
					return true;
				case "position":
					return true;
				case "prefab":
					return true;
				case "rotation":
					return true;
				case "scale":
					return true;
				case "size":
					return true;
				case "style":
					return true;
				case "tooltip":
					return true;
				case "top":
					return true;
				case "visible":
					return true;
				case "width":
					return true;
				case "z_order":
					return true;
				case "anchor":
					return true;
				case "aspect_ratio":
					return true;
				case "back_color":
					return true;
				case "background":
					return true;
				case "click_sound":
					return true;
				case "clip_children":
					return true;
				// Null and unrecognized keys both land here and yield false instead of throwing.
				default:
					return false;
			}
		}
		// Uses the same key-to-property mapping as ScriptGet, but reports failure through its
		// return value instead of an exception. This suits callers that probe keys which may not
		// exist.
		public bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "anchor":
					result_ = Anchor;
					return true;
				case "aspect_ratio":
					result_ = AspectRatio;
					return true;
				case "back_color":
					result_ = BackColor;
					return true;
				case "background":
					result_ = Background;
					return true;
				case "click_sound":
					result_ = ClickSound;
					return true;
				case "clip_children":
					result_ = ClipChildren;
					return true;
				case "control_name":
					result_ = ControlName;
					return true;
				case "controls":
					result_ = Children;
					return true;
				case "effects":
					result_ = NamedEffects;
					return true;
				case "enabled":
					result_ = Enabled;
					return true;
				case "exclude_if":
					result_ = ExcludeIf;
					return true;
				case "fit_to_contents":
					result_ = FitToContents;
					return true;
				case "flow":
					result_ = FlowLayout;
					return true;
				case "height":
					result_ = Height;
					return true;
				case "hot_zone_scale":
					result_ = HotZoneScale;
					return true;
				case "include_if":
					result_ = IncludeIf;
					return true;
				case "init":
					result_ = InitEffects;
					return true;
				case "interactive":
					result_ = Interactive;
					return true;
				case "left":
					result_ = Left;
					return true;
				case "max_height":
					result_ = MaxHeight;
					return true;
				case "max_size":
					result_ = MaxSize;
					return true;
				case "max_width":
					result_ = MaxWidth;
					return true;
				case "min_height":
					result_ = MinHeight;
					return true;
				case "min_size":
					result_ = MinSize;
					return true;
				case "min_width":
					result_ = MinWidth;
					return true;
				case "name":
					result_ = Name;
					return true;
				case "on_click":
					result_ = ClickEffects;
					return true;
				case "opacity":
					result_ = Opacity;
					return true;
				case "pad":
					result_ = Pad;
					return true;
				case "pad_bottom":
					result_ = PadBottom;
					return true;
				case "pad_left":
					result_ = PadLeft;
					return true;
				case "pad_right":
					result_ = PadRight;
					return true;
				case "pad_top":
					result_ = PadTop;
					return true;
				case "pivot":
					result_ = Pivot;
					return true;
				case "position":
					result_ = Position;
					return true;
				case "prefab":
					result_ = Prefab;
					return true;
				case "rotation":
					result_ = Rotation;
					return true;
				case "scale":
					result_ = Scale;
					return true;
				case "size":
					result_ = Size;
					return true;
				case "style":
					result_ = Style;
					return true;
				case "tooltip":
					result_ = ToolTip;
					return true;
				case "top":
					result_ = Top;
					return true;
				case "visible":
					result_ = Visible;
					return true;
				case "width":
					result_ = Width;
					return true;
				case "z_order":
					result_ = ZOrder;
					return true;
				default:
					// An out parameter must be assigned on every path, so a failed lookup sets it
					// to null before returning false.
					result_ = null;
					return false;
			}
		}
	}
}
