/*
 * Marks one consumable slot of a dungeon as used when the effect runs. The dungeon comes from the
 * "@dungeon" expression, or from the context's "dungeon" entry when that gives null, and the slot
 * number comes from "@index". Serialize writes only the members that are set, and Deserialize
 * reads them back by the same names, so the two sets of strings must stay in step.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "add_used_consumable". Marks a consumable slot of a dungeon run (the context's
    /// "dungeon" when none is given) as used.
    /// </summary>
    [ProtoName("add_used_consumable")]
    public class AddUsedConsumableEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@dungeon", Parse.As.Type)]
        public Expression Dungeon;

        [ProtoSchema("@index", Parse.As.Type)]
        public Expression Index;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Dungeon != null) serializer_.SerializeMember("Dungeon", Dungeon);
            if (Index != null) serializer_.SerializeMember("Index", Index);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Dungeon": Dungeon = (Expression)value_; break;
                case "Index": Index = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The ?? fallback means an explicit dungeon always wins over the one stored in the
            // context.
            var dungeon = Dungeon.EvaluateAs<Dungeon>(context_) ?? context_.ScriptGetAs<Dungeon>("dungeon");
            dungeon.SetConsumableUsed(Index.EvaluateAs<int>(context_));
        }
    }
}
