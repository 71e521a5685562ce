using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Session;

/// <summary>The social screens' view of the player's friends, invites and ignore list.</summary>
public class SocialMediator : UIFriendResolver
{
    public PlayerIgnoreList IgnoreList { get; private set; }

    public SocialMediator(Player player, PlayerFriendList friendList, PlayerIgnoreList ignoreList, RPGSession session)
        : base(player, friendList, session)
    {
        IgnoreList = ignoreList;
    }
}
