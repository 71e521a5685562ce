/*
 * Implements the show_daily_rewards effect. It resolves a player, opens the daily reward dialog
 * for that player and gives the dialog two callbacks. One sends the claim_daily_reward command
 * through the UX user command path, and the other queues the nested effects. Serialization writes
 * only non-null members and forwards unknown names to the Effect base.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("show_daily_rewards")]
    public class DailyRewardEffect : Effect, IBFSerializable
    {
        [ProtoSchema(".*",        Parse.As.Type)] public List<Effect>  Effects;
        [ProtoSchema("@player",   Parse.As.Type)] public Expression    Player;


        [BFScriptHide]
        public byte VERSION => 0;

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if(Effects != null) serializer_.SerializeMember("Effects", Effects);
            if(Player != null)  serializer_.SerializeMember("Player",  Player);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch(member_)
            {
                case "Effects":     Effects = (List<Effect>) value_; break;
                case "Player":      Player  = (Expression) value_;   break;
                default:            base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // Resolves the player through EvaluateOrGet, using the Player expression and the
            // "player" key.
            var player = Player.EvaluateOrGet<Player>(context_, "player");

            // Execute returns as soon as the dialog is pushed, so the claim command and the nested
            // effects run only when the dialog invokes these callbacks.
            UIManager.Instance.PushDialog<DailyRewardDialog>(
                DailyRewardDialog.BuildForPlayer(player, () =>
                {
                    Hammer.Hammer.UX.ProcessUserCommand(new NamedCommand("claim_daily_reward"));
                }, () =>
                {
                    // The nested effects are queued with the same context this effect received, so
                    // their lookups see the same keys.
                    Effects.QueueAll(context_);
                }));
        }
    }

}
