/*
 * Builds a scroll panel prototype whose items come from data: on top of the base scroll panel
 * description it holds a data expression, an item template (an expression or a control prototype)
 * and an effect to run for each item. Serialize and Deserialize handle these four members by name
 * and pass every other member to the base class. ScriptGet, ScriptTryGet and ScriptIsSet give
 * scripts the same fixed table of snake_case keys over both inherited and local members, so a new
 * member must be added to all three switches. Init first lets the base configure the control, then
 * picks the item template, evaluates the data list and hands both to the BFScrollPanel with a
 * per-item callback.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData
{
    [ProtoName("bf_scroll_panel")]
    public class ProtoBFScrollPanel : ProtoScrollPanel, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Evaluated in Init as a List&lt;object&gt; against the context; each element is passed to
        /// the InitItem callback under the name "data".
        /// </summary>
        [ProtoSchema("@data", Parse.As.Type)]
        public Expression Data;

        /// <summary>
        /// Evaluated twice in Init: once as a ProtoControl and once as a GameObject, so one
        /// expression can supply either kind of item template.
        /// </summary>
        [ProtoSchema("@item_prefab", Parse.As.Type)]
        public Expression ItemPrefab;

        /// <summary>
        /// Used as the item template only when ItemPrefab does not evaluate to a ProtoControl.
        /// </summary>
        [ProtoSchema(".item_control", Parse.As.Type)]
        public ProtoControl ItemControl;

        /// <summary>
        /// Run once per item through the callback built in Init; when it is null the callback does
        /// nothing.
        /// </summary>
        [ProtoSchema(".init_item", Parse.As.Type)]
        public RPG.ProtoEffect InitItem;

        #region IBFSerializable

        /// <summary>
        /// Always 0; this value comes back as version_ in Deserialize and is passed through to the
        /// base for members this class does not handle.
        /// </summary>
        public Byte VERSION { get { return 0; } }

        String IBFSerializablePackageID.PackageID { get { return null; } }

        /// <summary>
        /// Writes the base members first, then only those local members that are not null, so a
        /// member left unset is absent from the output and stays null after Deserialize.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            if (Data != null)
                serializer_.SerializeMember("Data", Data);
            if (ItemPrefab != null)
                serializer_.SerializeMember("ItemPrefab", ItemPrefab);
            if (ItemControl != null)
                serializer_.SerializeMember("ItemControl", ItemControl);
            if (InitItem != null)
                serializer_.SerializeMember("InitItem", InitItem);
        }

        /// <summary>
        /// Called once per stored member; the case labels must match the names written in
        /// Serialize. Any other name goes to the base class, so inherited members round-trip
        /// through the same path. A value of the wrong type fails at the cast.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Data": Data = (Expression)value_; break;
                case "ItemPrefab": ItemPrefab = (Expression)value_; break;
                case "ItemControl": ItemControl = (ProtoControl)value_; break;
                case "InitItem": InitItem = (RPG.ProtoEffect)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        #endregion

        #region IBFScriptIndexable

        /// <summary>
        /// Matches on the key's ToString(), so any key object whose text equals a listed name
        /// works. Some script names differ from the member names: "controls" gives Children,
        /// "effects" gives NamedEffects, "init" gives InitEffects and "on_click" gives
        /// ClickEffects. A null key or an unknown name reaches the throw below.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "add_momentum": return AddMomentum;
                case "anchor": return Anchor;
                case "aspect_ratio": return AspectRatio;
                case "auto_layout": return AutoLayout;
                case "auto_reset": return AutoReset;
                case "back_color": return BackColor;
                case "background": return Background;
                case "click_sound": return ClickSound;
                case "clip_children": return ClipChildren;
                case "control_name": return ControlName;
                case "controls": return Children;
                case "data": return Data;
                case "effects": return NamedEffects;
                case "enabled": return Enabled;
                case "exclude_if": return ExcludeIf;
                case "flow_direction": return FlowDirection;
                case "flow_pad_bottom": return FlowPadBottom;
                case "flow_pad_left": return FlowPadLeft;
                case "flow_pad_right": return FlowPadRight;
                case "flow_pad_top": return FlowPadTop;
                case "height": return Height;
                case "honor_scale": return HonorScale;
                case "hot_zone_scale": return HotZoneScale;
                case "include_if": return IncludeIf;
                case "init": return InitEffects;
                case "init_item": return InitItem;
                case "interactive": return Interactive;
                case "item_control": return ItemControl;
                case "item_prefab": return ItemPrefab;
                case "left": return Left;
                case "max_height": return MaxHeight;
                case "max_size": return MaxSize;
                case "max_width": return MaxWidth;
                case "min_height": return MinHeight;
                case "min_size": return MinSize;
                case "min_width": return MinWidth;
                case "name": return Name;
                case "on_click": return ClickEffects;
                case "opacity": return Opacity;
                case "pad_bottom": return PadBottom;
                case "pad_left": return PadLeft;
                case "pad_right": return PadRight;
                case "pad_top": return PadTop;
                case "pivot": return Pivot;
                case "position": return Position;
                case "prefab": return Prefab;
                case "reverse_order": return ReverseOrder;
                case "rotation": return Rotation;
                case "scale": return Scale;
                case "scroll_pos": return ScrollPos;
                case "size": return Size;
                case "snap_to_center": return SnapToCenter;
                case "style": return Style;
                case "tooltip": return ToolTip;
                case "top": return Top;
                case "visible": return Visible;
                case "width": return Width;
                case "wrap_layout": return WrapLayout;
                case "z_order": return ZOrder;
            }
            // The message is the unknown key's text, or "<null>" when the key itself is null.
            throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
        }

        /// <summary>
        /// Returns true for every name in the table whatever the member currently holds, including
        /// null. It returns false only for unknown names and a null key, so its answers match
        /// whether ScriptTryGet finds the key.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "add_momentum": return true;
                case "anchor": return true;
                case "aspect_ratio": return true;
                case "auto_layout": return true;
                case "auto_reset": return true;
                case "back_color": return true;
                case "background": return true;
                case "click_sound": return true;
                case "clip_children": return true;
                case "control_name": return true;
                case "controls": return true;
                case "data": return true;
                case "effects": return true;
                case "enabled": return true;
                case "exclude_if": return true;
                case "flow_direction": return true;
                case "flow_pad_bottom": return true;
                case "flow_pad_left": return true;
                case "flow_pad_right": return true;
                case "flow_pad_top": return true;
                case "height": return true;
                case "honor_scale": return true;
                case "hot_zone_scale": return true;
                case "include_if": return true;
                case "init": return true;
                case "init_item": return true;
                case "interactive": return true;
                case "item_control": return true;
                case "item_prefab": return true;
                case "left": return true;
                case "max_height": return true;
                case "max_size": return true;
                case "max_width": return true;
                case "min_height": return true;
                case "min_size": return true;
                case "min_width": return true;
                case "name": return true;
                case "on_click": return true;
                case "opacity": return true;
                case "pad_bottom": return true;
                case "pad_left": return true;
                case "pad_right": return true;
                case "pad_top": return true;
                case "pivot": return true;
                case "position": return true;
                case "prefab": return true;
                case "reverse_order": return true;
                case "rotation": return true;
                case "scale": return true;
                case "scroll_pos": return true;
                case "size": return true;
                case "snap_to_center": return true;
                case "style": return true;
                case "tooltip": return true;
                case "top": return true;
                case "visible": return true;
                case "width": return true;
                case "wrap_layout": return true;
                case "z_order": return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same key table as ScriptGet but reports a miss with false instead of throwing.
        /// A found member whose value is null still returns true, with result_ set to null.
        /// </summary>
        public Boolean ScriptTryGet(object key_, out object result_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "add_momentum": result_ = AddMomentum; return true;
                case "anchor": result_ = Anchor; return true;
                case "aspect_ratio": result_ = AspectRatio; return true;
                case "auto_layout": result_ = AutoLayout; return true;
                case "auto_reset": result_ = AutoReset; return true;
                case "back_color": result_ = BackColor; return true;
                case "background": result_ = Background; return true;
                case "click_sound": result_ = ClickSound; return true;
                case "clip_children": result_ = ClipChildren; return true;
                case "control_name": result_ = ControlName; return true;
                case "controls": result_ = Children; return true;
                case "data": result_ = Data; return true;
                case "effects": result_ = NamedEffects; return true;
                case "enabled": result_ = Enabled; return true;
                case "exclude_if": result_ = ExcludeIf; return true;
                case "flow_direction": result_ = FlowDirection; return true;
                case "flow_pad_bottom": result_ = FlowPadBottom; return true;
                case "flow_pad_left": result_ = FlowPadLeft; return true;
                case "flow_pad_right": result_ = FlowPadRight; return true;
                case "flow_pad_top": result_ = FlowPadTop; return true;
                case "height": result_ = Height; return true;
                case "honor_scale": result_ = HonorScale; return true;
                case "hot_zone_scale": result_ = HotZoneScale; return true;
                case "include_if": result_ = IncludeIf; return true;
                case "init": result_ = InitEffects; return true;
                case "init_item": result_ = InitItem; return true;
                case "interactive": result_ = Interactive; return true;
                case "item_control": result_ = ItemControl; return true;
                case "item_prefab": result_ = ItemPrefab; return true;
                case "left": result_ = Left; return true;
                case "max_height": result_ = MaxHeight; return true;
                case "max_size": result_ = MaxSize; return true;
                case "max_width": result_ = MaxWidth; return true;
                case "min_height": result_ = MinHeight; return true;
                case "min_size": result_ = MinSize; return true;
                case "min_width": result_ = MinWidth; return true;
                case "name": result_ = Name; return true;
                case "on_click": result_ = ClickEffects; return true;
                case "opacity": result_ = Opacity; return true;
                case "pad_bottom": result_ = PadBottom; return true;
                case "pad_left": result_ = PadLeft; return true;
                case "pad_right": result_ = PadRight; return true;
                case "pad_top": result_ = PadTop; return true;
                case "pivot": result_ = Pivot; return true;
                case "position": result_ = Position; return true;
                case "prefab": result_ = Prefab; return true;
                case "reverse_order": result_ = ReverseOrder; return true;
                case "rotation": result_ = Rotation; return true;
                case "scale": result_ = Scale; return true;
                case "scroll_pos": result_ = ScrollPos; return true;
                case "size": result_ = Size; return true;
                case "snap_to_center": result_ = SnapToCenter; return true;
                case "style": result_ = Style; return true;
                case "tooltip": result_ = ToolTip; return true;
                case "top": result_ = Top; return true;
                case "visible": result_ = Visible; return true;
                case "width": result_ = Width; return true;
                case "wrap_layout": result_ = WrapLayout; return true;
                case "z_order": result_ = ZOrder; return true;
            }
            // The out parameter must be assigned on every path, so a miss sets it to null before
            // returning false.
            result_ = null;
            return false;
        }

        #endregion

        /// <summary>
        /// Reports BFScrollPanel as the control type; the item setup in Init only runs when the
        /// control really is a BFScrollPanel.
        /// </summary>
        protected override Type ControlType { get { return typeof(BFScrollPanel); } }

        protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
        {
            // The base settings are applied first, so the common control properties are in place
            // before the item template and data are attached.
            base.Init(control_, context_, defaults_);

            // The as-cast gives null for any other control type. The item expressions below are
            // still evaluated, but no items are set up.
            var scrollpanel = control_ as BFScrollPanel;

            // A ProtoControl from the ItemPrefab expression takes priority over the ItemControl
            // field; the field is used only when that evaluation gives null. For example, if
            // ItemControl is set and ItemPrefab yields a control prototype, that prototype is
            // used.
            var item_control = ItemPrefab.EvaluateAs<ProtoControl>(context_) ?? ItemControl;
            // Only used in the else branch, when neither source gave a control prototype.
            var item_prefab = ItemPrefab.EvaluateAs<GameObject>(context_);

            if (scrollpanel != null)
            {
                // When both templates exist, the control prototype wins and item_prefab is
                // ignored.
                if (item_control != null)
                {
                    // The callback closes over context_ and checks InitItem each time it runs. It
                    // executes the effect with "item" bound to the created item control and "data"
                    // bound to that item's element of the data list.
                    scrollpanel.Init(
                        item_control,
                        Data.EvaluateAs<List<object>>(context_),
                        (control, data) => { if (InitItem != null) InitItem.Execute(context_, "item", control, "data", data); });
                }
                else
                {
                    // Same data list and per-item callback as the branch above, but items are
                    // built from a GameObject prefab; this branch is also taken when item_prefab
                    // is null.
                    scrollpanel.Init(
                        item_prefab,
                        Data.EvaluateAs<List<object>>(context_),
                        (control, data) => { if (InitItem != null) InitItem.Execute(context_, "item", control, "data", data); });
                }
            }
        }
    }
}
