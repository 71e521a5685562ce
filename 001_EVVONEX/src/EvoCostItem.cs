using System;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// One evo a combine costs: its card, the amount held against the amount needed; tapping it
/// tells the owner.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class EvoCostItem : MonoBehaviour
{
    public RPGCharacterInfoCard Card;
    public dfLabel CostLabel;

    public Cost.Data Data { get; private set; }
    public ProtoCharacter ProtoCharacter { get; private set; }

    DialogBase _owner;
    Action<EvoCostItem> _onClick;

    public void Setup(DialogBase owner_, Cost.Data data_, Action<EvoCostItem> onClick_)
    {
        _owner = owner_;
        Data = data_;
        _onClick = onClick_;
        var resource = data_.Resource as BaseValue;
        ProtoCharacter = resource != null && resource.Proto != null ? RPGData.LoadedData.Characters.GetOrDefault(resource.Proto.Name) as ProtoCharacter : null;
        if (Card != null)
            Card.Init(ProtoCharacter, false);
        GuiHelper.SetText(CostLabel, (data_.Resource != null ? data_.Resource.Get() : 0) + "/" + data_.Amount);
        GuiHelper.SetColor(CostLabel, data_.CostMet ? new Color32(255, 255, 255, 255) : new Color32(255, 60, 60, 255));
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if (_onClick != null && (_owner == null || _owner.InputEnabled))
            _onClick(this);
    }
}
