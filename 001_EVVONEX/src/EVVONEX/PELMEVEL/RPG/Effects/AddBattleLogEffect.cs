/*
 * Appends one BattleResult to the running sim's BattleLog when the effect executes, evaluating its
 * Dungeon, Won and Replay expressions in the effect's context, and saves or restores only the
 * expressions that are set.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "add_battle_log". Adds the outcome of a dungeon run (the context's "dungeon"
    /// when none is given) to the battle log of the context's "sim".
    /// </summary>
    [ProtoName("add_battle_log")]
    public class AddBattleLogEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@dungeon", Parse.As.Type)]
        public Expression Dungeon;

        [ProtoSchema("@won", Parse.As.Type)]
        public Expression Won;

        [ProtoSchema("@replay", Parse.As.Type)]
        public Expression Replay;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        /// <summary>
        /// Base members are written first; unset expressions are skipped, so they stay null after
        /// loading.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Dungeon != null) serializer_.SerializeMember("Dungeon", Dungeon);
            if (Won != null) serializer_.SerializeMember("Won", Won);
            if (Replay != null) serializer_.SerializeMember("Replay", Replay);
        }

        /// <summary>
        /// Unknown member names are handed to the base effect; each known one must hold an
        /// Expression.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Dungeon": Dungeon = (Expression)value_; break;
                case "Won": Won = (Expression)value_; break;
                case "Replay": Replay = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            // The base effect runs before the log entry is added.
            base.Execute(context_);

            var sim = context_.ScriptGetAs<RPGSim>("sim");
            // The context's dungeon is used when the Dungeon expression yields null; some dungeon
            // must be found, because its ProtoDungeon is read below and a null one throws
            // NullReferenceException.
            var dungeon = Dungeon.EvaluateAs<Dungeon>(context_) ?? context_.ScriptGetAs<Dungeon>("dungeon");
            // The entry goes at the end of BattleLog, so the log keeps the order in which the
            // effects ran.
            sim.BattleLog.AddLast(new RPGSim.BattleResult
            {
                Time = sim.Now,
                DungeonName = dungeon.ProtoDungeon.Name,
                Won = Won.EvaluateAs<bool>(context_),
                Stats = new RPGSim.BattleResult.DungeonStats(dungeon),
                Replay = Replay.EvaluateAs<RPGSim.ReplayData>(context_)
            });
        }
    }
}
