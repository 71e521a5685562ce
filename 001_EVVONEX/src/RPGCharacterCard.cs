using EVVONEX.Core;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// A hero's card, opened from the collection (or by the data's "dialog" effect) with the hero as its "hero" param:
/// its name, its power (CharacterCardPower) and its runes (RPGCharacterCardRunes); a tap on a rune slot lists the
/// runes that fit it. The data's "rpg_character_card" dialog adds its controls.
/// </summary>
[ProtoName("rpg_character_card")]
public class RPGCharacterCard : ListDialog
{
    public RPGCharacterCardRunes Runes;
    public CharacterCardPower Power;

    int _runeCount;

    protected override void Fill(object state_)
    {
        _runeCount = EVVONEX.Hammer.Hammer.Sim.Player.Runes.Count;
        var character = ((ScriptSetupState)state_).Params.GetOrDefaultAs<RPGCharacter>("hero");
        GuiHelper.SetText(TitleLabel, character.CurrentProto.FriendlyName);
        var abilities = character.CurrentProto.ActiveAbilities;
        if (abilities != null && abilities.Count > 0)
            Power.Init(abilities[0]);
        Runes.Setup(new RPGCharacterCardRunes.State
        {
            Dialog = this,
            RpgCharacterUiState = new RPGCharacterUIState(character, null),
            RuneSelectedAction = () => { },
            EquipRuneAction = () => InputEnabled = true,
            RuneUpgradedAction = dialog_ => Runes.RuneStatsBox.Init(EVVONEX.Hammer.Hammer.Sim.Player.Runes[dialog_.Rune.Id]),
        });
        foreach (var slot in Runes.RuneSlots)
        {
            var tapped = slot;
            foreach (var control in new[] { slot, slot.GetNamedChild<dfButton>("AddRuneButton") })
                control.Click += (control_, args_) => { if (InputEnabled && args_.Source == control_) Runes.RuneSlotSelected(tapped); }; // not a tap of the rune in it
        }
    }

    /// <summary>Back on top after a rune was broken (the box's cancel): the runes as they now are.</summary>
    public override void OnFocused()
    {
        base.OnFocused();
        var runeCount = EVVONEX.Hammer.Hammer.Sim.Player.Runes.Count;
        if (runeCount < _runeCount)
            Runes.BreakRune();
        _runeCount = runeCount;
    }
}
