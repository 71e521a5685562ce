/*
 * Composes a message to one recipient. Setup keeps the state, and Show fills the labels and resets
 * the text boxes. Send, accepted only with a non-empty message, pops the dialog and then hands the
 * recipient, subject and message to SendCallback.
 */
using System;
using UnityEngine;

/// <summary>Writes a mail: an optional subject and a message, handed to the caller's SendCallback on Send.</summary>
public class SendMessageDialog : DialogBase
{
    public class SetupState
    {
        public string TitleText;
        public string RecipientText;
        public string SubjectText;
        public string MessageText;
        public bool InputSubject;
        public long Recipient;
        public Action<long, string, string> SendCallback;
    }

    public dfLabel TitleLabel;
    public dfLabel RecipientLabel;
    public dfTextbox SubjectBox;
    public dfTextbox MessageTextBox;
    public dfButton SendButton;
    public dfButton CloseButton;

    private SetupState _state;

    public override void Setup(object state, Action callback = null)
    {
        _state = (SetupState)state;
        base.Setup(state, callback);
    }

    public override void Show()
    {
        base.Show();
        GuiHelper.SetText(TitleLabel, _state.TitleText);
        GuiHelper.SetText(RecipientLabel, _state.RecipientText);
        GuiHelper.SetVisible(SubjectBox, _state.InputSubject);
        // When the subject is editable the box starts empty. Otherwise it is hidden but holds the
        // preset SubjectText.
        SubjectBox.Text = _state.InputSubject ? string.Empty : _state.SubjectText;
        MessageTextBox.Text = string.Empty;
    }

    public override bool OnHardwareBackButtonClicked()
    {
        UIManager.Instance.PopDialog(this);
        return true;
    }

    public new void OnClick(dfControl control, dfMouseEventArgs args)
    {
        if (!InputEnabled) return;
        if (args.Source == CloseButton)
        {
            UIManager.Instance.PopDialog(this);
        }
        else if (args.Source == SendButton && !string.IsNullOrEmpty(MessageTextBox.Text))
        {
            UIManager.Instance.PopDialog(this);
            // An empty subject box falls back to the preset SubjectText. A null SendCallback is
            // skipped.
            _state.SendCallback?.Invoke(_state.Recipient, string.IsNullOrEmpty(SubjectBox.Text) ? _state.SubjectText : SubjectBox.Text, MessageTextBox.Text);
        }
    }
}
