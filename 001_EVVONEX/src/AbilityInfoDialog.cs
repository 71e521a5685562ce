/*
 * Shows one ability's details in a pushed dialog: icon, name, level, description and, when a next
 * level exists, that level's description. Setup stores the state, fills the view, then hands the
 * state and callback to the base dialog. The close button and the hardware back button both pop
 * the dialog from the UI manager. Cleanup cancels any pending icon texture load.
 */
using System;
using EVVONEX;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Core;

public class AbilityInfoDialog : DialogBase {
	public dfTextureSprite	Icon;
	public dfLabel			NameLabel;
	public dfLabel			DescriptionLabel;
	public dfLabel			UpgradedDescriptionLabel;
	public dfLabel			LevelLabel;
	public dfButton			CloseButton;
	public ProtoActionButton UpgradeButton;

	SetupState				mState;

	public class SetupState {
		public AbilityInfoCard.State	AbilityState;
		public bool						ShowActionButton;
	}

	public AbilityInfoDialog() {
	}

	public override void Setup(object state_, Action callback_ = null) {
		// The cast yields null for any other state type, and SetupView dereferences mState, so
		// callers must pass a SetupState.
		Setup(state_ as SetupState, callback_);
	}

	void Setup(SetupState state_, Action callback) {
		mState = state_;
		SetupView();

		base.Setup(state_, callback);
	}

	void SetupView() {
		if (Icon != null) {
			GuiHelper.LoadCachedAbilityTexture(mState.AbilityState.ProtoAbility, Icon);
		}

		GuiHelper.SetActive(UpgradeButton.Sprite, mState.ShowActionButton);


		NameLabel.Text = mState.AbilityState.ProtoAbility.FriendlyName;
		// A level of zero or below leaves the level label blank.
		LevelLabel.Text = (mState.AbilityState.Level > 0) ? RPGData.LocStringFormat("ability_level", mState.AbilityState.Level).ToString() : string.Empty;
		DescriptionLabel.Text = mState.AbilityState.ProtoAbility.FriendlyDescription;

		// The upgraded description comes from the shown ability's next level ("name_<level>"); none
		// past the last level leaves it empty.
		var name = mState.AbilityState.ProtoAbility.Name;
		// For name "fireball_2" at Level 2 the key is "fireball_3". With no underscore,
		// LastIndexOf returns -1, so the prefix is empty and the key is just the number.
		var upgradedAbility = RPGData.LoadedData.Abilities.GetOrDefault(name.Substring(0, name.LastIndexOf('_') + 1) + (mState.AbilityState.Level + 1));

		UpgradedDescriptionLabel.Text = upgradedAbility != null ? upgradedAbility.FriendlyDescription : null;
	}

	public override void Show() {
		base.Show();
	}

	public void OnClick(dfControl control, dfMouseEventArgs args) {
		if (args.Source == CloseButton) {
			Close();
		}
	}

	public override bool OnHardwareBackButtonClicked() {
		// Returning true reports the back press as handled.
		Close();
		return true;
	}

	void Close() {
		UIManager.Instance.PopDialog(this);
	}

	public override void Cleanup() {
		base.Cleanup();
		GuiHelper.CancelTextureLoad(Icon);
	}
}
