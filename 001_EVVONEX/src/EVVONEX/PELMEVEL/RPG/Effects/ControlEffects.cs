using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// Base of the effects that act on one control: the "control" attribute, or the context's
	/// "control".
	/// </summary>
	public abstract class ControlEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@control", Parse.As.Type)]
		public Expression Control;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Control != null) serializer_.SerializeMember("Control", Control);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Control") Control = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var control = Control.EvaluateOrGet<dfControl>(context_, "control");
			if (control != null) Execute(control, context_);
			else if (!(Control is OptionalExpression)) throw new InvalidOperationException("Unable to find 'control': " + Control);
		}

		protected abstract void Execute(dfControl control_, IScriptInspectable context_);
	}

	/// <summary>
	/// Script effect "click_control": clicks the control as the player would.
	/// </summary>
	[ProtoName("click_control")]
	public class ClickControlEffect : ControlEffect
	{
		protected override void Execute(dfControl control_, IScriptInspectable context_)
		{
			UIManager.Instance.Click(control_);
		}
	}

	/// <summary>
	/// Script effect "align_position": places the control against the pivot of another control
	/// ("to"), padding apart.
	/// </summary>
	[ProtoName("align_position")]
	public class AlignPositionEffect : ControlEffect
	{
		[ProtoSchema("@to", Parse.As.Type)]
		public Expression To;

		[ProtoSchema("@pivot", Parse.As.Type)]
		public Expression Pivot;

		[ProtoSchema("@padding", Parse.As.Type)]
		public Expression Padding;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (To != null) serializer_.SerializeMember("To", To);
			if (Pivot != null) serializer_.SerializeMember("Pivot", Pivot);
			if (Padding != null) serializer_.SerializeMember("Padding", Padding);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "To": To = (Expression)value_; break;
				case "Pivot": Pivot = (Expression)value_; break;
				case "Padding": Padding = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		protected override void Execute(dfControl control_, IScriptInspectable context_)
		{
			dfPivotPoint pivot;
			if (!Enum.TryParse(Pivot.EvaluateAs(context_, "MiddleCenter"), true, out pivot)) pivot = dfPivotPoint.MiddleCenter;
			GuiHelper.AlignTo(control_, To.EvaluateAs<dfControl>(context_), pivot, Padding.EvaluateAs(context_, 0f));
		}
	}

	/// <summary>
	/// Script effect "clamp_position": moves the control back inside its parent (the screen for a
	/// root control), padding in from the edges.
	/// </summary>
	[ProtoName("clamp_position")]
	public class ClampPositionEffect : ControlEffect
	{
		[ProtoSchema("@padding", Parse.As.Type)]
		public Expression Padding;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Padding != null) serializer_.SerializeMember("Padding", Padding);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Padding") Padding = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		protected override void Execute(dfControl control_, IScriptInspectable context_)
		{
			var padding = Padding.EvaluateAs(context_, 0f);
			var bounds = control_.Parent != null ? control_.Parent.Size : control_.GetManager().GetScreenSize();
			var position = control_.RelativePosition;
			// Past the far edge first, so a control larger than its bounds ends at the near edge.
			position.x = Mathf.Max(padding, Mathf.Min(position.x, bounds.x - control_.Width - padding));
			position.y = Mathf.Max(padding, Mathf.Min(position.y, bounds.y - control_.Height - padding));
			control_.RelativePosition = position;
		}
	}

	/// <summary>
	/// Script effect "attempt_push_player_profile_ui": opens the local player's profile at the
	/// given tab, unless a profile is already on top.
	/// </summary>
	[ProtoName("attempt_push_player_profile_ui")]
	public class AttemptPushPlayerProfileUIEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@tab", Parse.As.Type)]
		public Expression Tab;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Tab != null) serializer_.SerializeMember("Tab", Tab);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Tab") Tab = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			if (UIManager.Instance.GetTopDialog<PlayerProfileDialog>() == null) PlayerProfileDialog.ShowProfileForLocal(Tab.EvaluateAs(context_, "profile"));
		}
	}

	/// <summary>
	/// Script effect "attempt_push_tower_ui": opens the tower screen when the player may enter it.
	/// </summary>
	[ProtoName("attempt_push_tower_ui")]
	public class AttemptPushTowerUIEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			UIManager.Instance.AttemptPushTowerDialog();
		}
	}
}
