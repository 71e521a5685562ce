using System;
using UnityEngine;

/// <summary>
/// Pops its control in (scaled up to ScaleTo, after the delay) or out. No frames are drawn between updates
/// here, so it lands at once.
/// </summary>
public class PopIn : MonoBehaviour
{
	public float delay;
	public float length = 0.25f;
	public Vector3 ScaleTo = Vector3.one;
	public bool WhooshSound;

	public void Play(Action callback_ = null)
	{
		transform.localScale = ScaleTo;
		GuiHelper.SetVisible(GetComponent<dfControl>(), true);
		if (WhooshSound) BFAudioManager.PlaySound("ui_whoosh", delay);
		if (callback_ != null) callback_();
	}

	public void PlayOut(Action callback_ = null)
	{
		GuiHelper.SetVisible(GetComponent<dfControl>(), false);
		if (callback_ != null) callback_();
	}
}
