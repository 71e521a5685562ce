namespace EVVONEX.Core.BFScript
{
    using System.Collections.Generic;

    /// <summary>
    /// An expression bound to the context it was created in, callable with arguments that are
    /// bound to the declared names in order; a missing argument takes its default expression,
    /// evaluated in the call's context.
    /// </summary>
    public class InvokableExpression : IScriptInvokable
    {
        protected Expression _expression;
        Dictionary<string, Expression> _args;
        IScriptInspectable _context;

        public InvokableExpression(Expression expression_, Dictionary<string, Expression> args_, IScriptInspectable context_)
        {
            _expression = expression_;
            _args = args_;
            _context = context_;
        }

        public bool EvaluateArgs
        {
            get { return true; }
        }

        public bool TryInvoke(out object result_, List<string> errors_, object[] args_ = null)
        {
            var context = new Context(_context);
            if (_args != null)
            {
                int i = 0;
                foreach (var pair in _args)
                {
                    object arg = null;
                    if (args_ != null && i < args_.Length) arg = args_[i];
                    else if (pair.Value != null && !pair.Value.TryEvaluate(context, out arg, errors_))
                    {
                        result_ = null;
                        return false;
                    }
                    context.Set(pair.Key, arg);
                    ++i;
                }
            }
            return _expression.TryEvaluate(context, out result_, errors_);
        }

        public override string ToString()
        {
            return "({0}) => {1}".Fmt(_args == null ? "" : _args.Keys.Join(", "), _expression);
        }
    }
}
