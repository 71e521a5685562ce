/// <summary>
/// The slots screen, opened from the town; it brings its content with it.
/// </summary>
public class SlotsDialog : ListDialog
{
    protected override string TitleKey { get { return "slots"; } }

    protected override void Fill(object state_)
    {
    }
}
