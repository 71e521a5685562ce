/*
 * Shows one ability's icon and tooltip on a character card, and formats a cooldown line for an
 * ability.
 */
using EVVONEX;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

public class CharacterCardPower : MonoBehaviour
{
    public dfTextureSprite Icon;
    private ProtoAbility mAssociatedAbility;
    public ToolTip ToolTip;
    /// <summary>
    /// Lets Init apply values at once after Start has run; before that, Start applies them.
    /// </summary>
    private bool mStarted = false;

    public void Init(ProtoAbility ability)
    {
        mAssociatedAbility = ability;

        if(gameObject != null && mStarted)
        {
            ApplyValues();
        }
    }

    private void Start()
    {
        mStarted = true;
        ApplyValues();
    }

    private void ApplyValues()
    {
        GuiHelper.LoadCachedAbilityTexture(mAssociatedAbility, Icon);
        // Null names and descriptions become empty tooltip strings.
        ToolTip.Title = mAssociatedAbility.FriendlyName == null ? string.Empty : mAssociatedAbility.FriendlyName;
        ToolTip.Text = mAssociatedAbility.FriendlyDescription == null ? string.Empty : mAssociatedAbility.FriendlyDescription;
    }

    /// <summary>
    /// The cooldown is energy_cost divided by 10 with integer division, 0 when missing, so 35 gives
    /// 3. Abilities tagged magic get a colored Magic suffix, and a null ability gives the localized
    /// none.
    /// </summary>
    public static string GetDurationTextForAbility(ProtoAbility protoAbility)
    {
        if (protoAbility == null)
        {
            return RPGData.LocStringFormat("cooldown", RPGData.LocString("none"));
        }

        int abilityCOlldown = protoAbility.Params.ScriptGetOrDefault<int>("energy_cost", 0) / 10;
        bool IsMagic = protoAbility.Tags != null && protoAbility.Tags.Contains("magic");

        return RPGData.LocStringFormat("cooldown", string.Format("{0} {1}", abilityCOlldown, (IsMagic ? "   [color #66CCFF]Magic" : string.Empty)));
    }

    /// <summary>
    /// Cancels any texture load still pending for Icon when the card is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        GuiHelper.CancelTextureLoad(Icon);
    }
}
