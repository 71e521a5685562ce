/*
 * Fills the inventory tab of the player profile. SetupTab sets both header texts and spawns one
 * ResourceWidget for each currency and each item in the local player's script data, placing them
 * in two scroll panels. ShowTab scrolls both panels back to the top each time the tab is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Hammer;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;

public class PlayerProfileCurrency : PlayerProfileTabContentContainer {
    public dfLabel CurrenciesHeaderLabel;
    public dfScrollPanel CurrenciesScrollPanel;
    public dfLabel ItemsHeaderLabel;
    public dfScrollPanel ItemsScrollPanel;
    public ResourceWidget ItemPrefab;
    [SerializeField] protected int Spacing = 8;

    public override void SetupTab() {
        GuiHelper.SetText(CurrenciesHeaderLabel, EVVONEX.PELMEVEL.RPG.RPGData.LocString("profile_inventory_currencies"));
        GuiHelper.SetText(ItemsHeaderLabel, EVVONEX.PELMEVEL.RPG.RPGData.LocString("profile_inventory_items"));
        var player = Hammer.Sim.Player;
        if (player != null) {
            // A missing list becomes an empty one, so its panel is simply left empty.
            var currencies = player.ScriptGetOrDefault<List<IBindable>>("inventory_currency") ?? new List<IBindable>();
            var items = player.ScriptGetOrDefault<List<IBindable>>("inventory_items") ?? new List<IBindable>();
            AddItemsToPanel(currencies, CurrenciesScrollPanel);
            AddItemsToPanel(items, ItemsScrollPanel);
        }
    }
    private void AddItemsToPanel(List<IBindable> resources, dfControl panel) {
        // Without a prefab nothing is spawned.
        if (ItemPrefab != null) {
            for (int i = 0; i < resources.Count; i++) {
                var spawned = panel.AddPrefab(ItemPrefab.gameObject).GetComponent<ResourceWidget>();
                spawned.SetResource(resources[i]);
                var control = spawned.GetComponent<dfControl>();
                // Each widget is stretched to the full panel width.
                control.Width = panel.Width;
            }
        }
    }
    public override void ShowTab() {
        base.ShowTab();
        CurrenciesScrollPanel.ScrollToTop();
        ItemsScrollPanel.ScrollToTop();
    }
}
