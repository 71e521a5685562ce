namespace EVVONEX.Core.BFScript
{
    using System;
    using System.Collections.Generic;
    using Values;

    /// <summary>
    /// A member that reads as a value and can also be called. A call gets the calling context
    /// followed by the unevaluated argument Expressions.
    /// </summary>
    public class InvokeableGettable : IScriptInvokable, IGettable
    {
        Func<object[], object> _invoke;
        Func<object> _get;

        public InvokeableGettable(Func<object[], object> invoke_, Func<object> get_)
        {
            _invoke = invoke_;
            _get = get_;
        }

        public bool EvaluateArgs
        {
            get { return false; }
        }

        public bool TryInvoke(out object result_, List<string> errors_, object[] args_ = null)
        {
            try
            {
                result_ = _invoke(args_ ?? new object[0]);
                return true;
            }
            catch (Exception ex)
            {
                if (errors_ != null) errors_.Add(ex.GetMessages());
                result_ = null;
                return false;
            }
        }

        public object Get()
        {
            return _get();
        }

        /// <summary>
        /// The value's text, so a format string shows the value.
        /// </summary>
        public override string ToString()
        {
            return LiteralExpression.Print(this);
        }
    }
}
