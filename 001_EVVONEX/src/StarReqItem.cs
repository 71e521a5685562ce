using System;
using UnityEngine;
using EVVONEX.Core.Values;
using Object = System.Object;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;

public class StarReqItem : MonoBehaviour
{
	public dfTextureSprite Icon;
	public dfLabel RatioLabel;
	public dfLabel CountLabel;
	public DialogBase Dialog;
	public Action<StarReqItem> ClickAction;
	int _cachedStarValue;
	IGettable _starValueGetter;
	IBindable _bindable;

	bool _grayOutIcon;

	///<summary>Number of required stars</summary>
	public int RequiredStars { get; private set; }

	///<summary>The number of stars gotten currently</summary>
	int CurrentStarValue
	{
		get
		{
			// When the getter's value can't be cast to int, the cached value stays as the
			// fallback.
			int currentStar = _cachedStarValue;
			if (this._starValueGetter != null)
			{
				this._starValueGetter.Get().TryCastToType(out currentStar);
			}
			return currentStar;
		}
	}

	/// <summary>
	/// Setup the ui
	/// </summary>
	/// <param name="dialog_">Dialog of the button</param>
	/// <param name="requiredStars_">number of required stars</param>
	/// <param name="onClick_"> the action to perform on click</param>
	void Setup(DialogBase dialog_, int requiredStars_, Action<StarReqItem> onClick_ = null)
	{
		Dialog = dialog_;
		RequiredStars = requiredStars_;
		ClickAction = onClick_;
	}
	
	/// <summary>
	/// Sets up the StarReqItem
	/// </summary>
	/// <param name="dialog_">dialog_.</param>
	/// <param name="starValue_"> Cached star data to display</param>
	/// <param name="requiredStars_">number of required stars</param>
	/// <param name="onClick_"> the action to perform on click</param>
	public void Setup(DialogBase dialog_, int starValue_, int requiredStars_, Action<StarReqItem> onClick_ = null)
	{
		Setup(dialog_, requiredStars_, onClick_);
		_cachedStarValue = starValue_;
		_starValueGetter = null;
		UpdateText();
		
		// un-watch bindable
		if(_bindable!=null)
		{
			// Switching to a fixed value must drop the old subscription, or a later change would
			// overwrite this text.
			_bindable.OnChange -= UpdateText;
			_bindable = null;
		}
	}

	/// <summary>
	/// Sets up the StarReqItem
	/// </summary>
	/// <param name="dialog_">dialog_.</param>
	/// <param name="starValue_"> Getter method to get Current star value</param>
	/// <param name="requiredStars_">number of required stars</param>
	/// <param name="onClick_"> the action to perform on click</param>
	public void Setup(DialogBase dialog_, IGettable starValue_, int requiredStars_, Action<StarReqItem> onClick_ = null)
	{
		Setup(dialog_, requiredStars_, onClick_);
		_starValueGetter = starValue_;
		UpdateText();
		
		// watch bindable
		if(_bindable!=null)
		{
			// Unsubscribe before replacing, so a reused item never listens to two sources.
			_bindable.OnChange -= UpdateText;
		}
		
		// Only getters that are also IBindable refresh live; others update on each Setup only.
		_bindable = _starValueGetter as IBindable;
		if (_bindable != null)
		{
			_bindable.OnChange += UpdateText;
		}
	}

	/// <summary>
	/// Update the UI
	/// </summary>
	void UpdateText()
	{
		if (RatioLabel != null)
		{
			int currentStar = CurrentStarValue;
			// Meeting the requirement exactly counts as green, e.g. 5 of 5.
			var greenStars = (currentStar >= RequiredStars);
			GuiHelper.SetText(RatioLabel, RPGData.LocStringFormat("ratio",currentStar, RequiredStars));
			GuiHelper.SetColor(RatioLabel, greenStars ? Color.green : Color.red);
		}
		if(CountLabel!=null)
		{
			GuiHelper.SetText(CountLabel, RequiredStars.ToString());
		}
	}

	public void OnClick(dfControl control_, dfMouseEventArgs args_)
	{
		// Clicks are ignored while the owning dialog has input disabled; with no dialog they
		// always pass.
		if(Dialog!=null && !Dialog.InputEnabled)
		{
			return;
		}
		if (ClickAction!=null)
		{
			ClickAction(this);
		}
	}
	
	/// <summary>
    /// Destroys the instance.
    /// </summary>
	void OnDestroy()
	{
		if(_bindable!=null)
		{	
			// Unsubscribe here so the bindable never calls UpdateText on a destroyed item.
			_bindable.OnChange -= UpdateText;
		}
	}
	
}
