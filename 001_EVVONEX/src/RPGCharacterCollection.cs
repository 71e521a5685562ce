/*
 * Lists heroes in a list dialog. Given a SetupState, it shows another player's unlocked heroes,
 * under their name and with no actions. Without one, it shows the local player's heroes, each
 * opening its hero card. An aether conversion row is added when the data defines that command.
 */
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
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
        // Any other state, including null, takes the local-player path.
        var state = state_ as SetupState;
        if (state != null)
        {
            GuiHelper.SetText(TitleLabel, state.PlayerName);
            // Profile is read without a null check, so a SetupState must carry one.
            foreach (var character in state.Profile.UnlockedCharacters.Values)
                AddItem("Hero", ((ProtoCharacter)character.Proto).FriendlyName);
            return;
        }
        GuiHelper.SetText(TitleLabel, RPGData.LocString("collection"));
        foreach (var character in EVVONEX.Hammer.Hammer.Sim.Player.RPGCharacters.Values)
        {
            // The copy gives each row's callback its own hero.
            var hero = character;
            // Pushes an RPGCharacterCard with the hero passed as the "hero" parameter. Rows for
            // heroes not Summoned are disabled.
            AddItem("Hero", character.CurrentProto.FriendlyName, () => UIManager.Instance.PushDialog<RPGCharacterCard>(new ScriptSetupState { Params = NamedValues.Create("hero", hero) })).IsEnabled = character.Summoned;
        }
        // The aether row appears only when "aether_conversion" is among the loaded sim commands.
        var convert = RPGData.LoadedData.RPGSimCommands.GetOrDefault("aether_conversion");
        if (convert != null)
            AddItem("AetherButton", RPGData.LocString("aether_conversion_title"), () => PushAetherConversion(convert));
    }

    /// <summary>
    /// The heroes' excess tier points (the data's "excess_tier_points": by hero, points and aether); OK converts them
    /// all through the data's command.
    /// </summary>
    void PushAetherConversion(ProtoCommand convert_)
    {
        // Declared before the push so the callbacks capture the variable, which holds the dialog
        // by the time they run.
        AetherConversionDialog dialog = null;
        dialog = UIManager.Instance.PushDialog<AetherConversionDialog>(new AetherConversionDialog.SetupState
        {
            ExcessTierPoints = EVVONEX.Hammer.Hammer.Sim.ScriptInvoke<Dictionary<int, int[]>>("excess_tier_points"),
            OkCallback = () => EVVONEX.Hammer.Hammer.UX.QueueUserCommand(convert_, null, () => UIManager.Instance.PopDialog(dialog)),
            CloseCallback = () => UIManager.Instance.PopDialog(dialog),
        });
    }
}
