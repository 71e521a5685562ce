/*
 * Script effect that creates simulation objects through a handler found in the script context
 * under HandlerName. Execute evaluates the prototype, parent, parameters and count, builds one
 * Schedule from the timing expressions, and calls the handler once per requested object. For each
 * object the handler actually returns, the child Effects are queued in a fresh Context that
 * exposes it as 'spawned'. Serialize writes only the non-null members, and Deserialize restores
 * them by name, passing unknown names to the base Effect.
 */
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName(
        "spawn")]
    public class SpawnEffect :
        Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Context key for the spawner; if nothing is stored under it, Execute returns after
        /// evaluating its expressions and spawns nothing.
        /// </summary>
        public const string HandlerName
            = "spawn_handler";

        [ProtoSchema("@proto", Parse.As.Type)]
        public Expression Proto;

        [ProtoSchema("@parent", Parse.As.Type)]
        public Expression Parent;

        /// <summary>
        /// The four timing expressions fill the matching Schedule fields: At and Until must yield a
        /// DateTime, In and For a TimeSpan.
        /// </summary>
        [ProtoSchema("@at", Parse.As.Type)]
        public Expression At;

        [ProtoSchema("@in", Parse.As.Type)]
        public Expression In;

        [ProtoSchema("@until", Parse.As.Type)]
        public Expression Until;

        [ProtoSchema("@for", Parse.As.Type)]
        public Expression For;

        /// <summary>
        /// Read as a fixed-point number and then converted to an int; when absent it falls back to
        /// One, giving a single spawn.
        /// </summary>
        [ProtoSchema("@count", Parse.As.Type)]
        public Expression Count;

        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExp;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        /// <summary>
        /// Queued once for each spawned object, and never for a Spawn call that returned null.
        /// </summary>
        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION => 0;

        string IBFSerializablePackageID.PackageID => null;

        /// <summary>
        /// Only non-null members are written, so a missing expression deserializes as null.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Proto != null) serializer_.SerializeMember(nameof(Proto), Proto);
            if (Parent != null) serializer_.SerializeMember(nameof(Parent), Parent);
            if (At != null) serializer_.SerializeMember(nameof(At), At);
            if (In != null) serializer_.SerializeMember(nameof(In), In);
            if (Until != null) serializer_.SerializeMember(nameof(Until), Until);
            if (For != null) serializer_.SerializeMember(nameof(For), For);
            if (Count != null) serializer_.SerializeMember(nameof(Count), Count);
            if (ParamsExp != null) serializer_.SerializeMember(nameof(ParamsExp), ParamsExp);
            if (Params != null) serializer_.SerializeMember(nameof(Params), Params);
            if (Effects != null) serializer_.SerializeMember(nameof(Effects), Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(Proto):
                    Proto = (Expression)value_;
                    break;

                case nameof(Parent):
                    Parent = (Expression)value_;
                    break;

                case nameof(At):
                    At = (Expression)value_;
                    break;

                case nameof(In):
                    In = (Expression)value_;
                    break;

                case nameof(Until):
                    Until = (Expression)value_;
                    break;

                case nameof(For):
                    For = (Expression)value_;
                    break;

                case nameof(Count):
                    Count = (Expression)value_;
                    break;

                case nameof(ParamsExp):
                    ParamsExp = (Expression)value_;
                    break;

                case nameof(Params):
                    Params = (Dictionary<string, Expression>)value_;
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

            var handler = context_.ScriptGetAs<Handler>(HandlerName);
            // The prototype stays an untyped object; interpreting it is left to the handler.
            var proto = Proto.Evaluate(context_);
            var parent = Parent.EvaluateAs<SimObject>(context_);
            var @params = Params.Evaluate(context_)
                .Merge(ParamsExp, context_);

            // Example: a Count yielding 3 gives count 3 and three Spawn calls, while zero or a
            // negative value gives none.
            var count = Count.EvaluateAs<FixedPointNumber>(context_, FixedPointNumber.One)
                .ToInt();

            // The check follows the evaluations above, so those expressions are evaluated even
            // when no handler is present.
            if (handler == null)
                return;

            // Each timing field is evaluated only when its expression is set; unset ones stay
            // null. One Schedule instance is shared by every spawn in the loop.
            var schedule = new Schedule
            {
                At = At?.EvaluateAs<System.DateTime?>(context_),
                In = In?.EvaluateAs<System.TimeSpan?>(context_),
                Until = Until?.EvaluateAs<System.DateTime?>(context_),
                For = For?.EvaluateAs<System.TimeSpan?>(context_),
            };

            // Post-decrement means the test sees the old value: count 2 runs the body twice (2 >
            // 0, 1 > 0, then 0 > 0 fails).
            while (count-- > 0)
            {
                var spawned = handler.Spawn(schedule,
                    proto, parent, @params);

                if (spawned != null && Effects != null)
                {
                    // A new Context per object lets each queued batch keep its own 'spawned' value
                    // rather than every batch reading the last one set.
                    var context = new Context(context_);
                    context.Set("spawned", spawned);
                    Effects.QueueAll(context);
                }
            }
        }

        /// <summary>
        /// Execute skips the child effects for any iteration in which this returns null.
        /// </summary>
        public interface Handler
        {
            SimObject Spawn(Schedule schedule_, object proto_,
                SimObject parent_, Dictionary<string, object> params_);
        }
    }
}
