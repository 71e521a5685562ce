using EVVONEX.Core.BFScript;
using EVVONEX.Guilds;
using EVVONEX.PELMEVEL.Mail;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// The mailbox: how many messages are unread, then the player's messages from the server, each
/// formatted for the screen (sender, subject, body); a tap on one processes it (its gifts are
/// claimed) through RPGUX.ProcessMail, and the box is read again once the server has it; the town's unread count follows.
/// A guild invite's tap accepts it (GuildManager.AcceptGuildInvite) and opens the joined guild.
/// </summary>
public class MailDialog : ListDialog
{
    protected override string TitleKey { get { return "mail"; } }

    protected override void Fill(object state_)
    {
        AddItem("Unread", RPGData.LocStringFormat("mail_unread", EVVONEX.Hammer.Hammer.Session.CachedUnreadMailCount));
        Refresh();
    }

    private void Refresh()
    {
        var session = EVVONEX.Hammer.Hammer.Session;
        var ux = EVVONEX.Hammer.Hammer.UX;
        session.RequestInbox(messages_ =>
        {
            if (this == null) return;
            ClearItems();
            var unread = AddItem("Unread", RPGData.LocStringFormat("mail_unread", session.CachedUnreadMailCount));
            if (messages_.Count == 0)
                AddItem("Empty", RPGData.LocString("mail_empty"));
            messages_.Sort((a_, b_) => a_.CompareTo(b_));
            foreach (var message in messages_)
            {
                var mail = message;
                mail.Format(ux.Context);
                var text = mail.From.User + ": " + mail.Subject + (string.IsNullOrEmpty(mail.Body) ? "" : " - " + mail.Body);
                var row = AddItem("Mail_" + mail.ID, text, () =>
                {
                    if (mail.Type == MailMessage.GuildInviteType)
                    {
                        AcceptGuildInvite(mail);
                        return;
                    }
                    ux.ProcessMail(mail);
                    ux.Manager.QueueAction(Refresh);
                });
                row.IsEnabled = mail.ShouldProcess(ux.Context);
            }
            session.GetInboxUnreadSize(() =>
            {
                if (unread != null) unread.Text = RPGData.LocStringFormat("mail_unread", session.CachedUnreadMailCount);
                var town = UIManager.Instance.GetTopDialog<TownDialogAlt>();
                if (town != null) town.RefreshUnreadMessageToaster();
            });
        }, error_ => UnityEngine.Debug.LogWarning("MailDialog: " + error_));
    }

    /// <summary>A guild invite is accepted through the guild manager: the player joins, the invite is processed and the guild opens.</summary>
    private void AcceptGuildInvite(MailMessage mail_)
    {
        GuildDialog.ShowGuildConnectingPopUp();
        GuildManager.Instance.AcceptGuildInvite(mail_, () =>
        {
            GuildDialog.HideGuildConnectingPopUp();
            EVVONEX.Hammer.Hammer.UX.ProcessMail(mail_);
            EVVONEX.Hammer.Hammer.UX.Manager.QueueAction(Refresh);
            var guild = new GuildData(GuildManager.Instance.Guild.ExternalValues);
            EVVONEX.Stats.StatsTracking.LogGuildJoin(guild.GuildId);
            UIManager.Instance.PushDialog<GuildDialog>(new GuildDialog.SetupState(guild));
        }, error_ =>
        {
            GuildDialog.HideGuildConnectingPopUp();
            GuildUXUtil.MessageBoxForError("guild_join", error_);
        });
    }
}
