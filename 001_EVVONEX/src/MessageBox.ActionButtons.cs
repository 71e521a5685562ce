using EVVONEX.PELMEVEL.RPG;

/// <summary>The message box's rune, and buttons that run a proto action.</summary>
public partial class MessageBox
{
	public partial class SetupState
	{
		public Rune Rune;
		public ProtoActionButton.State OkButtonProtoActionState;
		public ProtoActionButton.State CancelButtonProtoActionState;
	}

	/// <summary>A button given an action runs it; once it has run, the box closes as that button would close it.</summary>
	partial void SetupActionButtons(SetupState state_)
	{
		RunsAction(OkButton, state_.OkButtonProtoActionState, true);
		RunsAction(CancelButton, state_.CancelButtonProtoActionState, false);
	}

	void RunsAction(dfButton button_, ProtoActionButton.State action_, bool ok_)
	{
		if (action_ == null) return;
		button_.SetVisible(true);
		var processed = action_.OnProcessed;
		action_.OnProcessed = s => { Close(ok_); if (processed != null) processed(s); };
		var actionButton = button_.GetComponent<ProtoActionButton>();
		(actionButton != null ? actionButton : button_.gameObject.AddComponent<ProtoActionButton>()).Setup(action_, this);
	}
}
