using System;
using UnityEngine;

/// <summary>
/// A plain screen: a title, a list of entries (each a button running its action) and a close
/// button; the hardware back button closes it too. The screens built on it fill the list in Fill.
/// </summary>
public abstract class ListDialog : DialogBase
{
    public dfLabel TitleLabel;
    public dfScrollPanel ItemsPanel;
    public dfButton CloseButton;

    protected Action OnClosed;

    /// <summary>The key of the title's string, shown before the list is filled; null leaves the title to Fill.</summary>
    protected virtual string TitleKey { get { return null; } }

    public override void Setup(object state_, Action callback_ = null)
    {
        if (TitleKey != null)
            GuiHelper.SetText(TitleLabel, EVVONEX.PELMEVEL.RPG.RPGData.LocString(TitleKey));
        Fill(state_);
        base.Setup(state_, callback_);
    }

    protected abstract void Fill(object state_);

    /// <summary>
    /// Adds an entry; a null action makes a plain line.
    /// </summary>
    protected dfButton AddItem(string name_, string text_, Action onClick_ = null)
    {
        if (!ItemsPanel.AutoLayout)
        {
            ItemsPanel.FlowDirection = dfScrollPanel.LayoutDirection.Vertical;
            ItemsPanel.AutoLayout = true;
        }
        var item = ItemsPanel.AddControl<dfButton>();
        item.name = name_;
        item.Text = text_;
        item.Size = new Vector2(ItemsPanel.Width, 40f);
        item.IsEnabled = onClick_ != null;
        if (onClick_ != null)
        {
            item.Click += (control_, args_) =>
            {
                if (!InputEnabled || !item.IsEnabled)
                    return;
                args_.Use();
                onClick_();
            };
        }
        return item;
    }

    protected void ClearItems()
    {
        foreach (var item in ItemsPanel.Controls.ToArray())
        {
            ItemsPanel.RemoveControl(item);
            Destroy(item.gameObject);
        }
    }

    public void Close()
    {
        UIManager.Instance.PopDialog(this);
        if (OnClosed != null)
            OnClosed();
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if (InputEnabled && args_.Source == CloseButton)
        {
            args_.Use();
            Close();
        }
    }

    public override bool OnHardwareBackButtonClicked()
    {
        Close();
        return true;
    }
}
