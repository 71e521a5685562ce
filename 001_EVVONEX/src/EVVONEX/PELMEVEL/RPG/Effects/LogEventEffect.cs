/*
 * Sends analytics events through the Adjust SDK. When run as a scripted effect, the event name is
 * the result of Exp if that evaluates to a string, and otherwise the literal Message. The
 * DumpObjects expressions are evaluated on every run and passed to Log. The static helpers let
 * other code send revenue, ad and app-start events directly without a script context. Log sends
 * nothing when the name is null or empty.
 */
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using System;
using com.adjust.sdk;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("log_event")]
    public class LogEventEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// This is the fallback event name, used when Exp is absent or does not yield a string.
        /// </summary>
        [ProtoSchema("message", Parse.As.Type)]
        public string Message;

        [ProtoSchema("exp", Parse.As.Type)]
        public Expression Exp;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> DumpObjects;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // As with the other members, a null value is not written and stays null after reading
            // back.
            if (Message != null) serializer_.SerializeMember("Message", Message);
            if (Exp != null) serializer_.SerializeMember("Exp", Exp);
            if (DumpObjects != null) serializer_.SerializeMember("DumpObjects", DumpObjects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Message": Message = (string)value_; break;
                case "Exp": Exp = (Expression)value_; break;
                case "DumpObjects": DumpObjects = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);
            string message = null;
            // For example, if Exp evaluates to 42, result is not a string, message stays null, and
            // Message is used instead.
            if (Exp != null)
            {
                object result = Exp.Evaluate(context_);
                if (result is string)
                    message = (string)result;
            }

            Log(
                    message == null ? Message : message,
                    DumpObjects.Evaluate(context_)
            );
        }

        public static void Log(string message, Dictionary<string, object> dumpObjects)
        {
            // A null or empty name returns without creating or tracking an event.
            if (!string.IsNullOrEmpty(message))
            {
                AdjustEvent adjustEvent = new AdjustEvent(message);
                Adjust.trackEvent(adjustEvent);
            }
        }

        public static void LogRevenue(double amount, string currencyCode, string transactionId)
        {
            // The amount and currency code are attached with setRevenue, and the transaction id is
            // set on the same event before it is tracked.
            AdjustEvent adjustEvent = new AdjustEvent("REVENUE_EVENT_TOKEN");
            adjustEvent.setRevenue(amount, currencyCode);
            adjustEvent.setTransactionId(transactionId);
            Adjust.trackEvent(adjustEvent);
        }

        /// <summary>
        /// Each of these helpers tracks a fixed event name with no revenue or other data attached.
        /// </summary>
        public static void LogAdViewed()
        {
            AdjustEvent adjustEvent = new AdjustEvent("AD_VIEWED_EVENT_TOKEN");
            Adjust.trackEvent(adjustEvent);
        }

        public static void LogAdClicked()
        {
            AdjustEvent adjustEvent = new AdjustEvent("AD_CLICKED_EVENT_TOKEN");
            Adjust.trackEvent(adjustEvent);
        }

        public static void LogAppStart()
        {
            AdjustEvent adjustEvent = new AdjustEvent("APP_START_EVENT_TOKEN");
            Adjust.trackEvent(adjustEvent);
        }

    }
}
