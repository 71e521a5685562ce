/*
 * Shows one cost line: a resource icon and a held/required label that turns green or red and can
 * desaturate the icon. Setup binds to the resource's OnChange so the label redraws when the held
 * amount changes, and OnDestroy removes that handler and cancels any pending icon load.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using UnityEngine;

public class CostItem : MonoBehaviour
{
    public dfTextureSprite Icon;
    public dfLabel Label;
    public DialogBase Dialog;
    public Cost.Data Data;
    public Action<CostItem> ClickAction;
    public Material DefaultMaterial;
    public Material DesaturatedMaterial;
    private IBindable _bindable;
    private bool _grayOutIcon;

    /// <summary>
    /// Can be called again on the same component: the previous resource's handler is removed before
    /// the new one is added, so updates do not stack. The icon is only loaded when a dialog is
    /// given and the resource is a BaseValue with a proto.
    /// </summary>
    public void Setup(DialogBase dialog_, Cost.Data data_, Action<CostItem> onClick_ = null, bool grayOutIcon = true)
    {
        this.Dialog = dialog_;
        this.Data = data_;
        this.ClickAction = onClick_;
        this._grayOutIcon = grayOutIcon;
        if (this.Icon != null)
        {
            BaseValue resource = this.Data.Resource as BaseValue;
            if (this.Dialog != null && resource != null && resource.Proto != null)
            {
                string icon = resource.Proto.Icon;
                GuiHelper.LoadTexture(this.Icon, icon);
            }
        }
        this.UpdateText();
        if (this._bindable != null)
            this._bindable.OnChange -= this.UpdateText;
        this._bindable = this.Data.Resource as IBindable;
        if (this._bindable == null)
            return;
        this._bindable.OnChange += this.UpdateText;
    }

    private void UpdateText()
    {
        if (this.Label == null)
            return;
        if (this.Data.Resource != null && this.Data.Amount != null)
        {
            int held;
            EVVONEX.Core.BFScript.Extensions.TryCastToType<int>(this.Data.Resource.Get(), out held);
            int required;
            EVVONEX.Core.BFScript.Extensions.TryCastToType<int>(this.Data.Amount, out required);
            // Example: holding 3 of a required 5 gives a red label and, when graying is enabled,
            // the desaturated material.
            bool affordable = held >= required;
            GuiHelper.SetText(this.Label, RPGData.LocStringFormat("ratio", held, required));
            GuiHelper.SetColor(this.Label, affordable ? Color.green : Color.red);
            if (this.Icon == null || !this._grayOutIcon)
                return;
            this.Icon.Material = affordable ? this.DefaultMaterial : this.DesaturatedMaterial;
        }
        else
            GuiHelper.SetText(this.Label, string.Empty);
    }

    /// <summary>
    /// Same comparison as UpdateText, but false when the resource or amount is missing.
    /// </summary>
    public bool CanAfford()
    {
        if (this.Data.Resource != null && this.Data.Amount != null)
        {
            int held;
            EVVONEX.Core.BFScript.Extensions.TryCastToType<int>(this.Data.Resource.Get(), out held);
            int required;
            EVVONEX.Core.BFScript.Extensions.TryCastToType<int>(this.Data.Amount, out required);
            return held >= required;
        }
        return false;
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        // && binds tighter than ||, so a missing dialog never blocks the click; only a dialog with
        // input disabled or a missing ClickAction does.
        if (this.Dialog != null && !this.Dialog.InputEnabled || this.ClickAction == null)
            return;
        this.ClickAction(this);
    }

    private void OnDestroy()
    {
        if (this._bindable != null)
            this._bindable.OnChange -= this.UpdateText;
        GuiHelper.CancelTextureLoad(this.Icon);
    }
}
