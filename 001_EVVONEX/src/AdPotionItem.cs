/*
 * Shows one shop item as a potion tile. Init fills the quantity, cost and icon from the shop
 * prototype, subscribes to purchase and stock events, and sets the stock-limiter display. Each of
 * those events reruns the limiter check, so its text follows purchases and stock changes. Before
 * Init runs, clicks are ignored and the limiter stays hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Hammer;
using EVVONEX.Unity;
using Event = EVVONEX.Core.Events.Event;

public class AdPotionItem : MonoBehaviour, IEventHandler
{
	public dfTextureSprite PotionTexture;
	public dfLabel QuantityLabel;
	public dfLabel CostLabel;
	public dfButton PurchaseButton;
	public dfLabel LimiterLabel;
	public GameObject LimiterHierarchy;

	private ProtoShopItem _shopItemProto;
	private IAssetRequest _assetRequest;

	public void Init(ProtoShopItem shopItem)
	{
		if (shopItem == null)
		{
			throw new ArgumentNullException("shopItem");
		}

		_shopItemProto = shopItem;

		var uxManager = Hammer.UX.Manager;
		uxManager.AddSubscriber("end_shop_purchase", this);
		uxManager.AddSubscriber("shop_stock_updated", this);

		if (QuantityLabel != null)
		{
			// The quantity is evaluated in the sim context with this item bound as "shop_item".
			var count = _shopItemProto.Quantity.EvaluateAs<int>(Hammer.Sim.Context.With("shop_item", _shopItemProto), 0);
			var quantityString = RPGData.LocStringFormat("shop_plain_quantity", LocalizedString.FormatNumber(count, true));
			GuiHelper.SetText(QuantityLabel, quantityString);
			GuiHelper.SetActive(QuantityLabel, true);
		}

		if (CostLabel != null)
		{
			GuiHelper.SetText(CostLabel, _shopItemProto.GetCostString(true));
			GuiHelper.SetActive(CostLabel, true);
		}

		if (string.IsNullOrEmpty(_shopItemProto.IconName) == false && PotionTexture != null)
		{
			// The request is kept so OnDestroy can cancel it if the tile goes away before the
			// texture arrives.
			_assetRequest = AssetManager.RequestAsset<Texture2D>(_shopItemProto.IconName, (req) =>
			{
				PotionTexture.Texture = req.asset;
			});
		}

		UpdateLimiterValues();
	}

	void UpdateLimiterValues()
	{
		var hasLimiter = false;

		if (_shopItemProto != null)
		{
			// Failures stays null, so no messages are collected and only the boolean result is
			// used.
			List<LocalizedString> failures = null;
			var isValid = _shopItemProto.RequirementsMet(failures);
			isValid = isValid && _shopItemProto.PrePurchaseRequirementsMet(failures);

			// Limiter text is looked up only when the item currently cannot be bought.
			if (isValid == false)
			{
				var player = Hammer.Sim.Player;
				var limiter = player.ScriptInvoke<SimObject>("get_display_shop_stock_limiter_for", _shopItemProto);
				var string_limiter = string.Empty;

				if (limiter != null)
				{
					string_limiter = limiter.ScriptInvoke<string>("expiration_string", _shopItemProto);
				}

				// An empty expiration string leaves the limiter hidden even though the item is
				// blocked.
				if (string.IsNullOrEmpty(string_limiter) == false)
				{
					GuiHelper.SetText(LimiterLabel, string_limiter);
					hasLimiter = true;
				}
			}
		}

		if (LimiterHierarchy != null)
		{
			LimiterHierarchy.SetActive(hasLimiter);
		}
	}

	void OnDestroy()
	{
		if (_assetRequest != null)
		{
			_assetRequest.Cancel();
			_assetRequest = null;
		}

		if (Hammer.UX != null && Hammer.UX.Manager != null)
		{
			Hammer.UX.Manager.RemoveHandler(this);
		}
	}

	public void OnClick(dfControl control, dfMouseEventArgs args)
	{
		// This blocks a second purchase while one is still running.
		if (_shopItemProto == null || Hammer.PurchaseInProgress == true)
		{
			return;
		}

		// We only have one button that we're supporting right now; the buy now button
		if (args.Source == PurchaseButton)
		{
			// Requirements are checked again at click time rather than relying on the last limiter
			// refresh.
			if (_shopItemProto.RequirementsMet(null) && _shopItemProto.PrePurchaseRequirementsMet(null))
			{
				_shopItemProto.AttemptPurchase(Hammer.Sim.Context);
			}
		}
	}

	public void OnEvent(IEventScope[] scopes_, Event event_)
	{
		var namedEvent = event_ as NamedEvent;

		if (namedEvent != null)
		{
			// These are the two event names subscribed in Init.
			if (namedEvent.Names.Contains("end_shop_purchase") == true || namedEvent.Names.Contains("shop_stock_updated") == true)
			{
				UpdateLimiterValues();
			}
		}
	}
}
