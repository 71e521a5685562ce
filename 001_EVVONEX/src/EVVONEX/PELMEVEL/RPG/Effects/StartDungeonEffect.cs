using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "start_dungeon". Starts a dungeon run (the context's "dungeon" when none is
    /// given) and enters its first room; a dungeon's proto is handed to the context's
    /// "dungeon_handler", which generates it and runs it in a sim of its own, with the effect's
    /// other attributes as the run's params.
    /// </summary>
    [ProtoName("start_dungeon")]
    public class StartDungeonEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        public const string HandlerKey = "dungeon_handler";

        [ProtoSchema("@dungeon", Parse.As.Type)]
        public Expression Dungeon;

        [ProtoSchema("@*", Parse.As.Type)]
        public System.Collections.Generic.Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Dungeon != null) serializer_.SerializeMember("Dungeon", Dungeon);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Dungeon": Dungeon = (Expression)value_; break;
                case "Params": Params = (System.Collections.Generic.Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var proto = Dungeon.EvaluateAs<ProtoDungeon>(context_);
            if (proto != null)
            {
                context_.ScriptGetAs<Handler>(HandlerKey).StartDungeon(proto, Params.Evaluate(context_));
                return;
            }
            var dungeon = Dungeon.EvaluateAs<Dungeon>(context_) ?? context_.ScriptGetAs<Dungeon>("dungeon");
            dungeon.Start();
            dungeon.Advance();
        }

        /// <summary>What runs a dungeon from its proto: the UX, which shows the run.</summary>
        public interface Handler
        {
            void StartDungeon(ProtoDungeon proto_, System.Collections.Generic.Dictionary<string, object> params_);
        }
    }
}
