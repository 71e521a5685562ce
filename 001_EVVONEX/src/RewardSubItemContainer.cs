using System;
using System.Collections;
using System.Collections.Generic;

using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

using UnityEngine;

[RequireComponent(typeof(dfPanel), typeof(BFPanelGrid))]
public class RewardSubItemContainer : MonoBehaviour, EVVONEX.Core.BFScript.IScriptInspectable, EVVONEX.PELMEVEL.ProtoData.IInitFromProtoControl {
	/// <summary>
	/// Settings applied to the grid by the Initialize overload that takes a state callback.
	/// </summary>
	public class GridState {
		public int Columns;
		public bool SuppressLayout;
		public bool CenterControls;
		public RectOffset BorderPadding;
		public Vector2 ItemSpacing;
		public float IconScale;
		public RewardSubItem RewardSubItemPrefab;

		public GridState() {
			Columns = 0;
			BorderPadding = new RectOffset(0, 0, 0, 0);
			SuppressLayout = true;
			ItemSpacing = Vector2.zero;
			CenterControls = true;
			RewardSubItemPrefab = null;
			IconScale = ICON_SCALE_DEFAULT;
		}
	}

	/// <summary>
	/// A display_group entry together with the loot items that share its group name; LootItems
	/// stays null until a member is found.
	/// </summary>
	private class LootGroup {
		public Dictionary<string, object> GroupItem;
		public List<Dictionary<string, object>> LootItems;

		public LootGroup(Dictionary<string, object> groupItem_) {
			GroupItem = groupItem_;
		}
	}

	private EVVONEX.Core.Values.GetterSetter<List<Dictionary<string, object>>> _ScriptLoot_GetterSetter;
	private EVVONEX.Core.Values.GetterSetter<List<Dictionary<string, object>>> ScriptLoot_GetterSetter => _ScriptLoot_GetterSetter ?? (_ScriptLoot_GetterSetter = new EVVONEX.Core.Values.GetterSetter<List<Dictionary<string, object>>>(
		() => ScriptLoot, v => ScriptLoot = v.CastToType<List<Dictionary<string, object>>>(), "UX", true));
	public object ScriptGet(object key_) {
		switch (key_?.ToString()) {
			case "loot": return ScriptLoot_GetterSetter;
		}
		// Only "loot" is a known key; any other key throws, while ScriptTryGet reports false
		// instead.
		throw new ArgumentException(key_?.ToString() ?? "<null>");
	}
	public bool ScriptIsSet(object key_) {
		switch (key_?.ToString()) {
			case "loot": return true;
		}
		return false;
	}
	public bool ScriptTryGet(object key_, out object result_) {
		switch (key_?.ToString()) {
			case "loot": result_ = ScriptLoot_GetterSetter; return true;
		}
		result_ = null;
		return false;
	}

	List<Dictionary<string, object>> ScriptLoot {
		// The getter always returns null; only setting has an effect.
		get { return null; }
		set {
			// Setting replaces everything: existing children are destroyed before the new loot is
			// added.
			Clear();
			Initialize(value);
			if (BFPanelGridPrefab != null) {
				BFPanelGridPrefab.PerformLayout();
			}
		}
	}

	void EVVONEX.PELMEVEL.ProtoData.IInitFromProtoControl.InitFromProtoControl(ProtoControl protoControl_, EVVONEX.Core.BFScript.IScriptInspectable context_) {
		ProtoWidget protoWidget = protoControl_ as ProtoWidget;
		if (protoWidget != null) {
			ProtoWidget.Initializer initializer = protoWidget.GetInitializer(context_);

			Panel = gameObject.GetComponent<dfPanel>();
			BFPanelGridPrefab = gameObject.GetComponent<BFPanelGrid>();
			if (BFPanelGridPrefab != null) {
				BFPanelGridPrefab.Columns = initializer.Param("columns", 0);
				BFPanelGridPrefab.BorderPadding = new RectOffset(initializer.Param("border_pad_left", 0), initializer.Param("border_pad_right", 0), initializer.Param("border_pad_top", 0), initializer.Param("border_pad_bottom", 0));
				BFPanelGridPrefab.SuppressLayout = initializer.Param("suppress_layout", true);
				BFPanelGridPrefab.ItemSpacing = initializer.Param("item_spacing", Vector2.zero);
				BFPanelGridPrefab.CenterControls = initializer.Param("center_controls", true);
				FitToContents = initializer.Param("fit_to_contents", FitToContents);
				IconScale = initializer.Param("icon_scale", ICON_SCALE_DEFAULT);

				// Grouping runs after the grid settings are applied so that SetupItems lays out
				// with the new column and padding values.
				List<object> subItems = GroupLoot(initializer.Param("loot", null as List<Dictionary<string, object>>) ?? new List<Dictionary<string, object>>());
				SetupItems(subItems, initializer.Param("delay", 0.0f), initializer.Param("whoosh", false));
				BFPanelGridPrefab.PerformLayout();
			}
		}
	}

	public RewardSubItem RewardSubItemPrefab;

	private float IconScale;

	public const float ICON_SCALE_SMALL = 0.5f;
	public const float ICON_SCALE_MEDIUM = 0.6f;
	public const float ICON_SCALE_DEFAULT = 0.9f;
	public const float TEXT_SCALE_DEFAULT = 1.0f;

	public dfPanel Panel;
	private BFPanelGrid BFPanelGridPrefab;

	public bool FitToContents = true;

	/// <summary>
	/// Initializes the rewards, by default with the default scale, no delay and no sound.
	/// </summary>
	/// <param name="lootList_">Loot list parameter to initialize items</param>
	public void Initialize(List<Dictionary<string, object>> lootList_, float iconScale = ICON_SCALE_DEFAULT, float delay = 0.0f, bool playWhoosh = false) {
		Panel = gameObject.GetComponent<dfPanel>();
		if (Panel != null) {
			BFPanelGridPrefab = gameObject.GetComponent<BFPanelGrid>();
			if(BFPanelGridPrefab != null) {
				// Set the icon scale
				IconScale = iconScale;

				// Group the loot and add it to the panel
				List<object> subItems = GroupLoot(lootList_);
				SetupItems(subItems, delay, playWhoosh);
			}
		}
	}

	public void Initialize(List<Dictionary<string, object>> lootList_, Func<int, GridState> gridStateInitializer_) {
		Panel = gameObject.GetComponent<dfPanel>();
		if(Panel != null) {
			BFPanelGridPrefab = gameObject.GetComponent<BFPanelGrid>();
			if(BFPanelGridPrefab != null) {
				// Group the loot before getting the initial state as it will change the count of loot
				List<object> subItems = GroupLoot(lootList_);
				// The initializer receives the count after grouping, which is smaller than the raw
				// loot count when members fold into a group.
				GridState state = gridStateInitializer_(subItems.Count);

				// Set the grid properties
				BFPanelGridPrefab.Columns = state.Columns;
				BFPanelGridPrefab.BorderPadding = state.BorderPadding;
				BFPanelGridPrefab.SuppressLayout = state.SuppressLayout;
				BFPanelGridPrefab.ItemSpacing = state.ItemSpacing;
				BFPanelGridPrefab.CenterControls = state.CenterControls;

				// Set the icon prefab
				RewardSubItemPrefab = state.RewardSubItemPrefab ?? RewardSubItemPrefab;

				// Set the icon scale
				IconScale = state.IconScale;

				// Add the loot
				SetupItems(subItems);
			}
		}
	}

	/// <summary>
	/// Generic loot setup for generating the controls and adding them.
	/// </summary>
	/// <param name="lootList">A list of loot whose entries are either loot groups or dictionaries of k, v</param>
	/// <param name="delay">The delay to apply for the next item to animate in, if greater than 0 an animation will play</param>
	/// <param name="playWhoosh">Only applies if delay is greater than 0, if yes the pop in animation plays its whoosh sound</param>
	private void SetupItems(IEnumerable lootList, float delay = 0.0f, bool playWhoosh = false) {
		DialogBase dialog = GuiHelper.GetDialog(GetComponent<dfControl>());

		RewardSubItem rewardSubItem = null;

		// Loop over each group and add the items to the panel
		if (lootList != null) {
			foreach (object lootItemObj in lootList) {
				// Check if the item is a loot group or not
				LootGroup lootGroup = lootItemObj as LootGroup;
				IDictionary dictionary = lootGroup != null ? lootGroup.GroupItem : lootItemObj as IDictionary;

				// If we do not have an item, create one to use
				rewardSubItem = rewardSubItem ?? GameObject.Instantiate(RewardSubItemPrefab);
				rewardSubItem.TextureSprite.BFDialog = dialog;
				if (rewardSubItem.Init(dictionary, null, true)) {
					// Each added item's delay grows by 0.2 before use, so with delay 0.5 the first
					// item starts at 0.7, the second at 0.9, the third at 1.1. When delay is 0 or
					// less every item appears at once with no pop-in.
					AddControl(rewardSubItem, Panel.Controls.Count, delay > 0.0f ? (delay += 0.2f) : 0.0f, playWhoosh);
					
					if (lootGroup != null) {
						rewardSubItem.SetPopupLoot(lootGroup.LootItems);
					}

					// Reset the reward sub item to null to create a new one later
					rewardSubItem = null;
				}
			}
		}

		// If we have a leftover one from a failed init, destroy it
		if (rewardSubItem != null) {
			GameObject.Destroy(rewardSubItem.gameObject);
		}

		// Perform the layout with the new items
		BFPanelGridPrefab.PerformLayout();

		// Fit the panel around its contents if needed
		if (FitToContents) {
			Panel.FitToContents();
		}
	}

	private List<object> GroupLoot(List<Dictionary<string, object>> lootList_) {
		// Loot List from params
		List<object> subItems = new List<object>(lootList_.Count);

		// Create a map of the loot groups to add
		Dictionary<string, LootGroup> lootGroups = null;

		// Loop over all of the items to find any groups to add since they need to be initialized first
		for(int ii = 0; ii < lootList_.Count; ii++) {
			Dictionary<string, object> lootItem = lootList_[ii];

			// Get some params from the item
			string lootGroupType = lootItem.GetOrDefaultAs("type", (string)null);
			string lootGroupName = lootItem.GetOrDefaultAs("display_group", (string)null);

			// If we have the group type and group name
			if (lootGroupType == "display_group" && !lootGroupName.IsNullOrEmpty()) {
				lootGroups = lootGroups ?? new Dictionary<string, LootGroup>();
				// Add throws on a duplicate name, so two display_group entries with the same
				// display_group name make the whole call fail.
				lootGroups.Add(lootGroupName, new LootGroup(lootItem));
			}
		}

		// Loop over all of the items to add them
		for (int ii = 0; ii < lootList_.Count; ii++) {
			Dictionary<string, object> lootItem = lootList_[ii];

			// Get some params from the item
			string lootGroupName = lootItem.GetOrDefaultAs("display_group", (string)null);
			string lootType = lootItem.GetOrDefaultAs("type", (string)null);

			// Assign where things go as necessary
			LootGroup lootGroup;
			// Members of a group are dropped from the top-level list and kept only in the group's
			// popup loot. A display_group name with no matching group entry leaves the item
			// standing alone.
			if (lootGroups != null && lootGroupName != null && lootGroups.TryGetValue(lootGroupName, out lootGroup)) {
				// If this is the group, associate everything else with it
				if (lootType == "display_group") {
					subItems.Add(lootGroup);
				}
				else {
					lootGroup.LootItems = lootGroup.LootItems ?? new List<Dictionary<string, object>>(10);
					lootGroup.LootItems.Add(lootItem);
				}
				continue;
			}

			// If we got here just add the item by itself
			subItems.Add(lootItem);
		}

		// Return the items to add
		return subItems;
	}

	private void AddControl(RewardSubItem rewardSubItem, int zOrder, float delay = 0.0f, bool playWhoosh = false) {
		// Set the default child transform to the icon scale to account for missing icon parent
		if (rewardSubItem.IconParent == null) {
			rewardSubItem.transform.localScale = new Vector3(IconScale, IconScale, IconScale);
		}

		dfControl rsiControl = rewardSubItem.GetControl();
		GuiHelper.SetActive(rsiControl, true);
		// Callers pass the panel's current child count, so each new item sits above the ones added
		// before it.
		GuiHelper.SetZOrder(rsiControl, zOrder);
		Panel.AddControl(rsiControl);

		if (delay > 0.0f) {
			PopIn popInAnim = rsiControl.gameObject.AddComponent<PopIn>();
			popInAnim.delay = delay;
			// PopIn animates the item to full size regardless of the scale set above.
			popInAnim.ScaleTo = Vector3.one;
			popInAnim.length = 0.4f;
			popInAnim.WhooshSound = playWhoosh;
			popInAnim.Play();
		}
	}

	/// <summary>
	/// Panel is only assigned by Initialize or InitFromProtoControl, so calling this first fails.
	/// </summary>
	public void Clear() {
		Panel.DestroyAllChildren();
	}
}
