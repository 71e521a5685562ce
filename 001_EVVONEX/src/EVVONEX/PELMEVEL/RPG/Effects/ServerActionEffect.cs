/*
 * Sends a named action to the server side through the simulation. Execute evaluates the name and
 * every extra attribute, merges in the dictionary from @params, and publishes a ServerActionEvent
 * on the context's "sim".
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "server_action". Publishes a server action event on the context's "sim": the
    /// name, and the @params dictionary merged with the other attributes.
    /// </summary>
    [ProtoName("server_action")]
    public class ServerActionEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@name", Parse.As.Type)]
        public Expression Name;

        /// <summary>
        /// This is a whole dictionary given as one expression; its result is merged with the
        /// per-attribute values at execution.
        /// </summary>
        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExp;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Name != null) serializer_.SerializeMember("Name", Name);
            if (ParamsExp != null) serializer_.SerializeMember("ParamsExp", ParamsExp);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Name": Name = (Expression)value_; break;
                case "ParamsExp": ParamsExp = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The context must hold an RPGSim under "sim"; it is the only channel this effect
            // uses.
            var sim = context_.ScriptGetAs<RPGSim>("sim");
            // Params are evaluated first, and Merge then receives ParamsExp unevaluated, together
            // with the context.
            sim.Publish(new ServerActionEvent(Name.EvaluateAs<string>(context_), Params.Evaluate(context_).Merge(ParamsExp, context_)));
        }
    }
}
