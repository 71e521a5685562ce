using System;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Core;

/// <summary>
/// Friends: each friend opens their profile; below them the player's summoned heroes, one of
/// which is chosen as the hero shown to friends.
/// </summary>
public class SocialDialog : ListDialog
{
    protected override string TitleKey { get { return "social"; } }

    public class SetupState
    {
        public RPGSim Sim;
        public SocialMediator SocialMed;
        public Action<RPGCharacterUIState> OnSharedHeroSelect;
    }

    protected override void Fill(object state_)
    {
        var state = (SetupState)state_;
        foreach (var friend in state.Sim.PlayerFriendList.Friends.Values)
        {
            var f = friend;
            AddItem("Friend" + f.BFID, f.Name, () => PlayerProfileDialog.ShowProfileForFriend(f));
        }
        foreach (var character in state.Sim.Player.RPGCharacters.Values)
        {
            if (!character.Summoned)
                continue;
            var c = character;
            AddItem("Hero" + c.Proto.ProtoID, c.CurrentProto.FriendlyName, () =>
                EVVONEX.Hammer.Hammer.UX.QueueUserCommand(new SetSocialHeroCommand(NamedValues.Create("rpg_char_id", c.Proto.ProtoID)), () =>
                {
                    if (state.OnSharedHeroSelect != null)
                        state.OnSharedHeroSelect(new RPGCharacterUIState(c, null));
                }));
        }
    }
}
