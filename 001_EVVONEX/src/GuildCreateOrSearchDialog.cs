/*
 * Entry screen for players not in a guild. It sets its localized labels, and each button either
 * closes the dialog or pushes the guild create or guild search dialog on top of it. The pending
 * label is always hidden when the dialog is shown. Clicks are ignored while input is disabled, and
 * the hardware back button closes the dialog.
 */
using UnityEngine;

using EVVONEX.PELMEVEL.RPG;

public class GuildCreateOrSearchDialog : DialogBase
{
    [Header("Labels")]
    public dfLabel RibbonLabel;
    public dfLabel TitleLabel;
    public dfLabel MessageLabel;
    public dfLabel SearchLabel;
    public dfLabel CreateLabel;
    public dfLabel PendingLabel;

    [Header("Buttons")]
    public dfButton CloseButton;
    public dfButton SearchButton;
    public dfButton CreateButton;

    public override void Show()
    {
        base.Show();
        
        GuiHelper.SetText(RibbonLabel, RPGData.LocString("guilds"));
        GuiHelper.SetText(TitleLabel, RPGData.LocString("guild_not_in"));
        GuiHelper.SetText(MessageLabel, RPGData.LocString("guild_not_in_message"));
        GuiHelper.SetText(CreateLabel, RPGData.LocString("guild_create"));
        GuiHelper.SetText(SearchLabel, RPGData.LocString("guild_search"));

        GuiHelper.SetActive(PendingLabel, false);
    }

    public override bool OnHardwareBackButtonClicked()
	{
		Close();
		return true;
	}

    public void OnClick(dfControl control, dfMouseEventArgs args)
    {
        if(!InputEnabled)
        {
            return;
        }

        if(args.Source == CloseButton)
        {
            Close();
        }
        else if(args.Source == CreateButton)
        {
            UIManager.Instance.PushDialog<GuildCreateDialog>();
        }
        else if(args.Source == SearchButton)
        {
            UIManager.Instance.PushDialog<GuildSearchDialog>();
        }
    }

    private void Close()
    {
        UIManager.Instance.PopDialog(this);
    }
}
