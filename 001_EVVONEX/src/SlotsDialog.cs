/// <summary>
/// The slots screen, opened from the town; it brings its content with it.
/// </summary>
public class SlotsDialog : ListDialog
{
    protected override void Fill(object state_)
    {
    }
}
