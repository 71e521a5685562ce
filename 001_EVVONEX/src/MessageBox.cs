using System;
using UnityEngine;

/// <summary>
/// A box with a title, a message and an OK button (a check), and with CheckAndX a cancel button too. Either
/// button closes the box and then runs its callback; the back button counts as cancel, or as OK when there is
/// no cancel.
/// </summary>
public partial class MessageBox : DialogBase
{
	public enum ButtonState { CheckOnly, CheckAndX }

	public partial class SetupState
	{
		public ButtonState btnState = ButtonState.CheckOnly;
		public string title;
		public string message;
		public string ribbonTitle;
		public string okText;
		public string charPose;
		public bool closeButton;
		public Action okCb;
		public Action cancelCb;

		/// <param name="defaults_">The box takes the game's name as its title until the caller sets one.</param>
		public SetupState(bool defaults_)
		{
			if (defaults_) title = EVVONEX.PELMEVEL.RPG.BuiltInStrings.Instance.APP_NAME;
		}
	}

	public dfLabel TitleLabel;
	public dfLabel MessageLabel;
	public dfLabel RibbonTitleLabel;
	public dfSprite CharacterSprite;
	public dfButton OkButton;
	public dfButton CancelButton;
	public dfButton CloseButton;

	SetupState _state;

	public override void Setup(object state, Action callback = null)
	{
		_state = state as SetupState ?? new SetupState(true);
		TitleLabel.SetText(_state.title);
		MessageLabel.SetText(_state.message);
		RibbonTitleLabel.SetText(_state.ribbonTitle);
		RibbonTitleLabel.SetVisible(!string.IsNullOrEmpty(_state.ribbonTitle));
		CharacterSprite.SetVisible(!string.IsNullOrEmpty(_state.charPose));
		CharacterSprite.SetSprite(_state.charPose);
		if (!string.IsNullOrEmpty(_state.okText)) OkButton.SetText(_state.okText);
		CancelButton.SetVisible(_state.btnState == ButtonState.CheckAndX);
		CloseButton.SetVisible(_state.closeButton);
		SetupActionButtons(_state);
		base.Setup(state, callback);
	}

	partial void SetupActionButtons(SetupState state_);

	public new void OnClick(dfControl control, dfMouseEventArgs args)
	{
		if (!InputEnabled || args.Used) return;
		if (args.Source == OkButton) Close(true);
		else if (args.Source == CancelButton || args.Source == CloseButton) Close(false);
		else return;
		args.Use();
	}

	public override bool OnHardwareBackButtonClicked()
	{
		Close(_state == null || _state.btnState == ButtonState.CheckOnly);
		return true;
	}

	void Close(bool ok_)
	{
		InputEnabled = false;
		UIManager.Instance.PopDialog(this);
		var cb = ok_ ? _state.okCb : _state.cancelCb;
		if (cb != null) cb();
	}
}
