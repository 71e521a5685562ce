using System;
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "perform_action". Has a Handler (the simulation or a sim object) perform an
    /// action, given by name or as a ProtoAction, with the given parameters: now, or, with "at"
    /// or "in", through a QueuedActionCommand the handler keeps until it runs.
    /// </summary>
    [ProtoName("perform_action")]
    public class PerformActionEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// The context key consulted when no target is given; "sim" comes after it.
        /// </summary>
        public const string HandlerName = "action_handler";

        [ProtoSchema("@target", Parse.As.Type)]
        public Expression Target;

        [ProtoSchema("@action", Parse.As.Type)]
        public Expression Action;

        [ProtoSchema("@at", Parse.As.Type)]
        public Expression At;

        [ProtoSchema("@in", Parse.As.Type)]
        public Expression In;

        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExpression;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Target != null) serializer_.SerializeMember("Target", Target);
            if (Action != null) serializer_.SerializeMember("Action", Action);
            if (At != null) serializer_.SerializeMember("At", At);
            if (In != null) serializer_.SerializeMember("In", In);
            if (ParamsExpression != null) serializer_.SerializeMember("ParamsExpression", ParamsExpression);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Target": Target = (Expression)value_; break;
                case "Action": Action = (Expression)value_; break;
                case "At": At = (Expression)value_; break;
                case "In": In = (Expression)value_; break;
                case "ParamsExpression": ParamsExpression = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var handler = Target.EvaluateAs<Handler>(context_)
                          ?? context_.ScriptGetAs<Handler>(HandlerName)
                          ?? context_.ScriptGetAs<Handler>("sim");
            var action = Action.Evaluate(context_);
            var protoAction = action as ProtoAction;
            var name = protoAction == null ? action.CastToType<string>() : null;

            // The @params dictionary is the base; the single attributes are written over it.
            var actionParams = ParamsExpression.EvaluateAs<Dictionary<string, object>>(context_) ?? new Dictionary<string, object>();
            if (Params != null)
            {
                foreach (var param in Params) actionParams[param.Key] = param.Value.Evaluate(context_);
            }

            if (At == null && In == null)
            {
                if (protoAction != null)
                    handler.PerformAction(protoAction, actionParams);
                else
                    handler.DispatchAction(name, actionParams);
                return;
            }

            // "in" is a TimeSpan or a number of seconds.
            var delay = In.Evaluate(context_);
            var schedule = new Schedule
            {
                At = At.EvaluateAs<DateTime?>(context_),
                In = delay == null ? (TimeSpan?)null : delay.IsNumericValue() ? TimeSpan.FromSeconds(delay.ToFixedPointNumber().ToDouble()) : delay.CastToType<TimeSpan>()
            };
            // The command queues itself on the simulation when it is made.
            var scope = handler as SimObject;
            QueuedActionCommand command;
            if (scope != null)
                command = protoAction != null ? new QueuedActionCommand(scope, protoAction, actionParams, schedule) : new QueuedActionCommand(scope, name, actionParams, schedule);
            else
                command = protoAction != null ? new QueuedActionCommand((Simulation)handler, protoAction, actionParams, schedule) : new QueuedActionCommand((Simulation)handler, name, actionParams, schedule);
            handler.QueuedActions.Add(command);
        }

        /// <summary>
        /// What can perform actions: the simulation and its objects. QueuedActions holds the
        /// queued actions that have not run yet.
        /// </summary>
        public interface Handler
        {
            List<QueuedActionCommand> QueuedActions { get; }
            void DispatchAction(string name_, Dictionary<string, object> params_ = null);
            void PerformAction(ProtoAction action_, Dictionary<string, object> params_ = null);
        }
    }
}
