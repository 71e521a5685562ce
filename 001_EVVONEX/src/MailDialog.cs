/// <summary>
/// The mailbox: how many messages are unread, read again from the server when it opens.
/// </summary>
public class MailDialog : ListDialog
{
    protected override string TitleKey { get { return "mail"; } }

    protected override void Fill(object state_)
    {
        var session = EVVONEX.Hammer.Hammer.Session;
        var unread = AddItem("Unread", session.CachedUnreadMailCount.ToString());
        session.GetInboxUnreadSize(() => unread.Text = session.CachedUnreadMailCount.ToString());
    }
}
