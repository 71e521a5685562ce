using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// One loot entry ({type, value, name, icon[, sound]}) as an icon with its amount; a display group
/// lists the loot it stands for in a tooltip.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class RewardSubItem : MonoBehaviour
{
    public dfTextureSprite TextureSprite;
    public dfLabel AmountLabel;
    public dfLabel NameLabel;
    public GameObject IconParent;

    /// <summary>The sound played when the item is revealed.</summary>
    public string SoundData = "ui_loot_drop";

    public dfControl GetControl()
    {
        return GetComponent<dfControl>();
    }

    /// <summary>
    /// False when the entry has no type, so the caller can reuse the item.
    /// </summary>
    public bool Init(IDictionary data_, ProtoDungeon dungeon_, bool showAmount_)
    {
        var type = data_ != null ? data_["type"] as string : null;
        if (type == null)
            return false;
        var value = data_["value"];
        var valueProto = value as ProtoSimObject;
        var name = data_["name"] as string ?? (valueProto != null ? valueProto.GetDisplayName() : null);
        var icon = data_["icon"] as string ?? (valueProto != null && valueProto.UX != null ? valueProto.UX.Icon : null);
        SoundData = data_["sound"] as string ?? SoundData;
        Show(name, icon, showAmount_ && valueProto == null && value != null && !(value is string) ? value.ToString() : string.Empty);
        return true;
    }

    public bool InitFromLootObject(Dictionary<string, object> loot_)
    {
        return Init(loot_, null, true);
    }

    /// <summary>
    /// A hero's tier points, as the aether conversion cards show them.
    /// </summary>
    public void Init(ProtoRPGCharacter character_, int tierPoints_)
    {
        Show(character_.GetDisplayName(), character_.UX != null ? character_.UX.Icon : null, tierPoints_.ToString("N0"));
    }

    /// <summary>
    /// A rune drop entry, whose value is the ProtoRune.
    /// </summary>
    public void DisplayProtoRune(IDictionary entry_)
    {
        Init(entry_, null, false);
    }

    public void SetPopupLoot(List<Dictionary<string, object>> loot_)
    {
        if (loot_ == null)
            return;
        var text = new StringBuilder();
        foreach (var item in loot_)
        {
            var proto = item.GetOrDefaultAs<ProtoSimObject>("value", null);
            text.AppendLine(item.GetOrDefaultAs<string>("name", null) ?? (proto != null ? proto.GetDisplayName() : null));
        }
        this.AddTooltip(NameLabel != null ? NameLabel.Text : string.Empty, text.ToString().TrimEnd(), ToolTip.Align.Top);
    }

    void Show(string name_, string icon_, string amount_)
    {
        GuiHelper.SetText(NameLabel, name_ ?? string.Empty);
        GuiHelper.SetText(AmountLabel, amount_);
        if (TextureSprite != null && !string.IsNullOrEmpty(icon_))
            GuiHelper.LoadTexture(TextureSprite, icon_);
    }
}
