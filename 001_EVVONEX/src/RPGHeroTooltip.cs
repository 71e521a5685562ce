/*
 * Builds the contents of a hero tooltip panel from an RPGHeroTooltipData object. Callers fill the
 * data object, and Init reads it once. Init sets the name and shows either the character icon or
 * the token card. It then picks one description source, and fills in the level, the tags and any
 * extra description text. For rune tooltips it also adds one rune icon box per rune slot and shows
 * the power value, and OnClick lets a click on the interaction panel hide the owning ToolTip.
 */
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;

public static class TooltipTypeExt{
	/// <summary>
	/// True only for Token; Init then shows the token card and hides the character icon, and does
	/// the reverse for every other type.
	/// </summary>
	public static bool ShowTokenIcon (this RPGHeroTooltip.TooltipType type_) {
		return type_ == RPGHeroTooltip.TooltipType.Token;
	}
}

/// <summary>
/// Read by RPGHeroTooltip.Init, which dereferences ProtoChar without a null check, so it must be
/// set; the other fields matter only for the types that read them.
/// </summary>
public class RPGHeroTooltipData {
	public EVVONEX.PELMEVEL.RPG.ProtoCharacter ProtoChar { get; set; }
	public string Name { get; set; }
	public string ExtraText { get; set; }
	public string Description { get; set; }
	public string AdditionalDescriptionText { get; set; }

	public RPGHeroTooltip.TooltipType TooltipType { get; set; }
	public RPGCharacterInfoCard CharIconData { get; set; }
	public RPGCharacterInfoCard CharTokenData { get; set; }
	/// <summary>
	/// Matched to slots by position: Runes[i] is the rune in RuneSlots[i], and a null list or a
	/// null entry makes that slot empty.
	/// </summary>
	public List<EVVONEX.PELMEVEL.RPG.GeneratedRune> Runes { get; set; }
	public EVVONEX.PELMEVEL.RPG.RuneSlot[] RuneSlots { get; set; }
	public int Power { get; set; }
	public bool Blessed{ get; set; }
}

public class RPGHeroTooltip : MonoBehaviour {
	public dfLabel Name;
	public dfLabel Level;
	public dfLabel Tags;
	public dfLabel Description;

	public dfLabel Power;
	public dfPanel InteractionPanel;

	public dfPanel BlessedIcon;

	public RPGCharacterInfoCard CharacterIcon;
	public RPGCharacterInfoCard CharacterToken;
	public Fader Fader;
	public dfPanel RunesContainer;

	public GameObject RuneIconBox;
	
	public enum TooltipType {
		Default,
		CharacterEnemy,
		CharacterAlly,
		CharacterCustom,
		CharacterRunes,
		Token
	}

	public ToolTip Tooltip { get; set; }
	
	private RPGHeroTooltipData CurrentTooltipData;

	public void Init (RPGHeroTooltipData tooltipData_) {
		var protoChar = tooltipData_.ProtoChar;

		GuiHelper.SetText(Name, protoChar.FriendlyName);

		if (!tooltipData_.TooltipType.ShowTokenIcon()) {
			GuiHelper.SetVisible(CharacterIcon.GetComponent<dfControl>(), true);
			CharacterIcon.Init(protoChar);
			GuiHelper.SetVisible(CharacterToken.GetComponent<dfControl>(), false);
		} else {
			GuiHelper.SetVisible(CharacterToken.GetComponent<dfControl>(), true);
			CharacterToken.Init(protoChar);
			GuiHelper.SetVisible(CharacterIcon.GetComponent<dfControl>(), false);
		}

		// The evolve-material tag is checked before TooltipType, so such characters get the
		// evolution text whatever type was requested.
		if (protoChar.Tags.Contains("evolve_material")) {

			GuiHelper.SetText(Description, RPGData.LocString("evo_description"));

			if (protoChar.Tags.Contains("celestial_material")) {
				var ascensionList = RPGData.LoadedData.GetHeroAscensionListByEvo(protoChar, EVVONEX.Hammer.Hammer.Sim);
				var ascensionStrings = new List<string>();

				foreach (var ascension in ascensionList) {
					ascensionStrings.Add(ascension.FirstStageCharacter.FriendlyName);
				}

				// If the first stages are A and B, evos_to_heroes is formatted with "A, B"; if
				// there are no ascensions, nothing is appended.
				if (!ascensionStrings.IsNullOrEmpty()) {
					GuiHelper.SetText(Description, Description.Text + RPGData.LocStringFormat("evos_to_heroes", string.Join(", ", ascensionStrings.ToArray())));
				}
			} else {
				// Other evolve materials get a generic line whose localisation key ends with the
				// name returned by the element_name script.
				GuiHelper.SetText(Description, Description.Text + RPGData.LocString("evos_generic_" + EVVONEX.Hammer.Hammer.UX.ScriptInvoke<string>("element_name", protoChar)));
			}

		} else if (tooltipData_.TooltipType == TooltipType.CharacterEnemy) {
			GuiHelper.SetText(Description, protoChar.EnemyHint);
		} else if (tooltipData_.TooltipType == TooltipType.Token) {
			GuiHelper.SetText(Description, RPGData.LocString("token_description"));
		} else if( tooltipData_.TooltipType == TooltipType.CharacterRunes) {

			if (tooltipData_.RuneSlots != null) {
				for (int runeSlot = 0; runeSlot < tooltipData_.RuneSlots.Length; runeSlot++) {
					var rune = tooltipData_.Runes?[runeSlot];

					// Each slot gets one prefab instance, filled or empty, so the number of boxes
					// added equals RuneSlots.Length.
					var newRuneContainer = RunesContainer.AddPrefab(RuneIconBox);
					var runeIconbox = newRuneContainer.GetComponent<RuneIconBox>();
					
					if (runeIconbox != null) {
						if(tooltipData_.Runes != null && rune != null) {
							runeIconbox.Setup(new RuneIconBox.State {
								ShowSimple = true,
								Rune = rune,
								HideLevel = true
							});
							
							((GameObject)runeIconbox.gameObject).AddTooltip(RuneIconBox, rune, ToolTip.Align.Bottom);
						} else {
							// An empty slot is still shown, set up from its RuneSlot entry.
							runeIconbox.SetupEmpty(tooltipData_.RuneSlots[runeSlot]);
						}

						(runeIconbox.gameObject).transform.localScale = new Vector3(.4f, .4f, .4f);
					}
				}
				
				// The blessed icon is only toggled when RuneSlots is set, and it gets z-order 10
				// only when shown.
				GuiHelper.SetActive(BlessedIcon, tooltipData_.Blessed);
				
				if(tooltipData_.Blessed) {
					GuiHelper.SetZOrder(BlessedIcon, 10);
				}
			}

			GuiHelper.SetText(Power, "[sprite honorIcon]" + tooltipData_.Power);
		} else {
			GuiHelper.SetText(Description, tooltipData_.Description);
		}

		GuiHelper.SetText(Level, tooltipData_.ExtraText);

		GuiHelper.SetText(Tags, RPGUIHelpers.GetFancyTags(protoChar));

		if (tooltipData_.AdditionalDescriptionText != null) {
			// This is appended last, on a new line, so it follows whatever description the chosen
			// branch wrote.
			GuiHelper.SetText(Description, Description.Text + "\n" + tooltipData_.AdditionalDescriptionText);
		}
	}

	/// <summary>
	/// Close tooltip when clicking on the interaction panel
	/// </summary>
	public void OnClick (dfControl control_, dfMouseEventArgs args_) {
		// The tooltip closes only when the click comes from the interaction panel itself.
		if (Tooltip != null && InteractionPanel != null && args_.Source == InteractionPanel) {
			Tooltip.HideTooltip();
		}
	}
}
