/*
 * Defines the specific control kinds the data can name, each built on the generic control proto.
 * Each one chooses, through ControlType, the GUI type built when no prefab is given. Each extends
 * Init by running the base first, then casting the built control and applying its own members,
 * which also fall back to style defaults under their script names. A prefab can yield another
 * control type, and then the cast fails and those extra members are skipped. Serialization and
 * script lookup follow the base pattern: own members by name, with everything else passed to the
 * base class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// A panel: background, padding, an optional flow layout of its children.
	/// </summary>
	[ProtoName("panel")]
	[RecursiveImport(true)]
	public class ProtoPanel : ProtoControl, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// Lays the children out in a row or column.
		/// </summary>
		public class ProtoFlowLayout : ProtoObject, IBFSerializable, IBFSerializablePackageID
		{
			/// <summary>
			/// The flow members take no style defaults; ProtoPanel reads them straight from the
			/// flow element.
			/// </summary>
			[ProtoSchema("@direction", Parse.As.Type)]
			public Expression Direction;
			[ProtoSchema("@spacing", Parse.As.Type)]
			public Expression Spacing;
			[ProtoSchema("@center", Parse.As.Type)]
			public Expression Center;

			public byte VERSION { get { return 0; } }
			string IBFSerializablePackageID.PackageID { get { return null; } }
			/// <summary>
			/// Written only when set; Deserialize reads the same names back.
			/// </summary>
			public override void Serialize(IBFMemberSerializer serializer_)
			{
				if (Direction != null) serializer_.SerializeMember("Direction", Direction);
				if (Spacing != null) serializer_.SerializeMember("Spacing", Spacing);
				if (Center != null) serializer_.SerializeMember("Center", Center);
			}

			public override void Deserialize(byte version_, string member_, object value_)
			{
				switch (member_)
				{
					case "Direction": Direction = (Expression)value_; break;
					case "Spacing": Spacing = (Expression)value_; break;
					case "Center": Center = (Expression)value_; break;
					default: base.Deserialize(version_, member_, value_); break;
				}
			}

			public override bool ScriptTryGet(object key_, out object result_)
			{
				switch (key_ != null ? key_.ToString() : null)
				{
					case "direction": result_ = Direction; return true;
					case "spacing": result_ = Spacing; return true;
					case "center": result_ = Center; return true;
					default: return base.ScriptTryGet(key_, out result_);
				}
			}

			/// <summary>
			/// This nested class overrides ScriptIsSet and ScriptGet itself, and both go through
			/// its ScriptTryGet.
			/// </summary>
			public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
			public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
		}

		/// <summary>
		/// Sprite name for the panel background, falling back to the style's background default.
		/// </summary>
		[ProtoSchema("@background", Parse.As.Type)]
		public Expression Background;
		[ProtoSchema("@back_color", Parse.As.Type)]
		public Expression BackColor;
		[ProtoSchema("@fit_to_contents", Parse.As.Type)]
		public Expression FitToContents;
		[ProtoSchema("@pad", Parse.As.Type)]
		public Expression Pad;
		[ProtoSchema("@pad_left", Parse.As.Type)]
		public Expression PadLeft;
		[ProtoSchema("@pad_right", Parse.As.Type)]
		public Expression PadRight;
		[ProtoSchema("@pad_top", Parse.As.Type)]
		public Expression PadTop;
		[ProtoSchema("@pad_bottom", Parse.As.Type)]
		public Expression PadBottom;
		/// <summary>
		/// When present, a flow layout component is added to the panel during Init.
		/// </summary>
		[ProtoSchema(".flow", Parse.As.Type)]
		public ProtoFlowLayout FlowLayout;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// Panels built without a prefab are dfPanel, so the cast in Init succeeds for them.
		/// </summary>
		protected override Type ControlType { get { return typeof(dfPanel); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			// The base members, click handler and reflected members are applied first.
			base.Init(control_, context_, defaults_);
			var panel = control_ as dfPanel;
			// A prefab whose root is not a dfPanel keeps only the base members.
			if (panel == null) return;
			Set<string>(context_, s => panel.BackgroundSprite = s, Get(Background, defaults_, "background"));
			if (FlowLayout != null)
			{
				// A new dfPanelFlowLayout is added to the panel's game object on every build.
				var flow = panel.gameObject.AddComponent<dfPanelFlowLayout>();
				Set<dfScrollPanel.LayoutDirection>(context_, d => flow.FlowDirection = d, FlowLayout.Direction);
				// One Spacing value fills both axes: 4 gives (4, 4).
				Set<float>(context_, s => flow.ItemSpacing = new Vector2(s, s), FlowLayout.Spacing);
				Set<bool>(context_, c => flow.Center = c, FlowLayout.Center);
			}
		}

		protected override void PostInit(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			// Runs after the children are built, so they are already in place when the panel is
			// fitted. An unset flag counts as false.
			if (Get(FitToContents, defaults_, "fit_to_contents").EvaluateAs(context_, false))
			{
				// An unset Pad counts as 0, and a Pad of 8 calls FitToContents(8, 8).
				var pad = Get(Pad, defaults_, "pad").EvaluateAs(context_, 0);
				control_.FitToContents(pad, pad);
			}
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			// Base members are written first, then the panel's own members, each only when set.
			base.Serialize(serializer_);
			if (Background != null) serializer_.SerializeMember("Background", Background);
			if (BackColor != null) serializer_.SerializeMember("BackColor", BackColor);
			if (FitToContents != null) serializer_.SerializeMember("FitToContents", FitToContents);
			if (Pad != null) serializer_.SerializeMember("Pad", Pad);
			if (PadLeft != null) serializer_.SerializeMember("PadLeft", PadLeft);
			if (PadRight != null) serializer_.SerializeMember("PadRight", PadRight);
			if (PadTop != null) serializer_.SerializeMember("PadTop", PadTop);
			if (PadBottom != null) serializer_.SerializeMember("PadBottom", PadBottom);
			if (FlowLayout != null) serializer_.SerializeMember("FlowLayout", FlowLayout);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			// The panel's own names are handled here; others, including every ProtoControl member,
			// go to the base.
			switch (member_)
			{
				case "Background": Background = (Expression)value_; break;
				case "BackColor": BackColor = (Expression)value_; break;
				case "FitToContents": FitToContents = (Expression)value_; break;
				case "Pad": Pad = (Expression)value_; break;
				case "PadLeft": PadLeft = (Expression)value_; break;
				case "PadRight": PadRight = (Expression)value_; break;
				case "PadTop": PadTop = (Expression)value_; break;
				case "PadBottom": PadBottom = (Expression)value_; break;
				case "FlowLayout": FlowLayout = (ProtoFlowLayout)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			// There is no ScriptIsSet or ScriptGet override here. The ones inherited from
			// ProtoControl call this method virtually, so panel keys are found through them.
			switch (key_ != null ? key_.ToString() : null)
			{
				case "background": result_ = Background; return true;
				case "back_color": result_ = BackColor; return true;
				case "fit_to_contents": result_ = FitToContents; return true;
				case "pad": result_ = Pad; return true;
				case "pad_left": result_ = PadLeft; return true;
				case "pad_right": result_ = PadRight; return true;
				case "pad_top": result_ = PadTop; return true;
				case "pad_bottom": result_ = PadBottom; return true;
				case "flow": result_ = FlowLayout; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}
	}

	/// <summary>
	/// A scrolling panel that can lay its items out in a flow.
	/// </summary>
	[ProtoName("scroll_panel")]
	[RecursiveImport(true)]
	public class ProtoScrollPanel : ProtoControl, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@background", Parse.As.Type)]
		public Expression Background;
		[ProtoSchema("@back_color", Parse.As.Type)]
		public Expression BackColor;
		[ProtoSchema("@auto_layout", Parse.As.Type)]
		public Expression AutoLayout;
		[ProtoSchema("@auto_reset", Parse.As.Type)]
		public Expression AutoReset;
		[ProtoSchema("@wrap_layout", Parse.As.Type)]
		public Expression WrapLayout;
		[ProtoSchema("@add_momentum", Parse.As.Type)]
		public Expression AddMomentum;
		[ProtoSchema("@flow_direction", Parse.As.Type)]
		public Expression FlowDirection;
		[ProtoSchema("@flow_pad_left", Parse.As.Type)]
		public Expression FlowPadLeft;
		[ProtoSchema("@flow_pad_right", Parse.As.Type)]
		public Expression FlowPadRight;
		[ProtoSchema("@flow_pad_top", Parse.As.Type)]
		public Expression FlowPadTop;
		[ProtoSchema("@flow_pad_bottom", Parse.As.Type)]
		public Expression FlowPadBottom;
		[ProtoSchema("@pad_left", Parse.As.Type)]
		public Expression PadLeft;
		[ProtoSchema("@pad_right", Parse.As.Type)]
		public Expression PadRight;
		[ProtoSchema("@pad_top", Parse.As.Type)]
		public Expression PadTop;
		[ProtoSchema("@pad_bottom", Parse.As.Type)]
		public Expression PadBottom;
		[ProtoSchema("@honor_scale", Parse.As.Type)]
		public Expression HonorScale;
		[ProtoSchema("@reverse_order", Parse.As.Type)]
		public Expression ReverseOrder;
		[ProtoSchema("@scroll_pos", Parse.As.Type)]
		public Expression ScrollPos;
		[ProtoSchema("@snap_to_center", Parse.As.Type)]
		public Expression SnapToCenter;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// A scroll panel built without a prefab is a dfScrollPanel, so the cast in Init succeeds.
		/// </summary>
		protected override Type ControlType { get { return typeof(dfScrollPanel); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			// The base members are applied before the scroll settings.
			base.Init(control_, context_, defaults_);
			var panel = control_ as dfScrollPanel;
			// With a prefab that is not a dfScrollPanel, only the base members apply.
			if (panel == null) return;
			Set<string>(context_, s => panel.BackgroundSprite = s, Get(Background, defaults_, "background"));
			Set<bool>(context_, b => panel.AutoReset = b, Get(AutoReset, defaults_, "auto_reset"));
			Set<bool>(context_, b => panel.WrapLayout = b, Get(WrapLayout, defaults_, "wrap_layout"));
			Set<bool>(context_, b => panel.UseScrollMomentum = b, Get(AddMomentum, defaults_, "add_momentum"));
			// The direction is evaluated as dfScrollPanel's layout direction enum, from the member
			// or the style's flow_direction default.
			Set<dfScrollPanel.LayoutDirection>(context_, d => panel.FlowDirection = d, Get(FlowDirection, defaults_, "flow_direction"));
			// AutoLayout is applied last, after the wrap, momentum and direction settings.
			Set<bool>(context_, b => panel.AutoLayout = b, Get(AutoLayout, defaults_, "auto_layout"));
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			// Same pattern as ProtoPanel: base members first, then the scroll panel's own, each
			// only when set.
			base.Serialize(serializer_);
			if (Background != null) serializer_.SerializeMember("Background", Background);
			if (BackColor != null) serializer_.SerializeMember("BackColor", BackColor);
			if (AutoLayout != null) serializer_.SerializeMember("AutoLayout", AutoLayout);
			if (AutoReset != null) serializer_.SerializeMember("AutoReset", AutoReset);
			if (WrapLayout != null) serializer_.SerializeMember("WrapLayout", WrapLayout);
			if (AddMomentum != null) serializer_.SerializeMember("AddMomentum", AddMomentum);
			if (FlowDirection != null) serializer_.SerializeMember("FlowDirection", FlowDirection);
			if (FlowPadLeft != null) serializer_.SerializeMember("FlowPadLeft", FlowPadLeft);
			if (FlowPadRight != null) serializer_.SerializeMember("FlowPadRight", FlowPadRight);
			if (FlowPadTop != null) serializer_.SerializeMember("FlowPadTop", FlowPadTop);
			if (FlowPadBottom != null) serializer_.SerializeMember("FlowPadBottom", FlowPadBottom);
			if (PadLeft != null) serializer_.SerializeMember("PadLeft", PadLeft);
			if (PadRight != null) serializer_.SerializeMember("PadRight", PadRight);
			if (PadTop != null) serializer_.SerializeMember("PadTop", PadTop);
			if (PadBottom != null) serializer_.SerializeMember("PadBottom", PadBottom);
			if (HonorScale != null) serializer_.SerializeMember("HonorScale", HonorScale);
			if (ReverseOrder != null) serializer_.SerializeMember("ReverseOrder", ReverseOrder);
			if (ScrollPos != null) serializer_.SerializeMember("ScrollPos", ScrollPos);
			if (SnapToCenter != null) serializer_.SerializeMember("SnapToCenter", SnapToCenter);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			// The scroll panel's own names are handled here; every other name goes to
			// ProtoControl.
			switch (member_)
			{
				case "Background": Background = (Expression)value_; break;
				case "BackColor": BackColor = (Expression)value_; break;
				case "AutoLayout": AutoLayout = (Expression)value_; break;
				case "AutoReset": AutoReset = (Expression)value_; break;
				case "WrapLayout": WrapLayout = (Expression)value_; break;
				case "AddMomentum": AddMomentum = (Expression)value_; break;
				case "FlowDirection": FlowDirection = (Expression)value_; break;
				case "FlowPadLeft": FlowPadLeft = (Expression)value_; break;
				case "FlowPadRight": FlowPadRight = (Expression)value_; break;
				case "FlowPadTop": FlowPadTop = (Expression)value_; break;
				case "FlowPadBottom": FlowPadBottom = (Expression)value_; break;
				case "PadLeft": PadLeft = (Expression)value_; break;
				case "PadRight": PadRight = (Expression)value_; break;
				case "PadTop": PadTop = (Expression)value_; break;
				case "PadBottom": PadBottom = (Expression)value_; break;
				case "HonorScale": HonorScale = (Expression)value_; break;
				case "ReverseOrder": ReverseOrder = (Expression)value_; break;
				case "ScrollPos": ScrollPos = (Expression)value_; break;
				case "SnapToCenter": SnapToCenter = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			// Unknown keys fall through to ProtoControl, whose ScriptIsSet and ScriptGet also
			// reach these keys through this override.
			switch (key_ != null ? key_.ToString() : null)
			{
				case "background": result_ = Background; return true;
				case "back_color": result_ = BackColor; return true;
				case "auto_layout": result_ = AutoLayout; return true;
				case "auto_reset": result_ = AutoReset; return true;
				case "wrap_layout": result_ = WrapLayout; return true;
				case "add_momentum": result_ = AddMomentum; return true;
				case "flow_direction": result_ = FlowDirection; return true;
				case "flow_pad_left": result_ = FlowPadLeft; return true;
				case "flow_pad_right": result_ = FlowPadRight; return true;
				case "flow_pad_top": result_ = FlowPadTop; return true;
				case "flow_pad_bottom": result_ = FlowPadBottom; return true;
				case "pad_left": result_ = PadLeft; return true;
				case "pad_right": result_ = PadRight; return true;
				case "pad_top": result_ = PadTop; return true;
				case "pad_bottom": result_ = PadBottom; return true;
				case "honor_scale": result_ = HonorScale; return true;
				case "reverse_order": result_ = ReverseOrder; return true;
				case "scroll_pos": result_ = ScrollPos; return true;
				case "snap_to_center": result_ = SnapToCenter; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}
	}

	/// <summary>
	/// A button with a caption.
	/// </summary>
	[ProtoName("button")]
	public class ProtoButton : ProtoControl, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@text", Parse.As.Type)]
		public Expression Text;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		/// <summary>
		/// A button built without a prefab is a dfButton, so its caption can be set.
		/// </summary>
		protected override Type ControlType { get { return typeof(dfButton); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			base.Init(control_, context_, defaults_);
			var button = control_ as dfButton;
			// The caption falls back to the style's text default. Nothing is set when the prefab's
			// control is not a dfButton.
			if (button != null) Set<string>(context_, t => button.Text = t, Get(Text, defaults_, "text"));
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			// Text is written only when set, after the base members.
			if (Text != null) serializer_.SerializeMember("Text", Text);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Text": Text = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				// text is the only key added here; other keys go to ProtoControl.
				case "text": result_ = Text; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}
	}

	/// <summary>
	/// A text label.
	/// </summary>
	[ProtoName("label")]
	public class ProtoLabel : ProtoControl, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@text", Parse.As.Type)]
		public Expression Text;
		[ProtoSchema("@text_scale", Parse.As.Type)]
		public Expression TextScale;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		/// <summary>
		/// A label built without a prefab is a dfLabel, so the cast in Init succeeds.
		/// </summary>
		protected override Type ControlType { get { return typeof(dfLabel); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			base.Init(control_, context_, defaults_);
			var label = control_ as dfLabel;
			// A prefab whose control is not a dfLabel keeps only the base members.
			if (label == null) return;
			Set<string>(context_, t => label.Text = t, Get(Text, defaults_, "text"));
			// TextScale is read as a float and falls back to the style's text_scale default.
			Set<float>(context_, s => label.TextScale = s, Get(TextScale, defaults_, "text_scale"));
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Text != null) serializer_.SerializeMember("Text", Text);
			if (TextScale != null) serializer_.SerializeMember("TextScale", TextScale);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Text": Text = (Expression)value_; break;
				case "TextScale": TextScale = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				// text and text_scale are the keys added here; other keys go to ProtoControl.
				case "text": result_ = Text; return true;
				case "text_scale": result_ = TextScale; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}
	}

	/// <summary>
	/// A progress bar between Min and Max.
	/// </summary>
	[ProtoName("progress_bar")]
	public class ProtoProgressBar : ProtoControl, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@min", Parse.As.Type)]
		public Expression Min;
		[ProtoSchema("@max", Parse.As.Type)]
		public Expression Max;
		[ProtoSchema("@value", Parse.As.Type)]
		public Expression Value;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		/// <summary>
		/// A progress bar built without a prefab is a dfProgressBar, so the cast in Init succeeds.
		/// </summary>
		protected override Type ControlType { get { return typeof(dfProgressBar); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			base.Init(control_, context_, defaults_);
			var bar = control_ as dfProgressBar;
			// A prefab whose control is not a dfProgressBar keeps only the base members.
			if (bar == null) return;
			// Both bounds are set before Value, each from the member or the style's min, max or
			// value default, read as floats.
			Set<float>(context_, m => bar.MinValue = m, Get(Min, defaults_, "min"));
			Set<float>(context_, m => bar.MaxValue = m, Get(Max, defaults_, "max"));
			Set<float>(context_, v => bar.Value = v, Get(Value, defaults_, "value"));
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Min != null) serializer_.SerializeMember("Min", Min);
			if (Max != null) serializer_.SerializeMember("Max", Max);
			if (Value != null) serializer_.SerializeMember("Value", Value);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				// The progress bar's own names are handled here; others go to ProtoControl.
				case "Min": Min = (Expression)value_; break;
				case "Max": Max = (Expression)value_; break;
				case "Value": Value = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "min": result_ = Min; return true;
				case "max": result_ = Max; return true;
				case "value": result_ = Value; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}
	}

	/// <summary>
	/// A sprite repeated over the control's area.
	/// </summary>
	[ProtoName("tiled_sprite")]
	public class ProtoTiledSprite : ProtoSprite
	{
		/// <summary>
		/// Changes only the type built without a prefab; everything else is inherited from
		/// ProtoSprite.
		/// </summary>
		protected override Type ControlType { get { return typeof(dfTiledSprite); } }
	}
}
