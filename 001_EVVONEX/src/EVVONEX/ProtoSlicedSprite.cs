/*
 * Declares the sliced-sprite prototype, tagged with the proto name sliced_sprite. It adds no data
 * of its own to ProtoSprite and changes only the control type it produces. Serialization runs
 * through the inherited ProtoSprite methods. The script interface repeats the sprite's key table,
 * so scripts read the same inherited fields by the same keys.
 */
using System;
using UnityEngine;
using EVVONEX;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX
{
namespace PELMEVEL
{
namespace ProtoData
{
	/// <summary>
	/// The tag this class is known by in proto data.
	/// </summary>
	[ProtoName("sliced_sprite")]
	public class ProtoSlicedSprite : EVVONEX.PELMEVEL.ProtoData.ProtoSprite, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		public ProtoSlicedSprite()
		{
		}

		/// <summary>
		/// Reports version 0 for this type, which declares no serialized members of its own.
		/// </summary>
		public byte VERSION { get { return 0; } }

		/// <summary>
		/// Null package ID, implemented explicitly, so it is reached only through the interface.
		/// </summary>
		string IBFSerializablePackageID.PackageID { get { return null;}}

		//---------------------------------------------------------------
        // Script Interface
        //---------------------------------------------------------------

		public object ScriptGet(object key_)
		{
		// Keys are matched on ToString(), case-sensitively, so any object whose text equals a key
		// works; a null key matches no case.
		switch(key_==null?null:key_.ToString())
		{
		// Script keys are snake_case and some differ from the field names: controls reads
		// Children, effects reads NamedEffects, init reads InitEffects, and on_click reads
		// ClickEffects. An unknown or null key throws ArgumentException carrying the key text, or
		// <null>. ScriptTryGet returns false in that case instead.
		case "anchor": return Anchor; case "aspect_ratio": return AspectRatio; case "atlas": return Atlas; case "click_sound": return ClickSound; case "clip_children": return ClipChildren; case "color": return Color; case "control_name": return ControlName; case "controls": return Children; case "disabled": return Disabled; case "effects": return NamedEffects; case "enabled": return Enabled; case "exclude_if": return ExcludeIf; case "fill_invert": return FillInvert; case "fillamount": return FillAmount; case "filldirection": return FillDirection; case "h_flip": return HFlip; case "height": return Height; case "hot_zone_scale": return HotZoneScale; case "include_if": return IncludeIf; case "init": return InitEffects; case "interactive": return Interactive; case "left": return Left; case "max_height": return MaxHeight; case "max_size": return MaxSize; case "max_width": return MaxWidth; case "min_height": return MinHeight; case "min_size": return MinSize; case "min_width": return MinWidth; case "name": return Name; case "on_click": return ClickEffects; case "opacity": return Opacity; case "pivot": return Pivot; case "position": return Position; case "prefab": return Prefab; case "rotation": return Rotation; case "scale": return Scale; case "size": return Size; case "sprite": return Sprite; case "style": return Style; case "tooltip": return ToolTip; case "top": return Top; case "v_flip": return VFlip; case "visible": return Visible; case "width": return Width; case "z_order": return ZOrder; default: throw new System.ArgumentException(key_==null?"<null>":key_.ToString());
		}
		}



	/// <summary>
	/// Tells callers whether a key is known, not whether its value is non-null: every listed key
	/// answers true even if the field is null.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		switch(key_==null?null:key_.ToString())
		{
		// Keep this list in step with the cases in ScriptGet and ScriptTryGet; a key added to one
		// but not the others makes IsSet and the lookups disagree.
		case "anchor": return true; case "aspect_ratio": return true; case "atlas": return true; case "click_sound": return true; case "clip_children": return true; case "color": return true; case "control_name": return true; case "controls": return true; case "disabled": return true; case "effects": return true; case "enabled": return true; case "exclude_if": return true; case "fill_invert": return true; case "fillamount": return true; case "filldirection": return true; case "h_flip": return true; case "height": return true; case "hot_zone_scale": return true; case "include_if": return true; case "init": return true; case "interactive": return true; case "left": return true; case "max_height": return true; case "max_size": return true; case "max_width": return true; case "min_height": return true; case "min_size": return true; case "min_width": return true; case "name": return true; case "on_click": return true; case "opacity": return true; case "pivot": return true; case "position": return true; case "prefab": return true; case "rotation": return true; case "scale": return true; case "size": return true; case "sprite": return true; case "style": return true; case "tooltip": return true; case "top": return true; case "v_flip": return true; case "visible": return true; case "width": return true; case "z_order": return true; default: return false;
		}
		}



	/// <summary>
	/// Non-throwing lookup: for a listed key it stores the field, which may be null, and returns
	/// true.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_)
	{
		switch(key_==null?null:key_.ToString())
		{
		// Unknown keys leave result_ null and return false, so the return value, not a null
		// result, is the sign that a key is absent.
		case "anchor": result_ = Anchor; return true; case "aspect_ratio": result_ = AspectRatio; return true; case "atlas": result_ = Atlas; return true; case "click_sound": result_ = ClickSound; return true; case "clip_children": result_ = ClipChildren; return true; case "color": result_ = Color; return true; case "control_name": result_ = ControlName; return true; case "controls": result_ = Children; return true; case "disabled": result_ = Disabled; return true; case "effects": result_ = NamedEffects; return true; case "enabled": result_ = Enabled; return true; case "exclude_if": result_ = ExcludeIf; return true; case "fill_invert": result_ = FillInvert; return true; case "fillamount": result_ = FillAmount; return true; case "filldirection": result_ = FillDirection; return true; case "h_flip": result_ = HFlip; return true; case "height": result_ = Height; return true; case "hot_zone_scale": result_ = HotZoneScale; return true; case "include_if": result_ = IncludeIf; return true; case "init": result_ = InitEffects; return true; case "interactive": result_ = Interactive; return true; case "left": result_ = Left; return true; case "max_height": result_ = MaxHeight; return true; case "max_size": result_ = MaxSize; return true; case "max_width": result_ = MaxWidth; return true; case "min_height": result_ = MinHeight; return true; case "min_size": result_ = MinSize; return true; case "min_width": result_ = MinWidth; return true; case "name": result_ = Name; return true; case "on_click": result_ = ClickEffects; return true; case "opacity": result_ = Opacity; return true; case "pivot": result_ = Pivot; return true; case "position": result_ = Position; return true; case "prefab": result_ = Prefab; return true; case "rotation": result_ = Rotation; return true; case "scale": result_ = Scale; return true; case "size": result_ = Size; return true; case "sprite": result_ = Sprite; return true; case "style": result_ = Style; return true; case "tooltip": result_ = ToolTip; return true; case "top": result_ = Top; return true; case "v_flip": result_ = VFlip; return true; case "visible": result_ = Visible; return true; case "width": result_ = Width; return true; case "z_order": result_ = ZOrder; return true; default: result_ = null; return false;
		}
		}


		
		
		/// <summary>
		/// Gives dfSlicedSprite as the control type instead of the dfSprite that ProtoSprite names;
		/// everything else about the sprite is inherited.
		/// </summary>
		protected override System.Type ControlType { get { return typeof(dfSlicedSprite); } }
	
	}
}
}
}
