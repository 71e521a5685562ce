/*
 * Evaluates a tree of requirements against a script context. A requirement either follows Ref to
 * another requirement and passes on merged params, or evaluates its own Expression and combines it
 * with its child Requirements by And or Or. When it fails it adds its Message to the caller's
 * list. ScriptEvaluate packs the outcome and messages into ReqEval for scripts.
 */
namespace EVVONEX.PELMEVEL.ProtoData
{
    using System;
    using System.Collections.Generic;
    using EVVONEX.Core;
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Localization;
    using EVVONEX.Core.Values;

    [RecursiveImport]
    public partial class Requirement : ProtoObject
    {
        /// <summary>
        /// And is the first value, so it is the default that Serialize leaves unwritten.
        /// </summary>
        public enum Op
        {
            And,
            Or
        }

        [ProtoSchema("@ref", Parse.As.Type)]
        public Expression Ref;

        [ProtoSchema("exp", Parse.As.Type)]
        public Expression Expression;

        [ProtoSchema("message", Parse.As.Type)]
        public LocalizedString Message;

        [ProtoSchema("op", Parse.As.Type)]
        public Op ReqOp;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        /// <summary>
        /// Child requirements are combined with this one's Expression according to ReqOp.
        /// </summary>
        [ProtoSchema(".*", Parse.As.Type)]
        [ListMergeAppend]
        public List< Requirement> Requirements;

        /// <summary>
        /// with_ holds params supplied by a referring requirement or script; messages_ collects the
        /// Message of each failed requirement that has one.
        /// </summary>
        public bool EvaluateWith(IScriptInspectable context_, Dictionary<string, object> with_, List<LocalizedString> messages_ = null)
        {
            bool eval;
            if (Ref != null)
            {
                var req = Ref.EvaluateAs<Requirement>(context_);
                if (req != null)
                {
                    // Own Params are merged over with_ and passed to the referenced requirement;
                    // when both are null, nothing is passed.
                    var childParams = (Params != null || with_ != null) ? with_.Merged(Params, context_) : null;
                    // In the Ref branch this requirement's own Message is never added; only the
                    // referenced tree reports.
                    eval = req.EvaluateWith(context_, childParams, messages_);
                }
                else if (Ref is OptionalExpression)
                {
                    eval = true;
                }
                else
                {
                    throw new InvalidOperationException("Failed to evaluate Requirement Ref: " + Ref);
                }
            }
            else
            {
                // Params are layered into a new Context only when there are some; otherwise the
                // caller's context is used as is.
                IScriptInspectable reqContext = (Params != null || with_ != null) ? new Context(context_, with_.Merged(Params, context_)) : context_;
                // The fallback given to EvaluateAs is false only for Or with children, so the
                // children alone decide Or, while And and childless requirements start from true.
                eval = Expression.EvaluateAs(reqContext, ReqOp == Op.And || Requirements == null || Requirements.Count == 0);
                if (Requirements != null && Requirements.Count > 0)
                {
                    switch (ReqOp)
                    {
                        case Op.Or:
                            // The || and && operators short-circuit, so children are not
                            // evaluated, and add no messages, once the outcome is settled.
                            eval = eval || Requirements.EvaluateOr(reqContext, messages_);
                            break;
                        case Op.And:
                            eval = eval && Requirements.EvaluateAnd(reqContext, messages_);
                            break;
                    }
                }
                if (!eval && messages_ != null && Message != null)
                {
                    // The message is evaluated in the outer context, without this requirement's
                    // params.
                    messages_.Add(Message.Evaluate(context_));
                }
            }
            return eval;
        }

        public bool Evaluate(IScriptInspectable context_, List<LocalizedString> messages_ = null)
        {
            return EvaluateWith(context_, null, messages_);
        }

        public ReqEval ScriptEvaluate(IScriptInspectable context_, Expression params_ = null)
        {
            var listMessage = new List<LocalizedString>();
            // The optional params expression is evaluated to a dictionary and used as with_;
            // messages always go to a fresh list.
            var evalResult = EvaluateWith(context_, params_.EvaluateAs<Dictionary<string, object>>(context_), listMessage);
            return new ReqEval(evalResult, listMessage);
        }

        /// <summary>
        /// Result of a script evaluation. It converts implicitly to bool, with null counting as
        /// false.
        /// </summary>
        public class ReqEval : IScriptInspectable, IGettable<bool>
        {
            public List<LocalizedString> Messages;
            public bool Result;

            public ReqEval()
            {
            }
            public ReqEval(bool result_, List<LocalizedString> message_)
            {
                Messages = message_;
                Result = result_;
            }

            public LocalizedString Message
            {
                get
                {
                    // All collected messages joined with newlines.
                    return Messages.Join("\n");
                }
            }

            /// <summary>
            /// Unknown or null keys throw ArgumentException, as in Requirement.
            /// </summary>
            public object ScriptGet(object key_)
            {
                switch (key_?.ToString())
                {
                    case "message":
                        return Message;
                    case "messages":
                        return Messages;
                    case "result":
                        return Result;
                }
                throw new ArgumentException(key_?.ToString() ?? "<null>");
            }

            public bool ScriptIsSet(object key_)
            {
                switch (key_?.ToString())
                {
                    case "message":
                    case "messages":
                    case "result":
                        return true;
                }
                return false;
            }

            public bool ScriptTryGet(object key_, out object result_)
            {
                switch (key_?.ToString())
                {
                    case "message":
                        result_ = Message;
                        return true;
                    case "messages":
                        result_ = Messages;
                        return true;
                    case "result":
                        result_ = Result;
                        return true;
                }
                result_ = null;
                return false;
            }

            bool IGettable<bool>.Get()
            {
                return Result;
            }

            object IGettable.Get() { return Result; }

            public static implicit operator bool(ReqEval eval_)
            {
                // A null ReqEval converts to false.
                return eval_ != null && eval_.Result;
            }

            public override string ToString()
            {
                return $@"ReqEval ({Result}): {Messages.Join("\n")}";
            }
        }
    }
}
