/*
 * Searches guilds by the typed name and lists each result as a button. _results links each result
 * button to its guild id, so a click on a result opens that guild through GuildDialog. The
 * connecting popup covers the request and is hidden on both success and error.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Guilds;
using UnityEngine;

/// <summary>Finds guilds by name; a found guild opens in the guild dialog, where the player may join it.</summary>
public class GuildSearchDialog : DialogBase
{
    public dfTextbox SearchBox;
    public dfButton SearchButton;
    public dfButton CloseButton;
    public BFScrollPanel ResultsPanel;
    public GameObject ResultPrefab;

    /// <summary>
    /// Filled only by the result callback and cleared on each successful search, so buttons from an
    /// earlier search no longer resolve.
    /// </summary>
    private readonly Dictionary<dfControl, long> _results = new Dictionary<dfControl, long>();

    public override bool OnHardwareBackButtonClicked()
    {
        UIManager.Instance.PopDialog(this);
        return true;
    }

    public new void OnClick(dfControl control, dfMouseEventArgs args)
    {
        // All clicks are dropped while the dialog's input is disabled.
        if (!InputEnabled) return;
        long guildId;
        if (args.Source == CloseButton)
        {
            UIManager.Instance.PopDialog(this);
        }
        else if (args.Source == SearchButton)
        {
            // Leading and trailing spaces are removed before the name is sent as the "name" search
            // field.
            Search(SearchBox.Text.Trim());
        }
        else if (args.Source != null && _results.TryGetValue(args.Source, out guildId))
        {
            GuildDialog.InspectGuild(guildId);
        }
    }

    private void Search(string name_)
    {
        GuildDialog.ShowGuildConnectingPopUp();
        GuildManager.Instance.Search(new Dictionary<string, string> { { "name", name_ } }, guilds =>
        {
            GuildDialog.HideGuildConnectingPopUp();
            // On error this clearing is skipped, so the previous results stay listed and
            // clickable.
            _results.Clear();
            ResultsPanel.Clear();
            ResultsPanel.Init(ResultPrefab, guilds, (row, guild) =>
            {
                var button = row.GetComponent<dfButton>();
                button.Text = guild.GetDisplayName();
                _results[button] = guild.GuildId;
            });
        }, error =>
        {
            GuildDialog.HideGuildConnectingPopUp();
            GuildUXUtil.MessageBoxForError("guild_search", error);
        });
    }
}
