/*
 * Publishes a ServerTransactionEvent on the RPGSim taken from the context under "sim", using the
 * Params and ParamsExp members inherited from SimActionEffect. The evaluated parameters are
 * merged, their "name" entry is removed to become the event name, and the rest go into the event
 * along with this effect's ID.
 */
using System;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.BFScript;
using EVVONEX.Core;
using EVVONEX.Core.Events;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("server_transaction")]
    public class ServerTransactionEffect : SimActionEffect, IBFSerializable, IBFSerializablePackageID
    {
        [BFScriptHide]
        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        [BFScriptHide]
        public Byte VERSION //  current version of this kind of object
        {
            get { return 0; }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);
            var sim = context_.ScriptGetAs<RPGSim>("sim");
            var evaluatedParams = Params.Evaluate(context_).Merge(ParamsExp, context_);
            // Arguments are evaluated left to right, so "name" has already been removed from the
            // dictionary passed as the third argument.
            sim.Publish(new ServerTransactionEvent(
                evaluatedParams.RemoveOrDefaultAs<string>("name"),
                ID,
                evaluatedParams));
        }
    }
}
