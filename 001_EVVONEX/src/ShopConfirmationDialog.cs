using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

/// <summary>
/// Asks the player to confirm a shop purchase, showing the item's name, description and cost.
/// OK runs okCb and Cancel (or back) runs cancelCb, each after the dialog is closed.
/// </summary>
public class ShopConfirmationDialog : DialogBase
{
	public class SetupState
	{
		/// <summary>
		/// Name of the dialog the purchase was started from.
		/// </summary>
		public string OpeningDialog;
		public ProtoShopItem shopItemProto;
		public System.Action okCb;
		public System.Action cancelCb;
	}

	[Header("Buttons")]
	public dfButton OkButton;
	public dfButton CancelButton;

	[Header("Info")]
	public dfLabel NameLabel;
	public dfLabel DescriptionLabel;
	public dfLabel CostLabel;

	protected SetupState _state;

	public override void Setup(object state, System.Action callback = null)
	{
		_state = (SetupState)state;
		GuiHelper.SetText(NameLabel, _state.shopItemProto.FriendlyName);
		GuiHelper.SetText(DescriptionLabel, _state.shopItemProto.Description);
		GuiHelper.SetText(CostLabel, _state.shopItemProto.GetCostString());
		base.Setup(null, callback);
	}

	new public void OnClick(dfControl control, dfMouseEventArgs args)
	{
		if (args.Source == OkButton) Close(_state.okCb);
		else if (args.Source == CancelButton) Close(_state.cancelCb);
	}

	public override bool OnHardwareBackButtonClicked()
	{
		Close(_state.cancelCb);
		return true;
	}

	void Close(System.Action then_)
	{
		UIManager.Instance.PopDialog(this);
		then_.SafeInvoke();
	}
}

/// <summary>
/// The confirmation for bundles, subscriptions and detailed items: the same dialog with the
/// bundle layout.
/// </summary>
public class ShopBundleConfirmationDialog : ShopConfirmationDialog
{
}
