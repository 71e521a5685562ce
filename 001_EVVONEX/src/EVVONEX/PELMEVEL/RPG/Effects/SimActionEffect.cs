/*
 * Script effect that, when executed, looks up a handler stored in the script context under
 * HandlerKey. It passes that handler the numeric ID and a parameter dictionary built from the sim
 * type, the per-attribute expressions and the ParamsExp expression. If an on_success or on_error
 * effect is configured, it also attaches a response callback that casts the reply to Response and
 * dispatches it to those effects. Serialize and Deserialize round-trip the members by name,
 * writing only non-default ones and handing unknown names to the base Effect.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Server;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    using Action = System.Action;
    /// <summary>
    /// The attribute carries three proto names, so one class serves sim_action, dungeon_sim_action
    /// and rpg_sim_action alike.
    /// </summary>
    [ProtoName(
        "sim_action",
        "dungeon_sim_action",
        "rpg_sim_action")]
    public class SimActionEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Execute reads its handler from the script context under this key on every run.
        /// </summary>
        public const string HandlerKey
            = "sim_action_handler";

        /// <summary>
        /// Auto is the first member, value 0, so it is the default of _simType and the one value
        /// Serialize leaves out.
        /// </summary>
        public enum SimType
        {
            Auto,
            RPG,
            Dungeon,
        }

        public int ID;

        /// <summary>
        /// In the shown code only Deserialize sets this; Execute sends it to the handler as the
        /// 'sim_type' entry of the parameter dictionary.
        /// </summary>
        SimType _simType;

        [ProtoSchema("@sync", Parse.As.Type)]
        public Expression RequiresSync;

        [ProtoSchema("@server_first", Parse.As.Type)]
        public Expression ServerFirst;

        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExp;

        /// <summary>
        /// Every extra attribute lands here as an expression under its own name; Execute evaluates
        /// them all into the parameter dictionary.
        /// </summary>
        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        [ProtoSchema(".on_success", Parse.As.Type)]
        public ProtoEffect OnSuccess;

        [ProtoSchema(".on_error", Parse.As.Type)]
        public ProtoEffect OnError;

        [ProtoSchema("action_requirement", Parse.As.Type)]
        public Requirement ActionRequirement;

        [ProtoSchema(".fetch@*", Parse.As.Type)]
        public Dictionary<string, Expression> Fetch;

        [ProtoSchema("effects.*", Parse.As.Type)]
        public List<Effect> Effects;

        [ProtoSchema(".ux", Parse.As.Type)]
        public ProtoUX UX;

        /// <summary>
        /// Deserialize does not branch on version_; it only forwards it to the base for names it
        /// does not own.
        /// </summary>
        public byte VERSION => 0;

        string IBFSerializablePackageID.PackageID
 => null;

        /// <summary>
        /// A member is written only when it differs from its default (ID non-zero, _simType not
        /// Auto, the rest non-null), so a reader sees defaults for anything omitted.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (ID != 0) serializer_.SerializeMember(nameof(ID), ID);
            if (_simType != SimType.Auto)
                serializer_.SerializeMember(nameof(_simType), _simType);
            if (RequiresSync != null) serializer_.SerializeMember(nameof(RequiresSync), RequiresSync);
            if (ServerFirst != null) serializer_.SerializeMember(nameof(ServerFirst), ServerFirst);
            if (ParamsExp != null) serializer_.SerializeMember(nameof(ParamsExp), ParamsExp);
            if (Params != null) serializer_.SerializeMember(nameof(Params), Params);
            if (OnSuccess != null) serializer_.SerializeMember(nameof(OnSuccess), OnSuccess);
            if (OnError != null) serializer_.SerializeMember(nameof(OnError), OnError);
            if (Fetch != null) serializer_.SerializeMember(nameof(Fetch), Fetch);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(ID):
                    // Convert.ToInt32 accepts any boxed numeric type the reader produces, whereas
                    // the direct casts below throw InvalidCastException on a mismatched type.
                    ID = Convert.ToInt32(value_);
                    break;

                case nameof(_simType):
                    _simType = (SimType)value_;
                    break;

                case nameof(RequiresSync):
                    RequiresSync = (Expression)value_;
                    break;

                case nameof(ServerFirst):
                    ServerFirst = (Expression)value_;
                    break;

                case nameof(ParamsExp):
                    ParamsExp = (Expression)value_;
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

                case nameof(Fetch):
                    Fetch = (Dictionary<string, Expression>)value_;
                    break;

                // Names this class does not own, such as members of the base Effect, are
                // deserialized by the base.
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The handler is resolved at execution time, so whatever object the context holds
            // under HandlerKey at that moment receives the action.
            var handler = context_.ScriptGetAs<Handler>(HandlerKey);

            // The evaluated attribute expressions are first merged with whatever ParamsExp yields,
            // and that result is then merged with the single 'sim_type' entry.
            var @params = HelperExtensions
                .Merge(
                    NamedValues
                        .Create(
                            "sim_type", _simType),
                    Params
                        .Evaluate(context_)
                        .Merge(ParamsExp, context_));

            Action onResponse = null;
            Action<object> onResponse_ = null;

            // The response callback is built only when at least one outcome effect exists;
            // otherwise onResponse_ stays null. The reply object it receives must be a Response,
            // or the cast throws.
            if (OnSuccess != null || OnError != null)
            {
                onResponse_ = onResponse_.Prepend(
                    r => ((Response)r).DispatchResponse(context_,
                        OnSuccess, OnError));
            }

            handler.ProcessAction(ID, @params,
                onResponse, onResponse_);
        }

        public interface Handler
        {
            void ProcessAction(int id_, Dictionary<string, object> params_, Action onProcessed_, Action<object> onResponse_);
        }
    }
}
