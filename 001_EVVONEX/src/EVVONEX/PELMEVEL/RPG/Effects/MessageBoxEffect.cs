/*
 * Five script effects that put UI in front of the player: a message box, an options dialog, a
 * tutorial tip, and the closing of tips. When executed, each evaluates its expression attributes
 * against the script context and hands the results to UIManager. The callbacks it passes queue
 * child effects once the player acts. message_box and options both use the static
 * MessageBoxEffect.Wait, so a serial task manager stays held until a callback releases it. In each
 * class the serialize pair writes only non-null members and passes unknown member names to the
 * base.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Script effect "message_box": shows a message box; OK queues the ok effects, the close button
	/// (shown when there are cancel effects) the cancel ones. The script waits until it closes.
	/// </summary>
	[ProtoName("message_box")]
	public class MessageBoxEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@title", Parse.As.Type)]
		public Expression Title;

		[ProtoSchema("@message", Parse.As.Type)]
		public Expression Message;

		[ProtoSchema("@pose", Parse.As.Type)]
		public Expression Pose;

		/// <summary>
		/// These are the child elements under &lt;ok&gt;; they are queued from the OK callback
		/// rather than run at once.
		/// </summary>
		[ProtoSchema(".ok.*", Parse.As.Type)]
		public List<Effect> OkEffects;

		/// <summary>
		/// Whether this list is null, not whether it is empty, decides if the close button appears.
		/// </summary>
		[ProtoSchema(".cancel.*", Parse.As.Type)]
		public List<Effect> CancelEffects;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Title != null) serializer_.SerializeMember("Title", Title);
			if (Message != null) serializer_.SerializeMember("Message", Message);
			if (Pose != null) serializer_.SerializeMember("Pose", Pose);
			if (OkEffects != null) serializer_.SerializeMember("OkEffects", OkEffects);
			if (CancelEffects != null) serializer_.SerializeMember("CancelEffects", CancelEffects);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Title": Title = (Expression)value_; break;
				case "Message": Message = (Expression)value_; break;
				case "Pose": Pose = (Expression)value_; break;
				case "OkEffects": OkEffects = (List<Effect>)value_; break;
				case "CancelEffects": CancelEffects = (List<Effect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			// The wait is taken before the box is shown, so the task manager is already held by
			// the time the player can answer.
			var wait = Wait(this, context_);
			// Title, message and pose are evaluated once, here. Both callbacks queue their effects
			// first and only then release the wait, so the effects are queued before the held task
			// is released.
			UIManager.Instance.ShowMessageBox(new MessageBox.SetupState(true)
			{
				btnState = CancelEffects != null ? MessageBox.ButtonState.CheckAndX : MessageBox.ButtonState.CheckOnly,
				title = Title.EvaluateAs<string>(context_),
				message = Message.EvaluateAs<string>(context_),
				charPose = Pose.EvaluateAs<string>(context_),
				okCb = () => { OkEffects.QueueAll(context_); wait(); },
				cancelCb = () => { CancelEffects.QueueAll(context_); wait(); },
			});
		}

		/// <summary>
		/// Holds the context's serial task manager (when there is one) until the returned action
		/// runs.
		/// </summary>
		public static System.Action Wait(object owner_, IScriptInspectable context_)
		{
			// The manager is read from the context's "task_manager". With none, or with one that
			// is not serial, a no-op action is returned and nothing is held, so callers may call
			// the result either way.
			var tasks = context_.ScriptGetAs<ITaskManager>("task_manager");
			if (tasks == null || !tasks.IsSerial) return () => { };
			// The task is obtained per owner through WaitTask.Get and is set to wait for its
			// callback. Its Callback is the action handed back, and both effects here call it from
			// their callbacks after queueing.
			var task = WaitTask.Get(owner_);
			task.WaitForCallback = true;
			tasks.Add(task);
			return task.Callback;
		}
	}

	/// <summary>
	/// Script effect "options": opens the data dialog "options" (or the one named) with a title, a
	/// message and the options that pass their requirement; choosing one closes the dialog and
	/// queues that option's effects.
	/// </summary>
	[ProtoName("options")]
	public class OptionsEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoName("option")]
		public class ProtoOption : ProtoObject, IBFSerializable, IBFSerializablePackageID
		{
			[ProtoSchema("@text", Parse.As.Type)]
			public Expression Text;

			[ProtoSchema("@if", Parse.As.Type)]
			public Expression If;

			[ProtoSchema(".*", Parse.As.Type)]
			public List<Effect> Effects;

			string IBFSerializablePackageID.PackageID { get { return null; } }

			public override void Serialize(IBFMemberSerializer serializer_)
			{
				base.Serialize(serializer_);
				if (Text != null) serializer_.SerializeMember("Text", Text);
				if (If != null) serializer_.SerializeMember("If", If);
				if (Effects != null) serializer_.SerializeMember("Effects", Effects);
			}

			public override void Deserialize(byte version_, string member_, object value_)
			{
				switch (member_)
				{
					case "Text": Text = (Expression)value_; break;
					case "If": If = (Expression)value_; break;
					case "Effects": Effects = (List<Effect>)value_; break;
					default: base.Deserialize(version_, member_, value_); break;
				}
			}
		}

		[ProtoSchema("@dialog", Parse.As.Type)]
		public Expression Dialog;

		[ProtoSchema("@title", Parse.As.Type)]
		public Expression Title;

		[ProtoSchema("@message", Parse.As.Type)]
		public Expression Message;

		[ProtoSchema(".option", Parse.As.Type)]
		public List<ProtoOption> Options;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Dialog != null) serializer_.SerializeMember("Dialog", Dialog);
			if (Title != null) serializer_.SerializeMember("Title", Title);
			if (Message != null) serializer_.SerializeMember("Message", Message);
			if (Options != null) serializer_.SerializeMember("Options", Options);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Dialog": Dialog = (Expression)value_; break;
				case "Title": Title = (Expression)value_; break;
				case "Message": Message = (Expression)value_; break;
				case "Options": Options = (List<ProtoOption>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);

			// With no @dialog, the dialog named "options" is used; the name is looked up in the
			// loaded dialog data.
			var name = Dialog.EvaluateAs(context_, "options");
			var proto = RPGData.LoadedData.Dialogs.GetOrDefault(name);
			// This check comes before Wait, so a missing dialog throws without leaving the task
			// manager held.
			if (proto == null) throw new InvalidOperationException("Unable to find dialog: " + name);

			var wait = MessageBoxEffect.Wait(this, context_);
			var options = new List<object>();
			// A null Options list counts as empty.
			foreach (var option in Options ?? new List<ProtoOption>())
			{
				// Options whose condition evaluates false are dropped before the dialog sees them.
				// true is passed as the fallback value, in the same way that "options" is the
				// fallback for the dialog name.
				if (!option.If.EvaluateAs(context_, true)) continue;
				// The option is copied into a local, so each select closure captures its own
				// option.
				var chosen = option;
				System.Action select = () => {
					// Selecting pops the topmost ScriptedDialog, queues the option's effects and
					// then releases the wait, in the same order as message_box.
					var top = UIManager.Instance.GetTopDialog<ScriptedDialog>();
					if (top != null) UIManager.Instance.PopDialog(top);
					chosen.Effects.QueueAll(context_);
					wait();
				};
				// Each option reaches the dialog as a dictionary with "text", evaluated now, and
				// "select", the action above.
				options.Add(new Dictionary<string, object> { { "text", chosen.Text.EvaluateAs<string>(context_) }, { "select", select } });
			}

			// The dialog data holds "title", "message" and the filtered "options" list, all
			// evaluated before the push.
			DialogEffect.Push(proto, context_, new Dictionary<string, object> {
				{ "title", Title.EvaluateAs<string>(context_) },
				{ "message", Message.EvaluateAs<string>(context_) },
				{ "options", options },
			}, null, false);
		}
	}

	/// <summary>
	/// Script effect "popup": shows a tutorial tip box (the small one with mini="true"); the child
	/// effects are queued when it closes.
	/// </summary>
	[ProtoName("popup")]
	public class PopupEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@id", Parse.As.Type)]
		public Expression ID;

		[ProtoSchema("@title", Parse.As.Type)]
		public Expression Title;

		[ProtoSchema("@text", Parse.As.Type)]
		public Expression Text;

		[ProtoSchema("@align", Parse.As.Type)]
		public Expression Align;

		[ProtoSchema("@pose", Parse.As.Type)]
		public Expression Pose;

		[ProtoSchema("@ok", Parse.As.Type)]
		public Expression OK;

		[ProtoSchema("@dim", Parse.As.Type)]
		public Expression Dim;

		[ProtoSchema("@click_to_close", Parse.As.Type)]
		public Expression ClickToClose;

		[ProtoSchema("@duration", Parse.As.Type)]
		public Expression Duration;

		[ProtoSchema("@mini", Parse.As.Type)]
		public Expression Mini;

		[ProtoSchema(".*", Parse.As.Type)]
		public List<Effect> Effects;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (ID != null) serializer_.SerializeMember("ID", ID);
			if (Title != null) serializer_.SerializeMember("Title", Title);
			if (Text != null) serializer_.SerializeMember("Text", Text);
			if (Align != null) serializer_.SerializeMember("Align", Align);
			if (Pose != null) serializer_.SerializeMember("Pose", Pose);
			if (OK != null) serializer_.SerializeMember("OK", OK);
			if (Dim != null) serializer_.SerializeMember("Dim", Dim);
			if (ClickToClose != null) serializer_.SerializeMember("ClickToClose", ClickToClose);
			if (Duration != null) serializer_.SerializeMember("Duration", Duration);
			if (Mini != null) serializer_.SerializeMember("Mini", Mini);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "ID": ID = (Expression)value_; break;
				case "Title": Title = (Expression)value_; break;
				case "Text": Text = (Expression)value_; break;
				case "Align": Align = (Expression)value_; break;
				case "Pose": Pose = (Expression)value_; break;
				case "OK": OK = (Expression)value_; break;
				case "Dim": Dim = (Expression)value_; break;
				case "ClickToClose": ClickToClose = (Expression)value_; break;
				case "Duration": Duration = (Expression)value_; break;
				case "Mini": Mini = (Expression)value_; break;
				case "Effects": Effects = (List<Effect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);

			// align receives the parsed value. TryParse ignores case, and any name that is not a
			// TutorialPopUp.Align member falls back to Center, as a missing @align does.
			TutorialPopUp.Align align;
			// Each attribute has a fallback: pose "default", OK and dim on, click-to-close off,
			// and zero duration. OnClose only queues Effects, and unlike message_box no wait is
			// taken, so nothing here holds the task manager.
			var state = new TutorialPopUp.SetupState
			{
				ID = ID.EvaluateAs<string>(context_),
				Title = Title.EvaluateAs<string>(context_),
				Text = Text.EvaluateAs<string>(context_),
				Align = Enum.TryParse(Align.EvaluateAs(context_, "Center"), true, out align) ? align : TutorialPopUp.Align.Center,
				Pose = Pose.EvaluateAs(context_, "default"),
				OK = OK.EvaluateAs(context_, true),
				Dim = Dim.EvaluateAs(context_, true),
				ClickToClose = ClickToClose.EvaluateAs(context_, false),
				Duration = Duration.EvaluateAs(context_, TimeSpan.Zero),
				OnClose = () => Effects.QueueAll(context_),
			};
			// The same setup state goes to either dialog type; @mini only chooses
			// TutorialMiniPopUp over TutorialPopUp.
			if (Mini.EvaluateAs(context_, false)) UIManager.Instance.PushDialog<TutorialMiniPopUp>(state);
			else UIManager.Instance.PushDialog<TutorialPopUp>(state);
		}
	}

	/// <summary>
	/// Script effect "hide_popup": closes the open tip boxes with the given id (all without one).
	/// </summary>
	[ProtoName("hide_popup")]
	public class HidePopupEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@id", Parse.As.Type)]
		public Expression ID;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (ID != null) serializer_.SerializeMember("ID", ID);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "ID") ID = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			// A null id matches every open popup; otherwise only popups whose ID equals it under
			// ordinal string equality are matched.
			var id = ID.EvaluateAs<string>(context_);
			// Matches are collected first and popped afterwards, so PopDialog never runs during
			// the ForEach walk over AllPopUps.
			var popups = new List<TutorialPopUp>();
			TutorialPopUp.AllPopUps.ForEach(p => { if (id == null || p.ID == id) popups.Add(p); });
			foreach (var popup in popups) UIManager.Instance.PopDialog(popup);
		}
	}
}
