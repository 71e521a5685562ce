/// <summary>
/// How a hero card reacts to taps in a team picker; the profile cards only select.
/// </summary>
public static class RPGTeamSelector
{
    public enum Mode { Select }
}
