using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// Script effect "dialog": opens a data-driven dialog, given as a ProtoDialog or by its name in
	/// the loaded data, with the evaluated attributes as its params and the child effects as its
	/// named callbacks. Replace closes the top dialog first.
	/// </summary>
	[ProtoName("dialog")]
	public class DialogEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		public enum ShowType { Push, Replace }

		[ProtoSchema("@name", Parse.As.Type)]
		public Expression Dialog;

		[ProtoSchema("@show")]
		public ShowType Show;

		[ProtoSchema("@*", Parse.As.Type)]
		public Dictionary<string, Expression> Params;

		[ProtoSchema(".*", Parse.As.Type)]
		public Dictionary<string, ProtoEffect> Callbacks;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Dialog != null) serializer_.SerializeMember("Dialog", Dialog);
			if (Show != ShowType.Push) serializer_.SerializeMember("Show", Show);
			if (Params != null) serializer_.SerializeMember("Params", Params);
			if (Callbacks != null) serializer_.SerializeMember("Callbacks", Callbacks);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Dialog": Dialog = (Expression)value_; break;
				case "Show": Show = (ShowType)value_; break;
				case "Params": Params = (Dictionary<string, Expression>)value_; break;
				case "Callbacks": Callbacks = (Dictionary<string, ProtoEffect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);

			var value = Dialog.Evaluate(context_);
			var proto = value as ProtoDialog ?? RPGData.LoadedData.Dialogs.GetOrDefault(value as string);
			if (proto == null) throw new InvalidOperationException("Unable to find dialog: " + Dialog);

			Push(proto, context_, Params.Evaluate(context_), Callbacks, Show == ShowType.Replace);
		}

		/// <summary>
		/// Opens proto_ in the dialog class named after it by [ProtoName] (a ScriptedDialog when
		/// none is), after closing the top dialog when replace_ is set.
		/// </summary>
		public static void Push(ProtoDialog proto_, IScriptInspectable context_, Dictionary<string, object> params_, Dictionary<string, ProtoEffect> callbacks_, bool replace_)
		{
			var manager = UIManager.Instance;
			if (replace_) manager.PopDialog(manager.TopDialog);
			var type = typeof(ScriptedDialog);
			foreach (var dialogType in typeof(DialogBase).Assembly.GetTypes())
			{
				var names = (ProtoNameAttribute)Attribute.GetCustomAttribute(dialogType, typeof(ProtoNameAttribute), false);
				if (names != null && typeof(DialogBase).IsAssignableFrom(dialogType) && Array.IndexOf(names.Names, proto_.Name) >= 0) type = dialogType;
			}
			manager.PushDialog(type, new ScriptSetupState { Proto = proto_, Context = context_, Params = params_, Callbacks = callbacks_ });
		}
	}

	/// <summary>
	/// Script effect "pop_dialog": closes the given dialog, or the one the script runs in.
	/// </summary>
	[ProtoName("pop_dialog")]
	public class PopDialogEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@dialog", Parse.As.Type)]
		public Expression Dialog;

		string IBFSerializablePackageID.PackageID { get { return null; } }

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
			var dialog = FindDialog(Dialog != null ? Dialog.Evaluate(context_) : context_.ScriptGetOrDefault<object>("this"));
			if (dialog != null) UIManager.Instance.PopDialog(dialog);
		}

		/// <summary>
		/// The dialog behind a dialog, a UXDialog, a control inside a dialog or a dialog's
		/// GameObject; null for anything else.
		/// </summary>
		public static DialogBase FindDialog(object value_)
		{
			var uxDialog = value_ as UXDialog;
			if (uxDialog != null) return uxDialog.Dialog;
			var control = value_ as dfControl;
			if (control != null) return GuiHelper.GetDialog(control);
			var gameObject = value_ as GameObject;
			return gameObject != null ? gameObject.GetComponent<DialogBase>() : value_ as DialogBase;
		}
	}
}
