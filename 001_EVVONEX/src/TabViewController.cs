using EVVONEX.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TabViewController : MonoBehaviour
{
	[Header("Tabs")]
	public dfButton OriginalTab;
	public dfPanel TabsPanel;

	// Returns the text that should go on the select button
	public Func<string, string> GetTabDisplayName;

	// Return the color that should be applied to the select button [Optional]
	public Func<string, Color> GetTabColor;

	// Called when a tab is selected. Return false to not allow the selection to change
	// First parameter is the old tab [can be empty], the second parameter the new tab
	public Func<string, string, bool> OnTabSelected;

	private Dictionary<string, dfButton> mTabs = new Dictionary<string, dfButton>();
	private string mCurrentTab = string.Empty;

	public string CurrentTab
	{
		get { return mCurrentTab; }
	}

	public bool HasTab(string tabName)
	{
		return mTabs.ContainsKey(tabName);
	}

	public bool OnClick(dfControl control, dfMouseEventArgs args)
	{
		foreach (var kvp in mTabs)
		{
			if (kvp.Value == args.Source)
			{
				SwitchToTab(kvp.Key);
				return true;
			}
		}

		return false;
	}

	public bool SwitchToTab(int index, bool force = false, bool callback = true)
	{
		var tabs = GetTabs();
		// Index follows dictionary key order as returned by GetTabs; out-of-range indexes return
		// false without changing anything.
		if (index >= 0 && index < tabs.Count)
			return SwitchToTab(tabs[index], force, callback);

		return false;
	}

	public bool SwitchToTab(string tabName, bool force = false, bool callback = true)
	{
		if (!mTabs.ContainsKey(tabName))
			return false;

		// Reselecting the current tab does nothing unless force is set, which lets a caller rerun
		// the callback and refocus.
		if (tabName == mCurrentTab && !force)
			return false;

		var oldTab = mCurrentTab;
		// The new tab is set before the callback so a handler reading CurrentTab already sees the
		// new name; it is restored if the callback refuses.
		mCurrentTab = tabName;

		// Ask the callback if we can actually switch tabs
		if (callback && OnTabSelected != null)
		{
			if (!OnTabSelected(oldTab, tabName))
			{
				// We can't (or something went wrong)
				mCurrentTab = oldTab;
				return false;
			}
		}

		// Focus the selected tab button
		UpdateTabButtonStates();
		return true;
	}

	public dfButton GetTab(string tabName)
	{
		if (!mTabs.ContainsKey(tabName))
			return null;

		return mTabs[tabName];
	}

	public List<string> GetTabs()
	{
		// Setup resulting list
		if (mTabs.Count == 0)
			return new List<string>();

		return new List<string>(mTabs.Keys);
	}

	public void CreateTabs(IEnumerable<string> tabNames, bool reverse = false)
	{
		// First one we use the original tab, the others we're calling instantiate on.
		bool first = true;
		int zOrder = 0;

		if (reverse)
		{
			// Copying to a list first means the reversal works on any enumerable, including one
			// that can only be walked once.
			tabNames = new List<string>(tabNames);
			tabNames = tabNames.Reverse();
		}

		foreach (string tab in tabNames)
		{
			dfButton tabButton = null;
			// The first name reuses OriginalTab itself, so OriginalTab ends up as one of the tabs
			// and later names get clones of it.
			if (first)
			{
				tabButton = OriginalTab;
				// Indexer assignment means a duplicate name replaces the stored button; the
				// earlier button stays in the panel but is no longer tracked.
				mTabs[tab] = tabButton;
				first = false;
			}
			else
			{
				GameObject go = GameObject.Instantiate(OriginalTab.gameObject);
				go.gameObject.SetActive(true);
				tabButton = go.GetComponent<dfButton>();
				mTabs[tab] = tabButton;
			}

			// game object name
			tabButton.gameObject.name = "Tab_" + tab;

			// z offset
			GuiHelper.SetZOrder(tabButton, zOrder++);

			// Set the correct tab content
			SetupTab(tab, tabButton);

			// Add to the tabs panel
			TabsPanel.AddControl(tabButton);
		}
	}

	public void RefreshTabs()
	{
		// Loop over all the existing tabs and refresh the content
		foreach (var kvp in mTabs)
		{
			var button = kvp.Value;
			// Destroyed buttons compare equal to null in Unity and are skipped instead of being
			// set up.
			if (button == null)
				continue;

			SetupTab(kvp.Key, kvp.Value);
		}
	}

	private void SetupTab(string tabName, dfButton tabButton)
	{
		// Setup button name
		if (GetTabDisplayName != null)
			GuiHelper.SetText(tabButton.Label, GetTabDisplayName(tabName));
		else
			GuiHelper.SetText(tabButton.Label, tabName);

		// Set tab color if we have one
		var normalButton = tabButton.GetComponent<dfButton>();
		if (normalButton != null && GetTabColor != null)
		{
			Color color = GetTabColor(tabName);
			normalButton.NormalBackgroundColor = color;
			normalButton.HoverBackgroundColor = color;
			normalButton.PressedBackgroundColor = color;
			normalButton.FocusBackgroundColor = color;
			normalButton.DisabledColor = color;
		}
	}

	public void RemoveTab(string tabName)
	{
		if (!mTabs.ContainsKey(tabName))
			return;

		dfButton tabButton = mTabs[tabName];
		if (tabButton == null)
			return;

		// Don't delete the original tab, just make it invisible
		if (tabButton == OriginalTab)
		{
			GuiHelper.SetActive(tabButton, false);
		}
		else
		{
			TabsPanel.RemoveControl(tabButton);
			GameObject.Destroy(tabButton.gameObject);
		}
		// Removing the current tab leaves CurrentTab holding that name; no button is focused for
		// it afterwards.
		mTabs.Remove(tabName);
	}

	private void UpdateTabButtonStates(bool isInitial = false)
	{
		var newButton = mTabs.GetOrDefault(mCurrentTab);
		if (newButton != null)
		{
			TabButton.Focus(newButton);
		}
	}
}
