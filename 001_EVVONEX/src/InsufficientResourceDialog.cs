/*
 * Tells the player that stamina, gems or gold is short, showing a message, sprite, count and buy
 * label taken from its setup state. Opening, closing and buying are each logged to stats tracking
 * with the lowercased resource name, and buying also opens the shop at the configured category.
 * Setup must run before Show, since Show reads the stored state.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using EVVONEX.Core.Localization;

public class InsufficientResourceDialog : DialogBase
{
	public enum ResourceType
	{
		/// <summary>
		/// Invalid is the zero default and the result ResourceTypeFromString gives for unrecognized
		/// names.
		/// </summary>
		Invalid = 0,
		Stamina,
		Gems,
		Gold,
	};

	public class SetupState 
	{
		public ResourceType resource;
		public LocalizedString message;
		public string resourceSprite;
		public int resourceCount;
		public LocalizedString buyText;
		public ShopDialog.Categories shopCategory;
	}

	private static Dictionary<string, int> kResPrio;

	[Header( "Buttons" )]
	public dfButton CloseButton;
	public dfButton BuyButton;

	[Header( "Info" )]
	public dfLabel Message;
	public dfSprite Resource;
	public dfLabel ResourceValue;

	private SetupState mState;


	public override void Setup(object state, Action callback)
	{
		Setup(state as SetupState, callback);
	}

	public override void Show()
	{
		base.Show();
        
        // For example, Gems logs "gems" with the action "open".
        EVVONEX.Stats.StatsTracking.LogInsufficientResourceDialogAction(mState.resource.ToString().ToLower(), "open");
        
		BFAudioManager.PlaySound("ui_error");
	}

	private void Setup(SetupState state, Action callback)
	{
		Init(state);
		base.Setup(null, callback);
	}

	private void Init(SetupState state)
	{
		mState = state;

		Message.Text = state.message;
		Resource.SpriteName = state.resourceSprite;
		ResourceValue.Text = state.resourceCount.ToString();
		BuyButton.Text = state.buyText;
	}

	/// <summary>
	/// The buy branch pops this dialog before pushing the shop, and tags the shop with the enum
	/// name, for example "Insufficient Gems".
	/// </summary>
	new public void OnClick(dfControl control, dfMouseEventArgs args)
	{
		if (args.Source == CloseButton) {
			UIManager.Instance.PopDialog(this);
            
            EVVONEX.Stats.StatsTracking.LogInsufficientResourceDialogAction(mState.resource.ToString().ToLower(), "close");
        } else 
			if (args.Source == BuyButton) { 
			UIManager.Instance.PopDialog(this);

			var setupState = new ShopDialog.SetupState () {
				sourceTag = "Insufficient " + mState.resource,
				startingCategory = mState.shopCategory
			};
			UIManager.Instance.PushShopDialog (setupState);
            
            EVVONEX.Stats.StatsTracking.LogInsufficientResourceDialogAction(mState.resource.ToString().ToLower(), "shop_open");
		}
	}

	/// <summary>
	/// Matching is case-insensitive through ToLower, so "GOLD" gives Gold; any name other than
	/// gold, gems or stamina gives Invalid.
	/// </summary>
	public static ResourceType ResourceTypeFromString(string resourceName)
	{
		switch(resourceName.ToLower()) {
		case "gold": 
			return ResourceType.Gold;
		case "gems":
			return ResourceType.Gems;
		case "stamina":
			return ResourceType.Stamina;
		}

		return ResourceType.Invalid;
	}
}
