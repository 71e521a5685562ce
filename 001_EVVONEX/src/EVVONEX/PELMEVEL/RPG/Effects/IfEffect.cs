/*
 * Chooses and runs one effect list from an ordered set of guarded branches, falling back to the
 * "else" effects. The selection loop lives in the static RunFirst so that other guarded constructs
 * can reuse it with their own pass test. Guarded holds the shared shape: one guard expression plus
 * effects, serialized under a name each subclass supplies. Branch maps that guard to its "@test"
 * attribute.
 */
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "if". Runs the effects of the first branch whose test holds, else the "else"
    /// effects. A branch without a test always holds.
    /// </summary>
    [ProtoName("if")]
    public class IfEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("branch", Parse.As.Type)]
        public List<Branch> Branches;

        [ProtoSchema("else.*", Parse.As.Type)]
        public List<Effect> Else;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Branches != null)
                serializer_.SerializeMember("Branches", Branches);
            if (Else != null)
                serializer_.SerializeMember("Else", Else);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Branches":
                    Branches = (List<Branch>)value_;
                    break;
                case "Else":
                    Else = (List<Effect>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // A branch without a test evaluates to true, so it acts as a catch-all. For branches
            // [false, true, no test], only the second one's effects run.
            RunFirst(Branches, branch => branch.Test.EvaluateAs(context_, true), Else, context_);
        }

        /// <summary>
        /// Runs the effects of the first entry that passes, else the other effects.
        /// </summary>
        internal static void RunFirst<T>(List<T> entries_, System.Func<T, bool> passes_, List<Effect> else_, IScriptInspectable context_) where T : Guarded
        {
            // A null entry list is treated as empty, so only the else effects run.
            for (int i = 0; entries_ != null && i < entries_.Count; ++i)
            {
                // Tests run in order and stop at the first pass; later tests are never evaluated.
                if (passes_(entries_[i]))
                {
                    entries_[i].Effects.ExecuteAll(context_);
                    return;
                }
            }
            // Reached only when no entry passed.
            else_.ExecuteAll(context_);
        }

        /// <summary>
        /// One test with the effects it guards.
        /// </summary>
        public class Branch : Guarded
        {
            [ProtoSchema("@test", Parse.As.Type)]
            public Expression Test;

            /// <summary>
            /// GuardName must equal the member name that is written and read, so a Branch
            /// serializes and deserializes its guard as "Test".
            /// </summary>
            protected override string GuardName { get { return "Test"; } }
            protected override Expression Guard { get { return Test; } set { Test = value; } }
        }

        /// <summary>
        /// Effects behind one expression (a branch's test, a switch case's value, a while's test),
        /// written under GuardName before the effects.
        /// </summary>
        public abstract class Guarded : Effect, IBFSerializable, IBFSerializablePackageID
        {
            /// <summary>
            /// Every subclass serializes its guard under GuardName, then "Effects". Deserialize
            /// checks GuardName before "Effects" and hands any other member to the base effect.
            /// </summary>
            [ProtoSchema(".*", Parse.As.Type)]
            public List<Effect> Effects;

            protected abstract string GuardName { get; }
            protected abstract Expression Guard { get; set; }

            string IBFSerializablePackageID.PackageID { get { return null; } }

            public void Serialize(IBFMemberSerializer serializer_)
            {
                base.Serialize(serializer_);
                // The guard is written only when set, so a Branch without a test round-trips with
                // Test left null.
                if (Guard != null)
                    serializer_.SerializeMember(GuardName, Guard);
                if (Effects != null)
                    serializer_.SerializeMember("Effects", Effects);
            }

            public void Deserialize(byte version_, string member_, object value_)
            {
                if (member_ == GuardName)
                    Guard = (Expression)value_;
                else if (member_ == "Effects")
                    Effects = (List<Effect>)value_;
                else
                    base.Deserialize(version_, member_, value_);
            }
        }
    }
}
