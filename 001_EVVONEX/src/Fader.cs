using System;
using UnityEngine;

/// <summary>
/// Fades its control in or out. No frames are drawn between updates here, so a fade lands at once: faded in
/// is shown at full opacity, faded out is hidden at none.
/// </summary>
public class Fader : MonoBehaviour
{
	public float duration = 0.3f;
	public bool showing = true;

	dfControl Control { get { return GetComponent<dfControl>(); } }

	/// <param name="fromOut_">Start from faded out (it lands at once either way).</param>
	public void FadeIn(Action callback_ = null, bool fromOut_ = true)
	{
		showing = true;
		Set(Control, true);
		if (callback_ != null) callback_();
	}

	public void FadeOut(Action callback_ = null)
	{
		showing = false;
		Set(Control, false);
		if (callback_ != null) callback_();
	}

	/// <summary>Faded out at once.</summary>
	public void SetOut()
	{
		showing = false;
		Set(Control, false);
	}

	public void SetOpacity(float opacity_)
	{
		var c = Control;
		if (c != null) c.Opacity = opacity_;
	}

	/// <summary>A control's own fade, with no Fader: its opacity only, the control stays shown.</summary>
	public static void FadeIn(dfControl control_, float duration_ = 0.3f) { if (control_ != null) control_.Opacity = 1f; }

	public static void FadeOut(dfControl control_, float duration_) { if (control_ != null) control_.Opacity = 0f; }

	static void Set(dfControl control_, bool in_)
	{
		if (control_ == null) return;
		control_.Opacity = in_ ? 1f : 0f;
		control_.IsVisible = in_;
	}
}
