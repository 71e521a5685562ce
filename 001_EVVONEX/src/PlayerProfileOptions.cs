/// <summary>
/// The options tab of the local player's profile; its controls come with the page.
/// </summary>
public class PlayerProfileOptions : PlayerProfileTabContentContainer
{
}
