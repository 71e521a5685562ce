/*
 * Runs the "switch" script effect: it evaluates one value and hands the case list, a matching
 * predicate and the default effects to IfEffect.RunFirst, which picks what to run. Each Case plugs
 * its own value expression into the IfEffect.Guarded base as its guard. The field names written by
 * Serialize must stay equal to the strings matched in Deserialize, or saved switches lose their
 * parts on load.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "switch". Runs the effects of the first case whose value equals the switch
    /// value (numbers compare by value), else the "default" effects.
    /// </summary>
    [ProtoName("switch")]
    public class SwitchEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@value", Parse.As.Type)]
        public Expression Value;

        [ProtoSchema("case", Parse.As.Type)]
        public List<Case> Cases;

        [ProtoSchema("default.*", Parse.As.Type)]
        public List<Effect> Default;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // Each part is written only when set, so Deserialize may never see some of these names
            // and leaves those fields null.
            if (Value != null)
                serializer_.SerializeMember("Value", Value);
            if (Cases != null)
                serializer_.SerializeMember("Cases", Cases);
            if (Default != null)
                serializer_.SerializeMember("Default", Default);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Value":
                    Value = (Expression)value_;
                    break;
                case "Cases":
                    Cases = (List<Case>)value_;
                    break;
                case "Default":
                    Default = (List<Effect>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The switch value is evaluated once, before any case, so every case compares against
            // the same result even if evaluating a case changes the context.
            var value = Value.Evaluate(context_);
            // The predicate evaluates a case's value only when RunFirst tests that case, and
            // ScriptFunctions.EqualTo does the comparison, so a number such as 2 can match a case
            // value 2 held in another numeric type.
            IfEffect.RunFirst(Cases, entry => ScriptFunctions.EqualTo(value, entry.Value.Evaluate(context_)), Default, context_);
        }

        /// <summary>
        /// One value with the effects run when the switch value equals it.
        /// </summary>
        public class Case : IfEffect.Guarded
        {
            [ProtoSchema("@value", Parse.As.Type)]
            public Expression Value;

            /// <summary>
            /// GuardName and Guard expose Value to the IfEffect.Guarded base under the name
            /// "Value".
            /// </summary>
            protected override string GuardName { get { return "Value"; } }
            protected override Expression Guard { get { return Value; } set { Value = value; } }
        }
    }
}
