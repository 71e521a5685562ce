/*
 * Drives the rune section of a character card: equipped runes appear in parallel full-size and
 * mini slot controls, the player's runes for one slot appear in a sorted scroll list, and a
 * selected rune's details appear in an info panel. Setup must run first, because it stores the
 * State and creates the info icon box that RuneSelected writes to. Clicks on slots, slot icons or
 * list entries flow through PopulateRunes and RuneSelected, which update _currentRuneSlot,
 * _currentCategory and _selectedRune before calling back into the host. Equip, unequip and break
 * go through message boxes carrying sim commands, and a processed equip or unequip rebuilds both
 * the slot controls and the list.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Events;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Hammer;
using UnityEngine;

public class RPGCharacterCardRunes : MonoBehaviour
{
    /// <summary>
    /// Supplied by the host and stored by Setup. RuneSelectedAction, EquipRuneAction and
    /// RuneUpgradedAction are invoked without null checks, so a null delegate here throws when
    /// those paths run. Dialog.InputEnabled gates OnClick and crafting.
    /// </summary>
    public class State
    {
        public Action CloseAction;
        public Action EquipRuneAction;
        public DialogBase Dialog;

        public RPGCharacterUIState RpgCharacterUiState;
        public Action RuneSelectedAction;
        public Action<RuneUpgradeDialog> RuneUpgradedAction;

        public Transform ParticleScaleControl;
    }

    [Header("General")] public BFScrollPanel RuneScrollPanel;
    public dfPanel RuneInfoPanel;
    public dfPanel ThaliaPanel;
    public BFScrollPanel RuneCategoryScrollPanel;
    public dfLabel RuneSlotLabel;

    [Header("Rune Actions")] public dfButton UpgradeRuneButton;
    public dfButton EquipRuneButton;
    public dfLabel EquipRuneLabel;
    /// <summary>
    /// Indexed in parallel with the character's RuneSlots array, so each list needs at least as
    /// many entries as the character has slots.
    /// </summary>
    public List<dfControl> RuneSlots;
    public List<dfControl> RuneMiniSlots;

    [Header("Rune Info")] public dfControl RuneAnchor;
    public GameObject RuneIconBoxPrefab;
    public RuneStatsBox RuneStatsBox;

    [Space(20)]
    [Header("Prefabs")]
    public GameObject RuneIconBox;

    public GameObject RuneListItem;
    public GameObject CategoryItemPrefab;

    private RPGCharacterCardRunes.State _state;

    public RuneIconBox SelectedRuneIconBox
    {
        get { return _selectedRuneIconBox; }
    }

    public RuneSlot CurrentRuneSlot
    {
        get { return _currentRuneSlot; }
    }

    /// <summary>
    /// Icon box currently highlighted in the slot controls; ClearSelectedRune unhighlights it and
    /// nulls it.
    /// </summary>
    private RuneIconBox _selectedRuneIconBox;
    /// <summary>
    /// Created once in Setup and reused as the large icon in the rune info panel.
    /// </summary>
    private RuneIconBox _runeInfoIconBox;
    private GeneratedRune _selectedRune;
    private RuneSlot _currentRuneSlot;
    private EVVONEX.PELMEVEL.ProtoData.ProtoUX _currentCategory;

    /// <summary>
    /// Maps every full-size and mini slot control to its RuneSlot so clicks can be resolved. It is
    /// cleared and refilled on each PopulateEquippedRunes, because Dictionary.Add throws on a key
    /// that is already present.
    /// </summary>
    private Dictionary<dfControl, RuneSlot> runeSlotMap = new Dictionary<dfControl, RuneSlot>();

    #region Setup

    public void Setup(RPGCharacterCardRunes.State state_)
    {
        _state = state_;

        PopulateEquippedRunes();

        // Guard so calling Setup again does not anchor a second info icon box.
        if (_runeInfoIconBox == null)
        {
            _runeInfoIconBox = RuneAnchor.AddPrefab(RuneIconBoxPrefab).GetComponent<RuneIconBox>();
            _runeInfoIconBox.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Swaps the Thalia panel and the rune info panel, fading in the one being shown.
    /// </summary>
    private void ShowRuneInfo(bool show)
    {
        if (show)
        {
            Fader.FadeOut(ThaliaPanel, 0);
            Fader.FadeIn(RuneInfoPanel);
        }
        else
        {
            Fader.FadeIn(ThaliaPanel);
            Fader.FadeOut(RuneInfoPanel, 0);
        }
    }

    /// <summary>
    /// Rebuilds the scroll list for one slot (optionally filtered by category), then records the
    /// slot and category as current. toggleThalia false leaves the info panel as it is, which the
    /// equip flow needs.
    /// </summary>
    public void PopulateRunes(RuneSlot slot, ProtoUX category = null, bool toggleThalia = true)
    {
        Player player = Hammer.Sim.Player;

        List<Rune> list = player.GetRunes(slot, category, _state.RpgCharacterUiState.ProtoRPGCharacter.ProtoID);
        List<CategoryItem.State> statesList = new List<CategoryItem.State>(list.Count);

        // Sort keys in order: equipped before unequipped (b is compared to a, so true sorts
        // first), then rarity, level and stars, each descending. Example: two unequipped runes of
        // equal rarity at levels 5 and 3 give -(5.CompareTo(3)) = -1, so level 5 comes first.
        list.Sort(
            (Rune a, Rune b) =>
            {
                //first, equipped ones first
                int res = player.IsRuneEquipped(b).CompareTo(player.IsRuneEquipped(a));
                if (res == 0)
                {
                    // higher quality rune / tier first, then higher rune level, etc.
                    res = -a.Rarity.Value.CompareTo(b.Rarity.Value);
                    if (res == 0)
                    {
                        res = -a.Level.CompareTo(b.Level); // reversed order for desc
                        if (res == 0)
                        {
                            res = -a.Stars.CompareTo(b.Stars);
                        }
                    }
                }
                return res;
            });
        // Starts at -1 so that it ends as the index of the last equipped rune. Since equipped
        // runes sort first, they occupy 0..equippedCount.
        int equippedCount = -1;
        foreach (Rune rune in list)
        {
            // Per-iteration copy captured by the OnClick lambda below.
            Rune r = rune; // for closure
            statesList.Add(new CategoryItem.State()
            {
                BaseDialog = _state.Dialog,
                RuneState = new RuneIconBox.State()
                {
                    Rune = rune,
                    Interactive = false,
                    LevelLocString = "lvl",
                },
                Title = rune.Proto.UX.FriendlyName,
                Color = rune.Proto.Slot.Color.ToColor32(),
                OnClick = () =>
                {
                    ClearSelectedRune();
                    RuneSelected(r);
                }
            });

            if (Hammer.Sim.Player.IsRuneEquipped(rune))
            {
                equippedCount++;
            }
        }

        // Example: two equipped runes give equippedCount 1. The header inserted at 0 shifts them
        // to indices 1 and 2, and the line separator goes in at 1 + 2 = 3, directly after them.
        if (equippedCount > -1)
        {
            statesList.Insert(0, new CategoryItem.State()
            {
                BaseDialog = _state.Dialog,
                SeparatorTitle = RPGData.LocString("equipped"),
                Size = CategoryItem.Size.Small,
            });

            statesList.Insert(equippedCount + 2, new CategoryItem.State()
            {
                BaseDialog = _state.Dialog,
                LineSeparator = true,
                Size = CategoryItem.Size.Small,
            });
        }

        // The craft button is appended last, so it follows every rune entry and both separators.
        if (player.EvaluateRequirement("can_craft_runes"))
        {
            statesList.Add(new CategoryItem.State()
            {
                BaseDialog = _state.Dialog,
                OnClick = PushCraftingDialog,
                ButtonText = RPGData.LocStringFormat("craft_rune_slot", slot.FriendlyName)
            });
        }

        RuneScrollPanel.SetVisible(statesList.Count > 0);

        if (statesList.Count > 0)
        {
            // Per-item setup for the scroll panel. Separator and button entries have no RuneState,
            // so the tier panel and selection logic apply only to rune entries.
            RuneScrollPanel.Init(RuneListItem, statesList, (GameObject o, CategoryItem.State state) =>
            {
                CategoryItem item = o.GetComponent<CategoryItem>();
                item.TierPanel.SetVisible(state.RuneState != null);
                item.Setup(state);

                if (state.RuneState != null)
                {
                    // The highlight is matched by rune Id against _selectedRune, which is why
                    // RuneSelected refreshes the panel after changing it.
                    item.SetSelected(_selectedRune != null && _selectedRune.Id == state.RuneState.Rune.Id);
                    item.RuneIconBox.Level.SetVisible(false);
                    // The icon box's level label is hidden and replaced by the list item's Amount
                    // label before SetupRuneInfo fills it.
                    item.RuneIconBox.Level = item.Amount;
                    item.RuneIconBox.SetupRuneInfo();
                }
            });
        }

        if (toggleThalia)
        {
            ShowRuneInfo(false);
        }

        // The slot and category fields are set before the callback, so it sees the new values.
        _currentRuneSlot = slot;
        _currentCategory = category;
        _state.RuneSelectedAction();
    }

    #endregion

    /// <summary>
    /// Refills both slot-control sets from the character UI state. generatedRune marks a
    /// just-equipped rune, so its full-size slot gets the SlamIn and faded-slot treatment.
    /// </summary>
    private void PopulateEquippedRunes(GeneratedRune generatedRune = null)
    {
        runeSlotMap.Clear();

        List<GeneratedRune> runes = _state.RpgCharacterUiState.Runes;
        if (runes != null)
        {
            RuneSlot[] slots = _state.RpgCharacterUiState.ProtoRPGCharacter.RuneSlots;
            for (int i = 0; i < slots.Length; i++)
            {
                // runes is read by the same index i as slots, so it needs at least slots.Length
                // entries; a null entry means an empty slot.
                GeneratedRune rune = runes[i];
                // getting a copy of the version in the players state to see stars level etc
                if (rune != null)
                {
                    // Swaps in the entry from the player's rune table by Id so stars, level and
                    // similar values are current.
                    rune = Hammer.Sim.Player.Runes.GetOrDefault(rune.Id);
                }

                // Only the full-size slot is interactive and can slam in. The equipped match is a
                // reference comparison with the player's copy.
                AddRune(RuneSlots[i], rune, slots[i], true, rune != null && rune == generatedRune);
                AddRune(RuneMiniSlots[i], rune, slots[i], false);
            }
        }
    }

    /// <summary>
    /// Fills one slot control: it shows, reuses or hides the icon box, sets up the add button, slot
    /// icon and colour, and registers the control in runeSlotMap.
    /// </summary>
    private void AddRune(dfControl runeSlotControl, GeneratedRune rune, RuneSlot runeSlot, bool interactive,
        bool isEquipped = false)
    {
        // Get the rune box if it exists, and make one if it doesn't
        RuneIconBox runeIconBox = runeSlotControl.GetComponentInChildren<RuneIconBox>();
        if (rune != null)
        {
            if (runeIconBox == null)
            {
                dfControl _box = runeSlotControl.AddPrefab(RuneIconBox);
                _box.transform.localScale = Vector3.one;
                runeIconBox = _box.GetComponent<RuneIconBox>();
            }

            runeIconBox.Setup(new RuneIconBox.State()
                {
                    Rune = rune,
                    OnClick = delegate(RuneIconBox selectedRuneIconBox)
                    {
                        EVVONEX.PELMEVEL.RPG.ProtoRune ptoRune = selectedRuneIconBox.Rune.Proto;
                        if (_currentRuneSlot != ptoRune.Slot) //switching rune to equip
                        {
                            PopulateRunes(ptoRune.Slot);
                        }

                        if (_selectedRuneIconBox == null || _selectedRuneIconBox != runeIconBox) //clicking again
                        {
                            ClearSelectedRune();
                            RuneSelected(rune);

                            //select new rune icon
                            _selectedRuneIconBox = runeIconBox;
                            selectedRuneIconBox.SetSelected(true);
                        }
                    },
                    SlamIn = isEquipped
                });

            runeIconBox.Panel.SetVisible(true);
            runeIconBox.Panel.IsInteractive = interactive;
        }
        else if (runeIconBox != null)
        {
            // An emptied slot only hides its box, so the next AddRune with a rune reuses it.
            runeIconBox.Panel.SetVisible(false);
        }

        // Set up the Add button
        dfButton addButton = runeSlotControl.GetNamedChild<dfButton>("AddRuneButton");
        addButton.SetVisible(rune == null);
        bool canEquipRunes = Hammer.Sim.Player.EvaluateRequirement("can_equip_runes");
        // The add button shows a plus icon or a lock depending on whether the player may equip
        // runes.
        addButton.BackgroundSprite = canEquipRunes ? "Plus_Icon_v02" : "lock";

        runeSlotControl.GetNamedChild<dfSprite>("SlotIcon").SetSprite(runeSlot.SlotIcon);
        runeSlotControl.SetColor(runeSlot.Color.ToColor32());

        // In the else branch the control is cast to dfSprite, so every slot control passed here
        // must be a dfSprite. An empty, non-equipped slot shows the socket sprite; a filled one
        // clears its sprite.
        if (isEquipped)
        {
            Fader.FadeOut(runeSlotControl, 0.3f);
            _selectedRuneIconBox = runeIconBox;
        }
        else
        {
            runeSlotControl.SetOpacity(1);
            ((dfSprite)runeSlotControl).SetSprite(rune == null ? "Rune_Socket" : string.Empty);
        }

        runeSlotMap.Add(runeSlotControl, runeSlot);
    }

    #region Populate Rune Slots

    /// <summary>
    /// Controls not in runeSlotMap are ignored. For a mini slot, RuneSlots.IndexOf returns -1, so
    /// the published "slot" value is -1 in that case.
    /// </summary>
    public void RuneSlotSelected(dfControl source)
    {
        RuneSlot slot;
        if (runeSlotMap.TryGetValue(source, out slot))
        {
            _selectedRune = null;

            ClearSelectedRune();
            PopulateRunes(slot);
            Hammer.UX.Manager.Publish(new NamedEvent("RPGCharacterCardRunes_RuneSlotSelected",
                "slot", RuneSlots.IndexOf(source),
                "slot_type", slot.Name));
        }
    }

    /// <summary>
    /// Repopulates the list for the selected rune's slot, falling back to the current slot, and
    /// then rebuilds the slot controls.
    /// </summary>
    public void BreakRune()
    {
        if (_selectedRune != null)
        {
            PopulateRunes(_selectedRune.Proto.Slot);
        }
        else if (_currentRuneSlot != null)
        {
            PopulateRunes(_currentRuneSlot);
        }

        PopulateEquippedRunes();
    }

    #endregion

    #region RuneInfo

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        // Input is disabled before the upgrade dialog or equip popup opens, so further clicks are
        // ignored. This code never turns input back on.
        if (_state.Dialog.InputEnabled)
        {
            if (args_.Source == UpgradeRuneButton)
            {
                if (_selectedRune != null)
                {
                    _state.Dialog.InputEnabled = false;
                    UIManager.Instance.PushDialog<RuneUpgradeDialog>(new RuneUpgradeDialog.State()
                    {
                        Rune = _selectedRune,
                        UpgradeRuneAction = (dialog) =>
                        {
                            // Reads _selectedRune when the upgrade callback fires, not when the
                            // dialog was pushed.
                            UpdateRuneUpgradeButton(_selectedRune);
                            _state.RuneUpgradedAction(dialog);
                        }
                    });
                }
            }
            else if (args_.Source == EquipRuneButton)
            {
                if (_selectedRune != null)
                {
                    _state.Dialog.InputEnabled = false;
                    ShowEquipPopup();
                }
            }
        }
    }

    /// <summary>
    /// Builds and shows the equip or unequip confirmation. The rune is captured in a local so the
    /// callbacks keep it even after ClearSelectedRune or later selections.
    /// </summary>
    private void ShowEquipPopup()
    {
        if (_selectedRune == null)
        {
            return;
        }

        var rune = _selectedRune;
        bool isEquipped = Hammer.Sim.Player.IsRuneEquipped(rune);
        string runeName = rune.Proto.UX != null && rune.Proto.UX.FriendlyName != null
            ? rune.Proto.UX.FriendlyName.ToString()
            : "missing name " + rune.Proto.Name;
        // One action state serves both directions: isEquipped chooses the unequip_rune or
        // equip_rune command and the matching button prefix.
        var processMessageBoxParams = new ProtoActionButton.State()
        {
            ProtoAction = RPGData.LoadedData.RPGSimCommands.GetOrDefault(isEquipped ? "unequip_rune" : "equip_rune"),
            Context = Hammer.Sim.Context,
            Params = NamedValues.Create(
                "rune_id", rune.Id,
                "rpg_char_id", _state.RpgCharacterUiState.RPGCharacter.Proto.ProtoID),
            OnProcessed = (state) =>
            {
                // refresh the rune card box
                ClearSelectedRune();
                // Re-initialises the UI state from the player's character so the Runes list read
                // by PopulateEquippedRunes reflects the change.
                _state.RpgCharacterUiState.Init(Hammer.Sim.Player.GetCharacter(_state.RpgCharacterUiState.ProtoRPGCharacter));
                PopulateEquippedRunes(rune);

                // Update the rune list, including selected rune as needed
                PopulateRunes(rune.Proto.Slot, null, false);
                RuneSelected(rune, false);

                // bubble this up
                _state.EquipRuneAction();
            },
            Prefix = RPGData.LocString(!isEquipped ? "equip" : "unequip"),
            StayEnabledIfRequirementsNotMet = true,
        };

        // For an equipped rune, OK unequips and Cancel breaks it. The break action shows its own
        // confirmation in PreProcess and passes process as that box's okCb, so the break runs only
        // after a second confirmation.
        if (isEquipped)
        {
            var salvageMessageBoxParams = new ProtoActionButton.State()
            {
                ProtoAction = RPGData.LoadedData.RPGSimCommands.GetOrDefault("break_rune"),
                Context = Hammer.Sim.Context,
                Params = NamedValues.Create(
                    "rune_ids", new List<int>(1) { rune.Id }),
                PreProcess = (process) =>
                {
                    UIManager.Instance.ShowMessageBox(
                        new MessageBox.SetupState(true)
                        {
                            Rune = _selectedRune as Rune,
                            btnState = MessageBox.ButtonState.CheckAndX,
                            title = " ",
                            ribbonTitle = RPGData.LocString("break_rune_title"),
                            message = RPGData.LocStringFormat("break_rune_description", rune.Proto.UX.FriendlyName),
                            charPose = null,
                            okCb = process
                        });
                },
                Prefix = RPGData.LocString("break_rune_title"),
            };

            UIManager.Instance.ShowMessageBox(
                new MessageBox.SetupState(true)
                {
                    btnState = MessageBox.ButtonState.CheckAndX,
                    title = RPGData.LocString("unequip_salvage_rune_title"),
                    message = RPGData.LocStringFormat("unequip_salvage_rune_description", runeName,
                        Hammer.Sim.Player.GetRpgCharacterFromRune(rune).CurrentProto.GetFancyName()),
                    OkButtonProtoActionState = processMessageBoxParams,
                    CancelButtonProtoActionState = salvageMessageBoxParams,
                    closeButton = true
                });
        }
        else
        {
            UIManager.Instance.ShowMessageBox(
                new MessageBox.SetupState(true)
                {
                    btnState = MessageBox.ButtonState.CheckAndX,
                    title = RPGData.LocString("equip_rune_title"),
                    message = RPGData.LocStringFormat("equip_rune_description", runeName),
                    OkButtonProtoActionState = processMessageBoxParams
                });
        }
    }

    #endregion

    #region Rune Crafting

    /// <summary>
    /// Opens crafting on the rune tab, preselecting the slot and category last set by PopulateRunes
    /// or RuneSelected.
    /// </summary>
    private void PushCraftingDialog()
    {
        if (_state.Dialog.InputEnabled)
        {
            UIManager.Instance.PushDialog<CraftingDialog>(new CraftingDialog.SetupState()
            {
                InitialCraftState = CraftingDialog.CraftState.Runes,
                InitialRuneSlot = _currentRuneSlot,
                InitialCategory = _currentCategory,
            });
        }
    }

    #endregion

    /// <summary>
    /// Sets up the info panel, equip label, stats and upgrade button for the rune, records it as
    /// selected, and refreshes the list so highlights are recomputed against the new _selectedRune.
    /// </summary>
    private void RuneSelected(GeneratedRune rune, bool toggleThalia = true)
    {
        // Uses the field created in Setup, so Setup must have run first. It shows the player's
        // copy looked up by Id.
        _runeInfoIconBox.Setup(new RuneIconBox.State() { Rune = Hammer.Sim.Player.Runes.GetOrDefault(rune.Id) });

        bool isEquipped = Hammer.Sim.Player.IsRuneEquipped(rune);
        GuiHelper.SetText(EquipRuneLabel, isEquipped ? RPGData.LocString("remove") : RPGData.LocString("equip_rune_title"));

        if (toggleThalia)
        {
            ShowRuneInfo(true);
        }
        
        RuneStatsBox.Init(rune);
        UpdateRuneUpgradeButton(rune);

        _selectedRune = rune;
        // The current slot and category follow the selected rune, which PushCraftingDialog and the
        // slot-icon click check read.
        _currentRuneSlot = rune.Proto.Slot;
        _currentCategory = rune.Proto.Category;

        _state.RuneSelectedAction();

        RuneScrollPanel.Refresh(); // need to do this for item equipped highlight to update
        Hammer.UX.Manager.Publish(new NamedEvent("rune_selected"));
    }

    /// <summary>
    /// Enables the upgrade button only if the upgrade_rune_level command's requirements pass for
    /// this rune's Id. If that command is absent, the button is left unchanged.
    /// </summary>
    private void UpdateRuneUpgradeButton(GeneratedRune selectedRune)
    {
        var levelUpCmd = RPGData.LoadedData.RPGSimCommands.GetOrDefault("upgrade_rune_level");
        if (levelUpCmd != null)
        {
            bool meetsLevelReqs = levelUpCmd.Evaluate(Hammer.Sim.Context, NamedValues.Create("rune_id", selectedRune.Id))
                .RequirementsMet();
            GuiHelper.SetEnabled(UpgradeRuneButton, meetsLevelReqs);
        }
    }

    /// <summary>
    /// Only unhighlights the slot icon box; _selectedRune is left as is. A box that is mid-equip
    /// gets CancelSelect set.
    /// </summary>
    public void ClearSelectedRune()
    {
        if (_selectedRuneIconBox != null)
        {
            _selectedRuneIconBox.SetSelected(false);
            
            if (_selectedRuneIconBox.Equipping)
            {
                _selectedRuneIconBox.CancelSelect = true;
            }

            _selectedRuneIconBox = null;
        }
    }
}
