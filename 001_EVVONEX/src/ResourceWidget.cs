using UnityEngine;
using EVVONEX.Core.Values;

/// <summary>
/// One resource the player holds: its icon, name and amount, kept up to date.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class ResourceWidget : MonoBehaviour
{
    public dfSprite Icon;
    public dfLabel NameLabel;
    public dfLabel AmountLabel;

    public IBindable Resource { get; private set; }

    public void SetResource(IBindable resource_)
    {
        Resource = resource_;
        GuiHelper.BindText(AmountLabel, resource_);
        var value = resource_ as BaseValue;
        if (value != null && value.Proto != null)
        {
            GuiHelper.SetSprite(Icon, value.Proto.Icon);
            GuiHelper.SetText(NameLabel, value.Proto.FriendlyName);
        }
    }
}
