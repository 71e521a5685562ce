using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Script effect "restrict_input": the dialog (the top one by default) ignores the player
	/// until "allow_input" runs for it.
	/// </summary>
	[ProtoName("restrict_input")]
	public class RestrictInputEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@dialog", Parse.As.Type)]
		public Expression Dialog;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		protected virtual bool Enable { get { return false; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Dialog != null) serializer_.SerializeMember("Dialog", Dialog);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Dialog") Dialog = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var dialog = Dialog != null ? PopDialogEffect.FindDialog(Dialog.Evaluate(context_)) : UIManager.Instance.GetTopDialog<DialogBase>();
			if (dialog != null) dialog.InputEnabled = Enable;
		}
	}

	/// <summary>
	/// Script effect "allow_input": the dialog (the top one by default) takes input again.
	/// </summary>
	[ProtoName("allow_input")]
	public class AllowInputEffect : RestrictInputEffect
	{
		protected override bool Enable { get { return true; } }
	}

	/// <summary>
	/// Script effect "add_arrow": puts a pointing arrow sprite above the control; it takes no
	/// clicks. "remove_arrow" takes it away.
	/// </summary>
	[ProtoName("add_arrow")]
	public class AddArrowEffect : ControlEffect
	{
		public const string ArrowName = "tutorial_arrow";

		[ProtoSchema("@sprite", Parse.As.Type)]
		public Expression Sprite;

		[ProtoSchema("@size", Parse.As.Type)]
		public Expression Size;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Sprite != null) serializer_.SerializeMember("Sprite", Sprite);
			if (Size != null) serializer_.SerializeMember("Size", Size);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Sprite": Sprite = (Expression)value_; break;
				case "Size": Size = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		protected override void Execute(dfControl control_, IScriptInspectable context_)
		{
			var size = Size.EvaluateAs(context_, 64f);
			var arrow = control_.AddControl<dfSprite>();
			arrow.name = ArrowName;
			arrow.SpriteName = Sprite.EvaluateAs(context_, ArrowName);
			arrow.IsInteractive = false;
			arrow.Size = new Vector2(size, size);
			arrow.RelativePosition = new Vector3((control_.Width - size) / 2f, -size, 0f);
		}
	}

	/// <summary>
	/// Script effect "remove_arrow": takes the arrows off the control.
	/// </summary>
	[ProtoName("remove_arrow")]
	public class RemoveArrowEffect : ControlEffect
	{
		protected override void Execute(dfControl control_, IScriptInspectable context_)
		{
			foreach (var child in control_.Controls.ToArray())
			{
				if (child.name != AddArrowEffect.ArrowName) continue;
				control_.RemoveControl(child);
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
	}
}
