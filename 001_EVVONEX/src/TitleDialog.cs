using System;
using System.Collections.Generic;
using EVVONEX.Core.Events;

/// <summary>
/// The first screen: the game's title, and in tap-to-play mode a prompt; a tap then tells the UX
/// ("title_tapped") and the prompt goes.
/// </summary>
public class TitleDialog : DialogBase
{
	public dfLabel TapToPlayLabel;

	bool _tapToPlay;

	public override void Setup(object state, Action callback = null)
	{
		TapToPlayLabel.Text = EVVONEX.PELMEVEL.RPG.BuiltInStrings.Instance.TAP_TO_PLAY;
		SetTapToPlay(state is bool && (bool)state);
		base.Setup(state, callback);
	}

	public void SetTapToPlay(bool tapToPlay_)
	{
		_tapToPlay = tapToPlay_;
		TapToPlayLabel.SetVisible(tapToPlay_);
	}

	public new void OnClick(dfControl control, dfMouseEventArgs args)
	{
		if (!_tapToPlay || !InputEnabled) return;
		args.Use();
		SetTapToPlay(false);
		UXManager.Current?.Publish(new NamedEvent("title_tapped"));
	}

	/// <summary>Back on the first screen leaves it up.</summary>
	public override bool OnHardwareBackButtonClicked() { return true; }
}
