using System;

/// <summary>
/// Asks for a line of text: a title, a text box and a confirm button. Confirming checks the text with
/// validateInput, then hands it to handleInput (which gets a callback that closes the box) or closes the box
/// and passes it to onClosed. Cancel or back closes it and runs onCancel.
/// </summary>
public class GenericInputDialog : DialogBase
{
	public class SetupState
	{
		public string title;
		public string startingInput;
		public string buttonText;
		public Action<string> onClosed;
		public Func<string, bool> validateInput;
		public Action<string, Action> handleInput;
		public Action onCancel;
	}

	public dfLabel TitleLabel;
	public dfTextbox TextBox;
	public dfButton ConfirmButton;
	public dfButton CancelButton;

	SetupState _state;

	public static void Push(string title, string startingInput, string buttonText, Action<string> onClosed,
		Func<string, bool> validateInput = null, Action<string, Action> handleInput = null, Action onCancel = null)
	{
		UIManager.Instance.PushDialog<GenericInputDialog>(new SetupState {
			title = title, startingInput = startingInput, buttonText = buttonText, onClosed = onClosed,
			validateInput = validateInput, handleInput = handleInput, onCancel = onCancel,
		});
	}

	public override void Setup(object state, Action callback)
	{
		_state = state as SetupState ?? new SetupState();
		TitleLabel.SetText(EVVONEX.PELMEVEL.RPG.RPGData.LocString(_state.title));
		TextBox.Text = _state.startingInput;
		if (!string.IsNullOrEmpty(_state.buttonText)) ConfirmButton.SetText(EVVONEX.PELMEVEL.RPG.RPGData.LocString(_state.buttonText));
		TextBox.TextSubmitted += (c, text) => Confirm();
		base.Setup(state, callback);
	}

	public new void OnClick(dfControl control, dfMouseEventArgs args)
	{
		if (!InputEnabled) return;
		if (args.Source == ConfirmButton) Confirm();
		else if (args.Source == CancelButton) Cancel();
	}

	public override bool OnHardwareBackButtonClicked()
	{
		Cancel();
		return true;
	}

	void Confirm()
	{
		var text = TextBox.Text;
		if (_state.validateInput != null && !_state.validateInput(text)) return;
		if (_state.handleInput != null)
		{
			InputEnabled = false;
			_state.handleInput(text, () => UIManager.Instance.PopDialog(this));
			return;
		}
		UIManager.Instance.PopDialog(this);
		if (_state.onClosed != null) _state.onClosed(text);
	}

	void Cancel()
	{
		UIManager.Instance.PopDialog(this);
		if (_state.onCancel != null) _state.onCancel();
	}
}
