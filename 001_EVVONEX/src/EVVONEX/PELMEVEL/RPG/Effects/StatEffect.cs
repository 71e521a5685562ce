/*
 * Sends one analytics event to StatsTracking. Execute evaluates the name, value, level and a
 * details array, spreads the array over three fixed detail slots, and passes the evaluated extra
 * attributes along.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Stats;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "stat". Logs a stats event: name, value (1 when not given), level, up to three
    /// details, and the other attributes as additional details.
    /// </summary>
    [ProtoName("stat")]
    public class StatEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@name", Parse.As.Type)]
        public Expression Name;

        [ProtoSchema("@value", Parse.As.Type)]
        public Expression Value;

        [ProtoSchema("@level", Parse.As.Type)]
        public Expression Level;

        /// <summary>
        /// One expression that yields an array of strings, not one attribute per detail.
        /// </summary>
        [ProtoSchema("@details", Parse.As.Type)]
        public Expression Details;

        /// <summary>
        /// Evaluated as a whole at execution and passed last to LogEvent.
        /// </summary>
        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Name != null) serializer_.SerializeMember("Name", Name);
            if (Value != null) serializer_.SerializeMember("Value", Value);
            if (Level != null) serializer_.SerializeMember("Level", Level);
            if (Details != null) serializer_.SerializeMember("Details", Details);
            if (Params != null) serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Name": Name = (Expression)value_; break;
                case "Value": Value = (Expression)value_; break;
                case "Level": Level = (Expression)value_; break;
                case "Details": Details = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // A null array becomes empty, so all three slots get null.
            var details = Details.EvaluateAsArray<string>(context_) ?? new string[0];
            // Value falls back to 1 and level to 0. The details fill the slots in order, and
            // entries past the third are dropped: ["a", "b"] gives "a", "b", null, and an array of
            // four entries loses the fourth.
            StatsTracking.LogEvent(Name.EvaluateAs<string>(context_), Value.EvaluateAs(context_, 1), Level.EvaluateAs(context_, 0),
                details.Length > 0 ? details[0] : null, details.Length > 1 ? details[1] : null, details.Length > 2 ? details[2] : null,
                null, Params.Evaluate(context_));
        }
    }
}
