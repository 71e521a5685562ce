/*
 * Creates a copy of a sim object by instantiating the source's proto again with a merged parameter
 * set, then runs nested effects against the copy. Parameters start from the source's own params
 * and are overlaid with the evaluated "@*" attributes. The parent is the evaluated "@parent", or
 * else the source's parent, and the copy lives in the same sim as the source. Serialize and
 * Deserialize share the member names Source, Parent, Params and Effects.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "clone". Makes a new sim object of the same proto and params as a source
    /// object, under a parent (the source's parent when none is given); the other attributes are
    /// added to the params. The effects run with the new object under "clone".
    /// </summary>
    [ProtoName("clone")]
    public class CloneEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@source", Parse.As.Type)]
        public Expression Source;

        [ProtoSchema("@parent", Parse.As.Type)]
        public Expression Parent;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Source != null) serializer_.SerializeMember("Source", Source);
            if (Parent != null) serializer_.SerializeMember("Parent", Parent);
            if (Params != null) serializer_.SerializeMember("Params", Params);
            if (Effects != null) serializer_.SerializeMember("Effects", Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Source": Source = (Expression)value_; break;
                case "Parent": Parent = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var source = Source.EvaluateAs<SimObject>(context_);
            // A new dictionary is built so that later writes never touch the source's params; a
            // source without params starts from an empty one.
            var cloneParams = new Dictionary<string, object>(source.Params ?? new Dictionary<string, object>());
            if (Params != null)
            {
                // Explicit attributes override inherited keys: source params {hp: 10, tier: 2}
                // with "@tier" evaluating to 3 give {hp: 10, tier: 3}.
                foreach (var param in Params) cloneParams[param.Key] = param.Value.Evaluate(context_);
            }
            var clone = source.Proto.Instantiate(Parent.EvaluateAs<SimObject>(context_) ?? source.Parent, source.Sim, cloneParams);
            // The nested effects run with "clone" bound to the newly instantiated object.
            Effects.ExecuteAll(context_.With("clone", clone));
        }
    }
}
