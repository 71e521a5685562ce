/*
 * Rolls a random table and runs child effects on the outcome. Execute evaluates @table and rolls
 * it with the context's random source and the evaluated extra attributes. It then binds the
 * results under the @var name and executes the children in that extended context.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "roll". Rolls a random table with the context's "rand" (with none, the
    /// potential results are listed) and runs the effects with the results under "var".
    /// </summary>
    [ProtoName("roll")]
    public class RollEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@table", Parse.As.Type)]
        public Expression Table;

        [ProtoSchema("@var", Parse.As.Type)]
        public string Var = "results";

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Table != null) serializer_.SerializeMember("Table", Table);
            if (Var != "results") serializer_.SerializeMember("Var", Var);
            if (Params != null) serializer_.SerializeMember("Params", Params);
            if (Effects != null) serializer_.SerializeMember("Effects", Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Table": Table = (Expression)value_; break;
                case "Var": Var = (string)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var results = Table.EvaluateAs<RandomItem>(context_).Roll(context_.ScriptGetAs<EVVONEX.Core.Random>("rand"), context_, null, Params.Evaluate(context_));
            // The children run immediately through ExecuteAll, rather than being queued as the UI
            // effects are. They see the results in the context that With returns.
            Effects.ExecuteAll(context_.With(Var, results));
        }
    }
}
