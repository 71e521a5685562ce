/*
 * Script effect that sends a named command to a handler found in the script context under
 * HandlerKey. Execute evaluates the name and parameter expressions, then hands the handler two
 * optional callbacks. One queues the child Effects once the command has been processed; the other
 * casts the reply to Response and runs on_success or on_error. Serialize writes only members that
 * are set, and Deserialize restores them by name, forwarding other names to the base Effect.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Server;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    using Action = System.Action;
    [ProtoName(
        "sim_command")]
    public class SimCommandEffect :
        Effect, IBFSerializable, IBFSerializablePackageID
    {
        public const string HandlerKey
            = "sim_command_handler";

        /// <summary>
        /// Evaluated as a string at the moment of the call; the result is the command name the
        /// handler receives.
        /// </summary>
        [ProtoSchema("@name", Parse.As.Type)]
        public Expression Name;

        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExp;

        [ProtoSchema("@blocking_task", Parse.As.Type)]
        public Expression BlockingTask;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        [ProtoSchema(".on_success", Parse.As.Type)]
        public ProtoEffect OnSuccess;

        [ProtoSchema(".on_error", Parse.As.Type)]
        public ProtoEffect OnError;

        /// <summary>
        /// Child effects under any element name; they are not run by Execute itself but only when
        /// the handler invokes the onProcessed_ callback.
        /// </summary>
        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION => 0;

        string IBFSerializablePackageID.PackageID => null;

        /// <summary>
        /// A member is written only if non-null, so anything omitted deserializes as null.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Name != null) serializer_.SerializeMember(nameof(Name), Name);
            if (ParamsExp != null) serializer_.SerializeMember(nameof(ParamsExp), ParamsExp);
            if (BlockingTask != null) serializer_.SerializeMember(nameof(BlockingTask), BlockingTask);
            if (Params != null) serializer_.SerializeMember(nameof(Params), Params);
            if (OnSuccess != null) serializer_.SerializeMember(nameof(OnSuccess), OnSuccess);
            if (OnError != null) serializer_.SerializeMember(nameof(OnError), OnError);
            if (Effects != null) serializer_.SerializeMember(nameof(Effects), Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(Name):
                    Name = (Expression)value_;
                    break;

                case nameof(ParamsExp):
                    ParamsExp = (Expression)value_;
                    break;

                case nameof(BlockingTask):
                    BlockingTask = (Expression)value_;
                    break;

                case nameof(Params):
                    Params = (Dictionary<string, Expression>)value_;
                    break;

                case nameof(OnSuccess):
                    OnSuccess = (ProtoEffect)value_;
                    break;

                case nameof(OnError):
                    OnError = (ProtoEffect)value_;
                    break;

                case nameof(Effects):
                    Effects = (List<Effect>)value_;
                    break;

                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var handler = context_.ScriptGetAs<Handler>(HandlerKey);

            // Attribute expressions are evaluated first, then merged with whatever ParamsExp
            // yields.
            var @params = Params.Evaluate(context_)
                .Merge(ParamsExp, context_);

            Action onResponse = null;
            Action<object> onResponse_ = null;

            // The lambda captures context_, so the child effects are queued against the same
            // context Execute received.
            if (Effects != null)
            {
                onResponse = () => Effects.QueueAll(context_);
            }

            // Built only when an outcome effect exists; the reply object must be a Response, or
            // the cast throws InvalidCastException.
            if (OnSuccess != null || OnError != null)
            {
                onResponse_ = onResponse_.Prepend(
                    r => ((Response)r).DispatchResponse(context_,
                        OnSuccess, OnError));
            }

            // The command name is evaluated only here, after the parameters and both callbacks are
            // prepared.
            handler.ProcessCommand(
                Name.EvaluateAs<string>(context_),
                @params, onResponse, onResponse_);
        }

        /// <summary>
        /// Contract for the object stored under HandlerKey: invoking onProcessed_ queues the child
        /// effects, and invoking onResponse_ dispatches the reply.
        /// </summary>
        public interface Handler
        {
            void ProcessCommand(string name_, Dictionary<string, object> params_, Action onProcessed_, Action<object> onResponse_);
        }
    }
}
