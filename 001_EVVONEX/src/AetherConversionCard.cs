/*
 * Shows one character as a conversion card: the last-stage character's name, its aether value and
 * a tier-point reward item. A click passes the character to the caller's OnClick callback, if one
 * was set. Setup must run first, because OnClick reads the stored state.
 */
using System;
using EVVONEX;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Core;

public class AetherConversionCard : DialogBase {
	public RewardSubItem TokensRSI;
	public dfLabel NameLabel;
	public dfLabel QuantityLabel;

	SetupState _state;

	public class SetupState {
		public ProtoRPGCharacter Character;
		public int TierPoints;
		public int AetherValue;
		public Action<ProtoRPGCharacter> OnClick;
	}

	public AetherConversionCard() {
	}

	public void Setup(SetupState state_) {
		_state = state_;

		GuiHelper.SetText(NameLabel, _state.Character.LastStageCharacter.FriendlyName);
		// "N0" adds group separators and drops decimals, e.g. 12345 becomes "12,345" under en-US
		// culture.
		GuiHelper.SetText(QuantityLabel, RPGData.LocStringFormat("aether_card_quantity", _state.AetherValue.ToString("N0")));
		TokensRSI.Init(_state.Character, _state.TierPoints);
	}

	public void OnClick(dfControl control_, dfMouseEventArgs args_) {
		if (_state.OnClick != null) {
			_state.OnClick(_state.Character);
		}
	}
}
