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
		public class ProtoFlowLayout : ProtoFields, IBFSerializable, IBFSerializablePackageID
		{
			[ProtoSchema("@direction", Parse.As.Type)]
			public Expression Direction;
			[ProtoSchema("@spacing", Parse.As.Type)]
			public Expression Spacing;
			[ProtoSchema("@center", Parse.As.Type)]
			public Expression Center;

			public byte VERSION { get { return 0; } }
			string IBFSerializablePackageID.PackageID { get { return null; } }
			public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoFlowLayout), serializer_); }
			public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoFlowLayout), member_, value_); }
		}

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
		[ProtoSchema(".flow", Parse.As.Type)]
		public ProtoFlowLayout FlowLayout;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		protected override Type ControlType { get { return typeof(dfPanel); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			base.Init(control_, context_, defaults_);
			var panel = control_ as dfPanel;
			if (panel == null) return;
			Set<string>(context_, s => panel.BackgroundSprite = s, Get(Background, defaults_, "background"));
			if (FlowLayout != null)
			{
				var flow = panel.gameObject.AddComponent<dfPanelFlowLayout>();
				Set<dfScrollPanel.LayoutDirection>(context_, d => flow.FlowDirection = d, FlowLayout.Direction);
				Set<float>(context_, s => flow.ItemSpacing = new Vector2(s, s), FlowLayout.Spacing);
				Set<bool>(context_, c => flow.Center = c, FlowLayout.Center);
			}
		}

		protected override void PostInit(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			if (Get(FitToContents, defaults_, "fit_to_contents").EvaluateAs(context_, false))
			{
				var pad = Get(Pad, defaults_, "pad").EvaluateAs(context_, 0);
				control_.FitToContents(pad, pad);
			}
		}

		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(ProtoPanel), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(ProtoPanel), member_, value_)) base.Deserialize(version_, member_, value_); }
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

		protected override Type ControlType { get { return typeof(dfScrollPanel); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			base.Init(control_, context_, defaults_);
			var panel = control_ as dfScrollPanel;
			if (panel == null) return;
			Set<string>(context_, s => panel.BackgroundSprite = s, Get(Background, defaults_, "background"));
			Set<bool>(context_, b => panel.AutoReset = b, Get(AutoReset, defaults_, "auto_reset"));
			Set<bool>(context_, b => panel.WrapLayout = b, Get(WrapLayout, defaults_, "wrap_layout"));
			Set<bool>(context_, b => panel.UseScrollMomentum = b, Get(AddMomentum, defaults_, "add_momentum"));
			Set<dfScrollPanel.LayoutDirection>(context_, d => panel.FlowDirection = d, Get(FlowDirection, defaults_, "flow_direction"));
			Set<bool>(context_, b => panel.AutoLayout = b, Get(AutoLayout, defaults_, "auto_layout"));
		}

		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(ProtoScrollPanel), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(ProtoScrollPanel), member_, value_)) base.Deserialize(version_, member_, value_); }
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
		protected override Type ControlType { get { return typeof(dfButton); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			base.Init(control_, context_, defaults_);
			var button = control_ as dfButton;
			if (button != null) Set<string>(context_, t => button.Text = t, Get(Text, defaults_, "text"));
		}

		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(ProtoButton), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(ProtoButton), member_, value_)) base.Deserialize(version_, member_, value_); }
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
		protected override Type ControlType { get { return typeof(dfLabel); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			base.Init(control_, context_, defaults_);
			var label = control_ as dfLabel;
			if (label == null) return;
			Set<string>(context_, t => label.Text = t, Get(Text, defaults_, "text"));
			Set<float>(context_, s => label.TextScale = s, Get(TextScale, defaults_, "text_scale"));
		}

		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(ProtoLabel), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(ProtoLabel), member_, value_)) base.Deserialize(version_, member_, value_); }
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
		protected override Type ControlType { get { return typeof(dfProgressBar); } }

		protected override void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			base.Init(control_, context_, defaults_);
			var bar = control_ as dfProgressBar;
			if (bar == null) return;
			Set<float>(context_, m => bar.MinValue = m, Get(Min, defaults_, "min"));
			Set<float>(context_, m => bar.MaxValue = m, Get(Max, defaults_, "max"));
			Set<float>(context_, v => bar.Value = v, Get(Value, defaults_, "value"));
		}

		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(ProtoProgressBar), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(ProtoProgressBar), member_, value_)) base.Deserialize(version_, member_, value_); }
	}

	/// <summary>
	/// A sprite repeated over the control's area.
	/// </summary>
	[ProtoName("tiled_sprite")]
	public class ProtoTiledSprite : ProtoSprite
	{
		protected override Type ControlType { get { return typeof(dfTiledSprite); } }
	}
}
