using UnityEngine;

/// <summary>
/// A tip shown beside its control while the control is pressed: a title and a text, on the chosen side.
/// </summary>
public partial class ToolTip : MonoBehaviour
{
	public enum Align { Left, Right, Top, Bottom }

	public string Title;
	public string Text;
	public string AdditionalDescriptionText = "";
	public Align Side = Align.Left;

	dfLabel _shown;

	void OnMouseDown(dfControl control_, dfMouseEventArgs args_) { ShowTooltip(); }

	void OnMouseUp(dfControl control_, dfMouseEventArgs args_) { HideTooltip(); }

	/// <summary>A box over every control, next to this one on its Side.</summary>
	public void ShowTooltip()
	{
		var control = GetComponent<dfControl>();
		if (control == null) return;
		bool shown = false;
		ShowContent(control, ref shown);
		if (shown) return;
		if (_shown == null)
		{
			_shown = new GameObject("ToolTip").AddComponent<dfLabel>();
			dfGUIManager.Default.AddControl(_shown);
			_shown.ZOrder = int.MaxValue - 2;
		}
		_shown.Text = Describe();
		_shown.Size = new Vector2(240f, 60f);
		var at = control.GetAbsolutePosition();
		switch (Side)
		{
			case Align.Left: at.x -= _shown.Width; break;
			case Align.Right: at.x += control.Width; break;
			case Align.Top: at.y -= _shown.Height; break;
			default: at.y += control.Height; break;
		}
		_shown.RelativePosition = at;
		_shown.IsVisible = true;
	}

	/// <summary>Shows what the tip holds besides its title and text, if anything.</summary>
	partial void ShowContent(dfControl control_, ref bool shown_);
	partial void HideContent();

	string Describe()
	{
		return string.IsNullOrEmpty(Title) ? Text : Title + "\n" + Text;
	}

	public void HideTooltip()
	{
		if (_shown != null) _shown.IsVisible = false;
		HideContent();
	}

	/// <summary>Shows the changed content if the tip is up.</summary>
	public void Invalidate()
	{
		if (_shown != null && _shown.IsVisible) _shown.Text = Describe();
	}

	/// <summary>Removes the tip and this component.</summary>
	public void DestroyTooltip()
	{
		if (_shown != null) Destroy(_shown.gameObject);
		Destroy(this);
	}

	void OnDestroy()
	{
		if (_shown != null) Destroy(_shown.gameObject);
		DropContent();
	}

	partial void DropContent();
}
