/*
 * Shows one material's amount and icon, looked up by name in the player's "materials" script
 * value, and passes clicks on the box to a callback.
 */
using System;

using UnityEngine;

using EVVONEX;
using EVVONEX.Core.Values;
using EVVONEX.Core.BFScript;
using EVVONEX.Hammer;

public class MaterialIconBox : MonoBehaviour
{
	public class State
	{
		public String Material;
		public Action<MaterialIconBox> OnClick;
	}

	public dfLabel Amount;
	public dfTextureSprite Texture;
	State _state;

	public String Material { get { return _state != null ? _state.Material : null; } }

	public void Setup(State state_)
	{
		_state = state_;
		Refresh();
	}

	/// <summary>
	/// Setup must run first, since this and OnClick read _state without a null check.
	/// </summary>
	public void Refresh()
	{
		var material = Hammer.Sim.Player.ScriptGetAs<object>("materials").ScriptGetAs<IValue>(_state.Material);
		if (material != null) {
			GuiHelper.BindText(Amount, material, null, "text");
			var baseValue = material as BaseValue;
			if (baseValue != null && baseValue.Proto != null) {
				GuiHelper.LoadCachedMaterialTexture(baseValue.Proto.Icon, Texture);
			}
		}
	}

	public void OnClick(dfControl control_, dfMouseEventArgs args_)
	{
		// Only clicks whose source is this object fire the callback; clicks from other controls
		// are ignored.
		if (args_.Source.gameObject == gameObject && _state.OnClick != null) {
			_state.OnClick(this);
		}
	}
}
