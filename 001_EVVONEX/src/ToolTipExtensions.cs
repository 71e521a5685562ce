using UnityEngine;
using EVVONEX.Core;

public static class ToolTipExtensions {
	/// <summary>
	/// When a description is present it becomes the body text and the friendly name moves to the
	/// title. A name "Sword" with no description gives Text "Sword" plus AdditionalDescriptionText
	/// and an empty title. Returns false and destroys the tooltip when both strings are empty.
	/// </summary>
	public static bool TryPopulateNameAndDesc (this ToolTip tooltip_, string friendlyName_, string description_) {
		var hasValidDescription_ = !string.IsNullOrEmpty(description_);
		var prefferedText_ = hasValidDescription_ ? description_ : friendlyName_;

		if (!string.IsNullOrEmpty(prefferedText_)) {
			tooltip_.Text  = prefferedText_ + tooltip_.AdditionalDescriptionText;
			tooltip_.Title = hasValidDescription_ ? friendlyName_ : string.Empty;
			tooltip_.Invalidate();

			return true;
		}

		// With nothing to show, the component is removed rather than left displaying earlier
		// content.
		tooltip_.DestroyTooltip();

		return false;
	}

	/// <summary>
	/// Needs a non-null list holding at least one control. A null or empty list destroys the
	/// tooltip and returns false. The context is stored with the controls and may be null.
	/// </summary>
	public static bool TryPopulateProtoControls (this ToolTip tooltip_, EVVONEX.PELMEVEL.ProtoData.ProtoControl.ProtoControlList protoControls_, EVVONEX.Core.BFScript.IScriptInspectable context_ = null) {

		if (protoControls_ != null && protoControls_.Controls != null && protoControls_.Controls.Count > 0) {
			tooltip_.ProtoUI = new ToolTip.ProtoControlsData() { Controls = protoControls_, Context = context_ };
			tooltip_.Invalidate();

			return true;
		}

		tooltip_.DestroyTooltip();

		return false;
	}

	#region With string
	/// <summary>
	/// Add tooltip to the game object, but with string as the title and message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this MonoBehaviour monoBehaviour_, string title_, string message_, ToolTip.Align alignment_ = ToolTip.Align.Left) {
		return monoBehaviour_ != null ? monoBehaviour_.gameObject.AddTooltip(title_, message_, alignment_) : null;
	}

	/// <summary>
	/// Add tooltip to the game object, but with string as the title and message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this GameObject gameObject_, string title_, string message_, ToolTip.Align alignment_ = ToolTip.Align.Left) {
		ToolTip tooltip_ = null;

		if (gameObject_ != null) {
			// Both strings empty means clear: any existing tooltip is destroyed and null is
			// returned, even though the object exists.
			if (title_.IsNullOrEmpty() && message_.IsNullOrEmpty()) {
				tooltip_ = gameObject_.GetComponent<ToolTip>();

				if (tooltip_ != null) {
					tooltip_.DestroyTooltip();
				}

				tooltip_ = null;
			} else {
				// Reuses an existing ToolTip, so repeated calls update one component instead of
				// stacking several.
				tooltip_       = gameObject_.GetComponent<ToolTip>();
				if (tooltip_ == null) tooltip_ = gameObject_.AddComponent<ToolTip>();
				tooltip_.Side  = alignment_;
				tooltip_.Title = title_;
				tooltip_.Text  = message_;
				tooltip_.Invalidate();
			}
		}

		return tooltip_;
	}

	#endregion With strings
	#region With proto control list
	/// <summary>
	/// Add tooltip to the game object, but with ProtoControlList as the message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this GameObject gameObject_, EVVONEX.PELMEVEL.ProtoData.ProtoControl.ProtoControlList protoControls_, ToolTip.Align alignment_, EVVONEX.Core.BFScript.IScriptInspectable context_ = null) {
		// A null list returns before any component is added. An empty list still goes through
		// TryPopulateProtoControls, which destroys the tooltip.
		if (gameObject_ == null || protoControls_ == null) {
			return null;
		}

		var tooltip_ = gameObject_.GetComponent<ToolTip>();
		if (tooltip_ == null) tooltip_ = gameObject_.AddComponent<ToolTip>();
		tooltip_.Side = alignment_;
		tooltip_.TryPopulateProtoControls(protoControls_, context_);

		return tooltip_;
	}

	/// <summary>
	/// Add tooltip to the game object, but with ProtoControlList as the message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this MonoBehaviour monoBehaviour_, EVVONEX.PELMEVEL.ProtoData.ProtoControl.ProtoControlList protoControls_, ToolTip.Align alignment_, EVVONEX.Core.BFScript.IScriptInspectable context_ = null) {
		return monoBehaviour_ != null ? monoBehaviour_.gameObject.AddTooltip(protoControls_, alignment_, context_) : null;
	}

	#endregion With proto control list
	#region With protovalue
	/// <summary>
	/// Add tooltip to the game object, message will be the protoValuse friendly
	/// name and desciption
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this MonoBehaviour monoBehaviour_, EVVONEX.PELMEVEL.RPG.ProtoValue protoVal_, ToolTip.Align alignment_) {
		return monoBehaviour_ != null ? monoBehaviour_.gameObject.AddTooltip(protoVal_, alignment_) : null;
	}

	/// <summary>
	/// Add tooltip to the game object, message will be the protoValuse friendly
	/// name and desciption
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this GameObject gameObject_, EVVONEX.PELMEVEL.RPG.ProtoValue protoVal_, ToolTip.Align alignment_) {
		if (gameObject_ == null || protoVal_ == null) {
			return null;
		}

		// Side is set before population so it is already in place when TryPopulateNameAndDesc
		// invalidates.
		ToolTip tooltip_ = gameObject_.GetComponent<ToolTip>();
		if (tooltip_ == null) tooltip_ = gameObject_.AddComponent<ToolTip>();
		tooltip_.Side = alignment_;
		tooltip_.TryPopulateNameAndDesc(protoVal_.FriendlyName, protoVal_.FriendlyDescription);

		return tooltip_;
	}

	#endregion With protovalue
	#region With RPGHeroTooltipData
	/// <summary>
	/// Add hero tooltip to the game object, with the ProtoCharacter as the message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this MonoBehaviour monoBehaviour_, EVVONEX.PELMEVEL.RPG.ProtoCharacter protoCharacter_, ToolTip.Align side_ = ToolTip.Align.Left) {
		return monoBehaviour_ != null ? monoBehaviour_.gameObject.AddTooltip(protoCharacter_, side_) : null;
	}

	/// <summary>
	/// Add hero tooltip to the game object, with the ProtoCharacter as the message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this GameObject gameObject_, EVVONEX.PELMEVEL.RPG.ProtoCharacter protoCharacter_, ToolTip.Align side_ = ToolTip.Align.Left) {
		// Uses the Default hero tooltip type.
		return gameObject_.AddTooltip(protoCharacter_, RPGHeroTooltip.TooltipType.Default, side_);
	}

	/// <summary>
	/// Add hero tooltip to the game object, with the ProtoCharacter as the message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this MonoBehaviour monoBehaviour_, EVVONEX.PELMEVEL.RPG.ProtoCharacter protoCharacter_, RPGHeroTooltip.TooltipType tooltipType_, ToolTip.Align side_ = ToolTip.Align.Left) {
		return monoBehaviour_ != null ? monoBehaviour_.gameObject.AddTooltip(protoCharacter_, tooltipType_, side_) : null;
	}

	/// <summary>
	/// Add hero tooltip to the game object, with the ProtoCharacter as the message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this GameObject gameObject_, EVVONEX.PELMEVEL.RPG.ProtoCharacter protoCharacter_, RPGHeroTooltip.TooltipType tooltipType_, ToolTip.Align side_ = ToolTip.Align.Left) {
		// Only ProtoChar and TooltipType are filled. Runes and RuneSlots stay null, Power is 0 and
		// Blessed is false.
		return gameObject_.AddTooltip(new RPGHeroTooltipData() {
			ProtoChar   = protoCharacter_,
			TooltipType = tooltipType_
		}, side_);
	}

	/// <summary>
	/// Add RPGHeroTooltip to the game object, but with RPGHeroTooltipData as
	/// the message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this MonoBehaviour monoBehaviour_, RPGHeroTooltipData tooltipData_, ToolTip.Align side_ = ToolTip.Align.Left) {
		return monoBehaviour_ != null ? monoBehaviour_.gameObject.AddTooltip(tooltipData_, side_) : null;
	}

	/// <summary>
	/// Add RPGHeroTooltip to the game object, but with RPGHeroTooltipData as
	/// the message
	/// </summary>
	/// <returns>Tooltip when available or null when there is no valid tooltip</returns>
	public static ToolTip AddTooltip (this GameObject gameObject_, RPGHeroTooltipData tooltipData_, ToolTip.Align side_ = ToolTip.Align.Left) {
		// TooltipData and Side are both assigned before Invalidate, so the refresh sees both.
		var tooltip_        = gameObject_.GetComponent<ToolTip>();
		if (tooltip_ == null) tooltip_ = gameObject_.AddComponent<ToolTip>();
		tooltip_.TooltipData = tooltipData_;
		tooltip_.Side = side_;
		tooltip_.Invalidate();

		return tooltip_;
	}

	/// <summary>
	/// rune_ and its Proto.UX must be non-null, because the title is read from them. The icon box
	/// object is stored on the tooltip together with the rune.
	/// </summary>
	public static ToolTip AddTooltip (this GameObject gameObject_, GameObject runeIconBox_, EVVONEX.PELMEVEL.RPG.GeneratedRune rune_, ToolTip.Align side_ = ToolTip.Align.Bottom) {
		var tooltip_      = gameObject_.GetComponent<ToolTip>();
		if (tooltip_ == null) tooltip_ = gameObject_.AddComponent<ToolTip>();
		tooltip_.Title      = rune_.Proto.UX.FriendlyName;
		tooltip_.RuneIconBox    = runeIconBox_;
		tooltip_.Rune = rune_;
		tooltip_.Side = side_;
		tooltip_.Invalidate();

		return tooltip_;
	}

	#endregion With RPGHeroTooltipData

}
