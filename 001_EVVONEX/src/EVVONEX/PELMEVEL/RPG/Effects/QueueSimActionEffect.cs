/*
 * Builds a named command from evaluated expressions and queues it on the simulation stored in the
 * context under "sim". The time comes from At and is raised to sim.Now if it is earlier, so a
 * command is never queued for a past moment. The parameters are built in two steps: first the
 * per-key Params expressions, then that result merged with the dictionary that ParamsExpression
 * evaluates to. Serialize writes only members that are not null, and Deserialize reads them back
 * by the same names, sending any other name to the base class.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using System;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("queue_sim_action")]
    public class QueueSimActionEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// This is evaluated to a string and becomes the command's name.
        /// </summary>
        [ProtoSchema("@name", Parse.As.Type)]
        public Expression Name;

        /// <summary>
        /// This is evaluated to a DateTime and becomes the command's Time after clamping.
        /// </summary>
        [ProtoSchema("@at", Parse.As.Type)]
        public Expression At;

        /// <summary>
        /// This is evaluated to one Dictionary&lt;string, object&gt; and merged onto the evaluated
        /// Params.
        /// </summary>
        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExpression;


        /// <summary>
        /// These per-key expressions are each evaluated before the merge with ParamsExpression's
        /// result.
        /// </summary>
        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<String, Expression> Params;

        [BFScriptHide]
        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        [BFScriptHide]
        public Byte VERSION // current version of this kind of object
        {
            get { return 0; }
        }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            if (Name != null) serializer_.SerializeMember("Name", Name, null, false);
            if (At != null) serializer_.SerializeMember("At", At, null, false);
            if (ParamsExpression != null) serializer_.SerializeMember("ParamsExpression", ParamsExpression, null, false);
            // A null member is left out, so it stays null after a load.
            if (Params != null) serializer_.SerializeMember("Params", Params, null, false);
        }

        public void Deserialize(Byte version_, String member_, object value_)
        {
            switch (member_)
            {
                case "Name":
                    Name = (Expression)value_;
                    break;
                case "At":
                    At = (Expression)value_;
                    break;
                case "ParamsExpression":
                    ParamsExpression = (Expression)value_;
                    break;
                case "Params":
                    Params = (Dictionary<String, Expression>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;                
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var sim = context_.ScriptGetAs<Sim.Simulation>("sim");
            // This fails with a plain message when the context has no simulation, before any
            // expression is evaluated.
            if (sim == null) { throw new InvalidOperationException("sim == null"); }

            var at = At.EvaluateAs<DateTime>(context_);

            // For example, if At gives 09:00 and sim.Now is 10:00, then at becomes 10:00, while
            // 11:00 would be kept as it is.
            if (at < sim.Now)
            {
                at = sim.Now;
            }

            var name = Name.EvaluateAs<string>(context_);
            // If both sources share a key, the Merge implementation decides which value is kept.
            var evaluatedParams = Params.Evaluate(context_).Merge(ParamsExpression.EvaluateAs<Dictionary<string, object>>(context_));
            var namedCommand = new EVVONEX.PELMEVEL.RPG.NamedCommand(name, evaluatedParams)
            {
                Time = at
            };

            // The command is handed to the simulation's queue with its clamped Time and is not run
            // here.
            sim.QueueCommand(namedCommand);
        }
    }
}
