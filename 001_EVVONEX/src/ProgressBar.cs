using UnityEngine;

/// <summary>
/// The dungeon HUD's progress bar: the room the party is in, and an advance that is shown when the bar next
/// appears (or at once if it is up).
/// </summary>
public static class ProgressBar
{
	static dfProgressBar _bar;
	static int _advanceTo = -1;

	public static int CurrentProgress { get; private set; }

	public static bool IsShowing { get { return _bar != null && _bar.IsVisible; } }

	public static void SetCurrentRoom(int room_)
	{
		CurrentProgress = room_;
		Refresh();
	}

	/// <param name="duration_">Seconds the advance takes (it lands at once here: no frames are drawn between updates).</param>
	public static void AdvanceOnShow(int room_, float duration_)
	{
		_advanceTo = room_;
		if (IsShowing) Advance();
	}

	public static void Show()
	{
		if (_bar == null)
		{
			_bar = new GameObject("DungeonProgressBar").AddComponent<dfProgressBar>();
			dfGUIManager.Default.AddControl(_bar);
		}
		_bar.IsVisible = true;
		Advance();
	}

	/// <param name="animate_">Slide away rather than vanish (it vanishes at once here).</param>
	public static void Hide(bool animate_)
	{
		if (_bar != null) _bar.IsVisible = false;
	}

	static void Advance()
	{
		if (_advanceTo >= 0) CurrentProgress = _advanceTo;
		_advanceTo = -1;
		Refresh();
	}

	static void Refresh()
	{
		if (_bar == null) return;
		_bar.MaxValue = Mathf.Max(_bar.MaxValue, CurrentProgress);
		_bar.Value = CurrentProgress;
	}
}
