using EVVONEX.Core;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// One evo a combine costs: a CostItem (its icon, the amount held against the amount needed; tapping it tells the
/// owner) that names the evo it costs.
/// </summary>
public class EvoCostItem : CostItem
{
    public ProtoCharacter ProtoCharacter
    {
        get
        {
            var resource = Data.Resource as BaseValue;
            return resource != null && resource.Proto != null ? RPGData.LoadedData.Characters.GetOrDefault(resource.Proto.Name) : null;
        }
    }
}
