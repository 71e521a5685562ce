using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// A player's hero collection: the heroes a profile has unlocked, or the local player's own.
/// </summary>
public class RPGCharacterCollection : ListDialog
{
    public class SetupState
    {
        public ExternalProfileData Profile;
        public string PlayerName;

        public static SetupState CreateWithProfileData(ExternalProfileData profile_, string playerName_)
        {
            return new SetupState { Profile = profile_, PlayerName = playerName_ };
        }
    }

    protected override void Fill(object state_)
    {
        var state = state_ as SetupState;
        if (state != null)
        {
            GuiHelper.SetText(TitleLabel, state.PlayerName);
            foreach (var character in state.Profile.UnlockedCharacters.Values)
                AddItem("Hero", ((ProtoCharacter)character.Proto).FriendlyName);
            return;
        }
        foreach (var character in EVVONEX.Hammer.Hammer.Sim.Player.RPGCharacters.Values)
        {
            var hero = character;
            AddItem("Hero", character.CurrentProto.FriendlyName, () => UIManager.Instance.PushDialog<RPGCharacterCard>(hero)).IsEnabled = character.Summoned;
        }
    }
}
