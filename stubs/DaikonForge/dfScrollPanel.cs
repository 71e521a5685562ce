// Stands in for Daikon Forge GUI's scroll panel and flow layout (the game's modified form): plain flow arrangement and scrolling, no rendering.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class dfScrollPanel : dfControl
{
	public enum LayoutDirection { Horizontal, Vertical }

	[SerializeField] protected bool autoReset = true;
	[SerializeField] protected bool autoLayout;
	[SerializeField] protected bool wrapLayout;
	[SerializeField] protected bool useScrollMomentum;
	[SerializeField] protected LayoutDirection flowDirection = LayoutDirection.Horizontal;
	[SerializeField] protected RectOffset flowPadding = new RectOffset();
	[SerializeField] protected Vector2 scrollPosition;

	/// <summary>When set, hidden children keep their place in the flow.</summary>
	protected bool layoutInactiveControls;

	public string BackgroundSprite;
	public bool CircularModeHorizontal;

	public bool AutoReset { get { return autoReset; } set { autoReset = value; } }
	public bool AutoLayout { get { return autoLayout; } set { autoLayout = value; if (value) AutoArrange(); } }
	public bool WrapLayout { get { return wrapLayout; } set { wrapLayout = value; if (autoLayout) AutoArrange(); } }
	public bool UseScrollMomentum { get { return useScrollMomentum; } set { useScrollMomentum = value; } }
	public LayoutDirection FlowDirection { get { return flowDirection; } set { flowDirection = value; if (autoLayout) AutoArrange(); } }

	/// <summary>The offset of the view into the content, clamped to the content's extent; children move against it.</summary>
	public Vector2 ScrollPosition
	{
		get { return scrollPosition; }
		set
		{
			value = Vector2.Max(Vector2.zero, Vector2.Min(value, Vector2.Max(Vector2.zero, ContentSize() - size)));
			var delta = value - scrollPosition;
			if (delta != Vector2.zero)
			{
				scrollPosition = value;
				foreach (var c in controls) c.RelativePosition -= (Vector3)delta;
			}
			OnScrollPositionChanged();
		}
	}

	Vector2 ContentSize()
	{
		var max = Vector2.zero;
		foreach (var c in controls)
			if (InLayout(c)) max = Vector2.Max(max, (Vector2)c.RelativePosition + scrollPosition + c.Size);
		return max + new Vector2(flowPadding.right, flowPadding.bottom);
	}

	bool InLayout(dfControl c) { return layoutInactiveControls || (c.gameObject.activeSelf && c.IsVisible); }

	protected virtual void OnScrollPositionChanged() { }

	/// <summary>A child's rectangle in the panel's own space (the view's top-left is the origin).</summary>
	public Rect CalculateControlRect(dfControl control) { return new Rect(control.RelativePosition, control.Size); }

	/// <summary>Lets a recycling list build its items; the plain panel has none to build.</summary>
	protected virtual void CreateControls() { }

	/// <summary>Flows the children one after another (each with FlowPadding round it), wrapping at the panel's edge when WrapLayout.</summary>
	protected virtual void AutoArrange()
	{
		if (!autoLayout || IsLayoutSuspended || isDisposing) return;
		bool horizontal = flowDirection == LayoutDirection.Horizontal;
		float x = 0f, y = 0f, line = 0f;
		foreach (var c in controls)
		{
			if (!InLayout(c)) continue;
			float w = c.Width + flowPadding.horizontal, h = c.Height + flowPadding.vertical;
			if (wrapLayout && horizontal && x > 0f && x + w > size.x) { x = 0f; y += line; line = 0f; }
			if (wrapLayout && !horizontal && y > 0f && y + h > size.y) { y = 0f; x += line; line = 0f; }
			c.RelativePosition = new Vector3(x + flowPadding.left - scrollPosition.x, y + flowPadding.top - scrollPosition.y, c.RelativePosition.z);
			if (horizontal) { x += w; line = Mathf.Max(line, h); }
			else { y += h; line = Mathf.Max(line, w); }
		}
	}

	protected override void ArrangeChildren()
	{
		if (autoLayout) AutoArrange();
		else base.ArrangeChildren();
	}

	protected override void OnControlAdded(dfControl child) { if (autoReset) Reset(); else ArrangeChildren(); }
	protected override void OnControlRemoved(dfControl child) { if (autoReset) Reset(); else ArrangeChildren(); }

	/// <summary>Back to the top-left, laid out again.</summary>
	public virtual void Reset()
	{
		ScrollPosition = Vector2.zero;
		if (autoLayout) AutoArrange();
	}

	public virtual void RebuildControlOrder()
	{
		controls.Sort();
		if (autoLayout) AutoArrange();
	}

	public virtual void ScrollToTop() { ScrollPosition = new Vector2(scrollPosition.x, 0f); }
	public virtual void ScrollToBottom() { ScrollPosition = new Vector2(scrollPosition.x, float.MaxValue); }
	public virtual void ScrollToLeft() { ScrollPosition = new Vector2(0f, scrollPosition.y); }
	public virtual void ScrollToRight() { ScrollPosition = new Vector2(float.MaxValue, scrollPosition.y); }
}

/// <summary>Arranges the children of the control on the same GameObject in rows or columns.</summary>
[Serializable]
public class dfPanelFlowLayout : MonoBehaviour
{
	public RectOffset BorderPadding = new RectOffset();
	public Vector2 ItemSpacing;
	public dfScrollPanel.LayoutDirection FlowDirection = dfScrollPanel.LayoutDirection.Horizontal;

	/// <summary>Centres each row (column) inside the panel (the game's addition).</summary>
	public bool Center;

	public void PerformLayout()
	{
		var panel = GetComponent<dfControl>();
		if (panel == null) return;
		bool horizontal = FlowDirection == dfScrollPanel.LayoutDirection.Horizontal;
		float limit = horizontal ? panel.Width - BorderPadding.right : panel.Height - BorderPadding.bottom;
		float start = horizontal ? BorderPadding.left : BorderPadding.top;
		float across = horizontal ? BorderPadding.top : BorderPadding.left;
		var row = new List<dfControl>();
		float pos = start, line = 0f;
		foreach (var c in panel.Controls)
		{
			if (!c.gameObject.activeSelf || !c.IsVisible) continue;
			float along = horizontal ? c.Width : c.Height;
			if (row.Count > 0 && pos + along > limit)
			{
				PlaceRow(row, horizontal, pos, start, limit);
				across += line + (horizontal ? ItemSpacing.y : ItemSpacing.x);
				pos = start; line = 0f; row.Clear();
			}
			c.RelativePosition = horizontal ? new Vector3(pos, across, c.RelativePosition.z) : new Vector3(across, pos, c.RelativePosition.z);
			row.Add(c);
			pos += along + (horizontal ? ItemSpacing.x : ItemSpacing.y);
			line = Mathf.Max(line, horizontal ? c.Height : c.Width);
		}
		PlaceRow(row, horizontal, pos, start, limit);
	}

	void PlaceRow(List<dfControl> row, bool horizontal, float end, float start, float limit)
	{
		if (!Center || row.Count == 0) return;
		float used = end - (horizontal ? ItemSpacing.x : ItemSpacing.y) - start;
		var shift = (limit - start - used) / 2f;
		foreach (var c in row) c.RelativePosition += horizontal ? new Vector3(shift, 0f, 0f) : new Vector3(0f, shift, 0f);
	}
}
