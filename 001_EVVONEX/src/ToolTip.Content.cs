using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

/// <summary>What a tip can show besides its title and text: proto controls, a hero card, a rune.</summary>
public partial class ToolTip
{
	public class ProtoControlsData
	{
		public ProtoControl.ProtoControlList Controls;
		public IScriptInspectable Context;
	}

	public ProtoControlsData ProtoUI;
	public RPGHeroTooltipData TooltipData;
	public GameObject RuneIconBox;
	public GeneratedRune Rune;

	RPGHeroTooltip _hero;

	/// <summary>A hero's data shows as the hero card tip (prefab "UI/DFDialogs/RPGHeroTooltip") beside the control.</summary>
	partial void ShowContent(dfControl control_, ref bool shown_)
	{
		if (TooltipData == null) return;
		if (_hero == null)
		{
			var go = Instantiate(Resources.Load<GameObject>("UI/DFDialogs/RPGHeroTooltip"));
			var card = go.GetComponent<dfControl>();
			if (card == null) card = go.AddComponent<dfPanel>();
			dfGUIManager.Default.AddControl(card);
			card.ZOrder = int.MaxValue - 2;
			_hero = go.GetComponent<RPGHeroTooltip>();
			_hero.Tooltip = this;
		}
		_hero.Init(TooltipData);
		var hero = _hero.GetComponent<dfControl>();
		hero.RelativePosition = control_.GetAbsolutePosition() + new Vector3(control_.Width, 0f, 0f);
		hero.IsVisible = true;
		shown_ = true;
	}

	partial void HideContent()
	{
		if (_hero != null) _hero.GetComponent<dfControl>().IsVisible = false;
	}

	partial void DropContent()
	{
		if (_hero != null) Destroy(_hero.gameObject);
	}
}
