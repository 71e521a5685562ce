/*
 * Defines two PvP effects parsed from proto data. PVPChooseEffect holds player, opponents and
 * round expressions plus nested effects, and the code here handles only their serialization.
 * PVPResultsEffect evaluates the dungeon, loot list and trophy change from the script context. It
 * then registers a callback-driven wait task with the context's task manager and pushes a results
 * dialog that receives that task, and the task's completion pops the dialog. Both effects write
 * only non-null members and forward unknown member names to the Effect base.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RPG.Effects;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("pvp_choose")]
    public class PVPChooseEffect : Effect, IBFSerializable
    {
        [ProtoSchema("player",    Parse.As.Type)]   public Expression    Player;
        [ProtoSchema("opponents", Parse.As.Type)]   public Expression    Opponents;
        [ProtoSchema("round",     Parse.As.Type)]   public Expression    Round;
        /// <summary>
        /// The ".*" schema gathers the nested effect elements into this list.
        /// </summary>
        [ProtoSchema(".*",        Parse.As.Type)]   public List<Effect>  Effects;
        

        [BFScriptHide]
        public byte VERSION => 0;

        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Base members are written first, and Deserialize sends unclaimed names back to the
            // same base.
            base.Serialize(serializer_);
            if(Player != null)      serializer_.SerializeMember("Player", Player);
            if(Opponents != null)   serializer_.SerializeMember("Opponents", Opponents);
            if(Round != null)       serializer_.SerializeMember("Round", Round);
            if(Effects != null)     serializer_.SerializeMember("Effects", Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch(member_)
            {
                case "Player":      Player      = (Expression) value_; break;
                case "Opponents":   Opponents   = (Expression) value_; break;
                case "Round":       Round       = (Expression) value_; break;
                case "Effects":     Effects     = (List<Effect>) value_; break;
                default:            base.Deserialize(version_, member_, value_); break;
            }
        }
    }

    /// <summary>
    /// Shows the PvP results dialog and keeps the task queue blocked until the dialog completes the
    /// wait task, which then closes the dialog.
    /// </summary>
    [ProtoName("pvp_results")]
    public class PVPResultsEffect : Effect, IBFSerializable
    {
        [ProtoSchema("pvp_loot",       Parse.As.Type)] public Expression    PVPLoot;
        [ProtoSchema("rank_up_loot",   Parse.As.Type)] public Expression    RankUpLoot;
        [ProtoSchema("dungeon",        Parse.As.Type)] public Expression    Dungeon;
        [ProtoSchema("delta_trophies", Parse.As.Type)] public Expression    DeltaTrophies;
        

        [BFScriptHide]
        public byte VERSION => 0;

        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Base members are written first, matching the base fallback in Deserialize.
            base.Serialize(serializer_);
            if(PVPLoot != null)          serializer_.SerializeMember("PVPLoot", PVPLoot);
            if(RankUpLoot != null)       serializer_.SerializeMember("RankUpLoot", RankUpLoot);
            if(Dungeon != null)          serializer_.SerializeMember("Dungeon", Dungeon);
            if(DeltaTrophies != null)    serializer_.SerializeMember("DeltaTrophies", DeltaTrophies);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch(member_)
            {
                case "PVPLoot":         PVPLoot         = (Expression) value_; break;
                case "RankUpLoot":      RankUpLoot      = (Expression) value_; break;
                case "Dungeon":         Dungeon         = (Expression) value_; break;
                case "DeltaTrophies":   DeltaTrophies   = (Expression) value_; break;
                default:                base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // Dungeon and PVPLoot are evaluated without a fallback value.
            var playerDungeon = Dungeon.EvaluateAs<Dungeon>(context_);
            // Each loot entry stays a plain dictionary as evaluated, and it is handed to the
            // dialog unchanged.
            var loot          = PVPLoot.EvaluateAsArray<Dictionary<string, object>>(context_);            
            // 0 is passed as the default for the trophy change.
            var deltaTrophies = DeltaTrophies.EvaluateAs<int>(context_, 0);

            // The task manager is looked up in the script context under "task_manager".
            var taskManager = context_.ScriptGetOrDefault<ITaskManager>("task_manager");
            WaitTask task = WaitTask.Get(this);
            // WaitForCallback is set before Add, so the task is already waiting on a callback when
            // the manager first sees it.
            task.WaitForCallback = true;
            // The task is added before the dialog is pushed, so the queue is held from the moment
            // the dialog appears.
            taskManager.Add(task);
            // The dialog receives this same task instance so it can complete it.
            var setup = new PVPResultsDialog.SetupState
            {
                loot                = loot,
                task                = task,
                dungeon             = playerDungeon,
                deltaTrophies       = deltaTrophies,
            };
            // OnComplete is assigned after the push because its handler needs the dialog reference
            // returned here.
            var dialog = UIManager.Instance.PushDialog<PVPResultsDialog>(setup);
            // Released (the results' last tap, or the dialog closed otherwise), the task closes the dialog.
            task.OnComplete = () => UIManager.Instance.PopDialog(dialog);
        }
    }
}
