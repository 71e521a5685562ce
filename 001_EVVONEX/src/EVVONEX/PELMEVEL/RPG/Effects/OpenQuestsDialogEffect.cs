using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects {
    /// <summary>
    /// An effect that summons the quests dialog.
    /// </summary>
    [ProtoName("quest_dialog")]
    public class OpenQuestsDialogEffect : Effect, IBFSerializable, IBFSerializablePackageID {
        /// <summary>
        /// Categories the dialog is restricted to.
        /// </summary>
        [ProtoSchema("restrict_to_categories", Parse.As.Type)]
        public Expression RestrictToCategories;

        /// <summary>
        /// Category selected when the dialog opens.
        /// </summary>
        [ProtoSchema("starting_category", Parse.As.Type)]
        public Expression StartingCategory;

        /// <summary>
        /// Whether travel is suppressed in the dialog.
        /// </summary>
        [ProtoSchema("suppress_travel", Parse.As.Type)]
        public Expression SuppressTravel;

        /// <summary>
        /// Sub-effects of this effect.
        /// </summary>
        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public OpenQuestsDialogEffect() { }

        /// <summary>
        /// Version number.  This is used to re-assemble deserialized effects correctly.
        /// </summary>
        public byte VERSION { get {
			return 0;
		} }

        /// <summary>
        /// Package ID.  This effect belongs to no package.
        /// </summary>
        string IBFSerializablePackageID.PackageID { get {
			return null;
		} }

        /// <summary>
        /// Serialize the effect.
        /// </summary>
        /// <param name="serializer_">Receives all member fields of the object.</param>
        public void Serialize(IBFMemberSerializer serializer_) {
			base.Serialize(serializer_);

			if (RestrictToCategories != null) serializer_.SerializeMember("RestrictToCategories", RestrictToCategories);
			if (StartingCategory != null) serializer_.SerializeMember("StartingCategory", StartingCategory);
			if (SuppressTravel != null) serializer_.SerializeMember("SuppressTravel", SuppressTravel);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
        }

        /// <summary>
        /// Deserialize the object.
        /// <param name="version_">Package version.</param>
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_) {
            switch (member_) {
			case "RestrictToCategories":
				RestrictToCategories = (Expression)value_;
				break;

			case "StartingCategory":
				StartingCategory = (Expression)value_;
				break;

			case "SuppressTravel":
				SuppressTravel = (Expression)value_;
				break;

			case "Effects":
				// The list is taken as given: a null value or an empty list means no follow-up
				// effects run.
				Effects = (List<Effect>)value_;
				break;

            default:
				base.Deserialize(version_, member_, value_);
                break;
            }
        }

        /// <summary>
        /// Perform the effect.  Overridden to select a category in an open quests dialog, or to push a new quests dialog.
        /// </summary>
        /// <param name="context_">Current script context.</param>
		public override void Execute(IScriptInspectable context_) {
			base.Execute(context_);

            UIManager manager = UIManager.Instance;
			QuestsDialog quests_dialog = manager.GetTopDialog<QuestsDialog>();

			string starting_category = null;
			// An unset StartingCategory leaves this null, which forces a new dialog to be pushed.
			if(StartingCategory != null) starting_category = StartingCategory.EvaluateAs<string>(context_, "campaign");

			// The starting category is only reused if the top dialog already offers it; otherwise
			// a new dialog is pushed even when one is open. In this path no wait task is added and
			// the sub-effects do not run.
			if(starting_category.IsNullOrEmpty() == false && quests_dialog != null && quests_dialog.HasCategory(starting_category)) {
				// The expression is evaluated a second time here, so it should give the same value
				// on each call within one execution.
				quests_dialog.SelectCategory(StartingCategory.EvaluateAs<string>(context_, "campaign"));
				return;
			}

			var quest_config = QuestsDialog.SetupState.CreateDefault();

			// Fields that are left unset keep the values from CreateDefault.
			if (RestrictToCategories != null) quest_config.restrictToCategories = RestrictToCategories.EvaluateAsArray<string>(context_);
			if (StartingCategory != null) quest_config.startingCategory = StartingCategory.EvaluateAs<string>(context_, "campaign");
			// Travel stays allowed unless the expression gives true.
			if (SuppressTravel != null) quest_config.suppressTravel = SuppressTravel.EvaluateAs<bool>(context_, false);

			// The task is added before the dialog is pushed, so the script waits from the moment
			// the dialog appears. task_manager falls back to null when the context has none, and
			// Add would then throw.
			WaitTask task = null;
			var task_manager = context_.ScriptGetOrDefault<ITaskManager>("task_manager", null);
			task = WaitTask.Get(this);
			task.WaitForCallback = true;
			task_manager.Add(task);

			// The waiting task is resumed before the follow-up effects run, so the effects execute
			// after the script has moved on. If Effects was never set, it is null when the dialog
			// closes.
			quest_config.closeCallback = () => { 
				task.Callback();
				Effects.ExecuteAll(context_);
			};

			manager.PushDialog<QuestsDialog>(quest_config);
		}
    }
}
