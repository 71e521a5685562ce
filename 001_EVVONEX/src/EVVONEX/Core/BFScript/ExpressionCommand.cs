/*
 * A simulation command that carries one script expression and evaluates it when the simulation
 * processes the command. It serializes the same way as other script nodes: the expression is
 * written only when set, read back by name, and other members are left to the base SimCommand.
 */
namespace EVVONEX.Core.BFScript
{
    using PELMEVEL.Sim;
    using Serialization;

    /// <summary>
    /// A sim command that evaluates an expression in the simulation's context when processed.
    /// </summary>
    public class ExpressionCommand : SimCommand, IBFSerializable, IBFSerializablePackageID
    {
        Expression _expression;

        public ExpressionCommand() { }

        public ExpressionCommand(Expression expression_)
        {
            _expression = expression_;
        }

        public override void OnProcess(Simulation sim_)
        {
            // The base processing runs first, and the expression is evaluated only after it, in
            // the simulation's Context.
            base.OnProcess(sim_);
            // The value of the expression is discarded, so the command only matters through what
            // the expression changes.
            _expression.Evaluate(sim_.Context);
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // A command with no expression writes nothing for it.
            if (_expression != null) serializer_.SerializeMember("_expression", _expression);
        }

        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_expression":
                    _expression = (Expression)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override string ToString()
        {
            // E.g. the base text followed by a space and the expression's own ToString.
            return base.ToString() + " " + _expression;
        }
    }
}
