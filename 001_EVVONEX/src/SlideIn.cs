using System;
using UnityEngine;

/// <summary>
/// Slides its control in from off screen and out again. No frames are drawn between updates here, so a slide in
/// lands on the next frame and a slide out at once; OnSlideInComplete and OnSlideOutComplete run when a slide ends.
/// </summary>
public class SlideIn : MonoBehaviour
{
	public Action OnSlideInComplete;
	public Action OnSlideOutComplete;

	public bool IsCurrentlyInOrSlidingIn { get; private set; }

	Vector3 _inPosition;
	bool _initialized;
	bool _landing;

	dfControl Control { get { return GetComponent<dfControl>(); } }

	/// <summary>Takes the control's present place as where it slides in to.</summary>
	public void Init()
	{
		var c = Control;
		if (c != null) _inPosition = c.RelativePosition;
		_initialized = true;
	}

	public void PlayIn()
	{
		if (!_initialized) Init();
		IsCurrentlyInOrSlidingIn = true;
		var c = Control;
		if (c == null) return;
		c.RelativePosition = _inPosition;
		c.IsVisible = true;
		_landing = true;
	}

	void Update()
	{
		if (!_landing) return;
		_landing = false;
		if (IsCurrentlyInOrSlidingIn && OnSlideInComplete != null) OnSlideInComplete();
	}

	public void PlayOut()
	{
		SetOut();
		if (OnSlideOutComplete != null) OnSlideOutComplete();
	}

	/// <summary>Out of sight at once.</summary>
	public void SetOut()
	{
		if (!_initialized) Init();
		IsCurrentlyInOrSlidingIn = false;
		GuiHelper.SetVisible(Control, false);
	}
}
