/*
 * Defines a scripted function value: an expression with named arguments, optionally backed by
 * extra values, effects, dependencies and a caching switch. Each TryInvoke builds a fresh value
 * instance through the private CreateValueInstance, invokes it, and then ReleaseValueInstance
 * detaches the cache-clearing handlers that creation attached to the dependencies. With none of
 * the optional parts set the instance is a plain InvokableGettableExpression; otherwise it is a
 * FuncValue whose cache is cleared by dependency changes. Unlike the other prototypes, unknown
 * script keys are not delegated to any fallback object.
 */
namespace EVVONEX.PELMEVEL.RPG
{
    using EVVONEX.PELMEVEL.Sim;
    using EVVONEX.Core;
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Serialization;
    using EVVONEX.Core.Values;
    using EVVONEX.PELMEVEL.ProtoData;
    using EVVONEX.PELMEVEL.RPG.Generated;
    using System.Collections.Generic;

    [ProtoName("func")]
    public class ProtoFunc : ProtoValue, IBFSerializable, IBFSerializablePackageID, IScriptInspectable, IScriptInvokable
    {
        [ProtoSchema("@args", ParseAs = Parse.As.Expression)]
        public Expression ArgsExpression;
        [ProtoSchema("@exp"       )]
        public Expression Exp;
        [ProtoSchema("@cached"    )]
        public Expression Cached;
        [ProtoSchema(".values"    )]
        public ProtoValueCollection Values;
        [ProtoSchema(".*"         )]
        public new List<Effect> Effects;

        /// <summary>
        /// Named argument expressions passed to every value instance built below.
        /// </summary>
        public Dictionary<string, Expression> Args;

        #region Serialization

        public byte        VERSION   { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void        Serialize       (IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (this.Exp != null) serializer_.SerializeMember(nameof(this.Exp), this.Exp);
            if (this.Cached != null) serializer_.SerializeMember(nameof(this.Cached), this.Cached);
            if (this.Values != null) serializer_.SerializeMember(nameof(this.Values), this.Values);
            if (this.Effects != null) serializer_.SerializeMember(nameof(this.Effects), this.Effects);
            if (this.Args != null) serializer_.SerializeMember(nameof(this.Args), this.Args);
        }
        public void        Deserialize     (byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(this.Exp         ): this.Exp          = (Expression)value_; break;
                case nameof(this.Cached      ): this.Cached       = (Expression)value_; break;
                case nameof(this.Values      ): this.Values       = (ProtoValueCollection)value_; break;
                case nameof(this.Effects     ): this.Effects      = (List<Effect>)value_; break;
                case nameof(this.Args        ): this.Args         = (Dictionary<string, Expression>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public object      ScriptGet       (object key_)
        {
            switch (key_?.ToString())
            {
                case ("admin"              ): return this.Admin;
                case ("args"               ): return this.ArgsExpression;
                case ("cached"             ): return this.Cached;
                case ("cs_modify"          ): return this.CsModify;
                case ("depends_on"         ): return this.DependsOn;
                case ("effects"            ): return this.Effects;
                case ("exp"                ): return this.Exp;
                case ("friendly_description"): return this.FriendlyDescription;
                case ("friendly_name"      ): return this.FriendlyName;
                case ("icon"               ): return this.Icon;
                case ("lazy"               ): return this.LazyDefault;
                case ("name"               ): return this.Name;
                case ("on_change"          ): return this.OnChange;
                case ("params"             ): return this.Params;
                case ("shop_category"      ): return this.ShopCategory;
                case ("sound"              ): return this.Sound;
                case ("tags"               ): return this.Tags;
                case ("values"             ): return this.Values;
                // Unlike ScriptIsSet and ScriptTryGet, an unknown or null key here throws
                // ArgumentException carrying the key text, or '<null>' for a null key.
                default                     : throw new System.ArgumentException(key_?.ToString()??"<null>");
            }
        }
        public bool        ScriptIsSet     (object key_)
        {
            switch (key_?.ToString())
            {
                case ("admin"              ): return true;
                case ("args"               ): return true;
                case ("cached"             ): return true;
                case ("cs_modify"          ): return true;
                case ("depends_on"         ): return true;
                case ("effects"            ): return true;
                case ("exp"                ): return true;
                case ("friendly_description"): return true;
                case ("friendly_name"      ): return true;
                case ("icon"               ): return true;
                case ("lazy"               ): return true;
                case ("name"               ): return true;
                case ("on_change"          ): return true;
                case ("params"             ): return true;
                case ("shop_category"      ): return true;
                case ("sound"              ): return true;
                case ("tags"               ): return true;
                case ("values"             ): return true;
                default                     : return false;
            }
        }
        public bool        ScriptTryGet    (object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case ("admin"              ): result_ = this.Admin; return true;
                case ("args"               ): result_ = this.ArgsExpression; return true;
                case ("cached"             ): result_ = this.Cached; return true;
                case ("cs_modify"          ): result_ = this.CsModify; return true;
                case ("depends_on"         ): result_ = this.DependsOn; return true;
                case ("effects"            ): result_ = this.Effects; return true;
                case ("exp"                ): result_ = this.Exp; return true;
                case ("friendly_description"): result_ = this.FriendlyDescription; return true;
                case ("friendly_name"      ): result_ = this.FriendlyName; return true;
                case ("icon"               ): result_ = this.Icon; return true;
                case ("lazy"               ): result_ = this.LazyDefault; return true;
                case ("name"               ): result_ = this.Name; return true;
                case ("on_change"          ): result_ = this.OnChange; return true;
                case ("params"             ): result_ = this.Params; return true;
                case ("shop_category"      ): result_ = this.ShopCategory; return true;
                case ("sound"              ): result_ = this.Sound; return true;
                case ("tags"               ): result_ = this.Tags; return true;
                case ("values"             ): result_ = this.Values; return true;
                default                     : result_ = null; return false;
            }
        }

        #endregion Serialization

        /// <summary>
        /// The simulation and dependency token are not used. The dependency list from the private
        /// overload is discarded, so the ClearCache handlers it attached stay subscribed as long as
        /// the dependencies keep them.
        /// </summary>
        public override IGettable CreateValueInstance(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_)
        {
            IBindable[] dependsOn;
            return this.CreateValueInstance(context_, out dependsOn);
        }

        /// <summary>
        /// The same, giving the dependencies whose changes clear the instance's cache (null when none were subscribed).
        /// </summary>
        private IGettable CreateValueInstance(IScriptInspectable context_, out IBindable[] dependsOn_)
        {
            dependsOn_ = null;
            // With no values, effects, dependencies or caching expression a plain expression
            // wrapper is enough and nothing is subscribed, so dependsOn_ stays null.
            if (this.Values == null && this.Effects == null && this.DependsOn == null && this.Cached == null)
            { return new InvokableGettableExpression(this.Exp, this.Args, context_); }
            // Stored in both the local and the out parameter so the caller can later unsubscribe
            // exactly the bindables subscribed below.
            IBindable[] dependsOn = dependsOn_ = this.DependsOn.EvaluateAsArray<IBindable>(context_);
            // Caching is on when at least one dependency exists or Cached evaluates to true, with
            // false as its fallback; two dependencies turn caching on even if Cached says false,
            // while with no dependencies the Cached result alone decides.
            FuncValue result = new FuncValue(this.Exp, this.Args, this.Values, this.Effects, context_, (dependsOn != null && dependsOn.Length > 0) || this.Cached.EvaluateAs<bool>(context_, false));
            if(dependsOn != null)
            {
                for(int i = 0; i < dependsOn.Length; i++)
                {
                    // Each dependency change empties the instance's cache, so a cached result does
                    // not outlive a change in what it depends on.
                    dependsOn[i].OnChange += result.ClearCache;
                }
            }
            return result;
        }

        /// <summary>
        /// result_ stays default(T) when invocation fails, because the &amp;&amp; skips the cast;
        /// when the cast runs, TryCastToType decides the value.
        /// </summary>
        public bool TryInvoke<T>(IScriptInspectable context_, out T result_, List<string> errors_, params object[] args_)
        {
            result_ = default(T);
            object returned;
            return this.TryInvoke(context_, out returned, errors_, args_) && returned.TryCastToType(out result_);
        }
        /// <summary>
        /// Builds a new instance per call, so cached results are not shared between invocations.
        /// </summary>
        public bool TryInvoke(IScriptInspectable context_, out object result_, List<string> errors_, params object[] args_)
        {
            IBindable[] dependsOn;
            IGettable instance = this.CreateValueInstance(context_, out dependsOn);
            // The finally block releases the subscriptions even if the invocation throws or the
            // cast to IScriptInvokable fails with InvalidCastException.
            try { return ((IScriptInvokable)instance).TryInvoke(out result_, errors_, args_); }
            finally { ReleaseValueInstance(instance, dependsOn); }
        }

        /// <summary>
        /// False, so the overload below evaluates any Expression arguments itself.
        /// </summary>
        public bool EvaluateArgs { get { return false; } }
        public bool TryInvoke(out object result_, List<string> errors_, object[] args_)
        {
            // args_ must hold at least one element: the first is the context for evaluation and
            // invocation, and the rest become the initial variables.
            IScriptInspectable context = args_[0].AsScriptInspectable();
            // initVariables is shifted one slot left: args_ = [context, an Expression evaluating
            // to 5, 7] gives initVariables = [5, 7].
            object[] initVariables = new object[args_.Length-1];
            for(int i=1; args_!=null&&i<args_.Length; i++)
            {
                Expression exp = args_[i] as Expression;
                if(exp != null)
                {
                    object val = null;
                    // A failing argument ends the call before any instance is created; errors_ is
                    // passed on to the evaluation.
                    if(!exp.TryEvaluate(context, out val, errors_)) { result_ = null;  return false; }
                    initVariables[i - 1] = val;
                }
                else
                {
                    initVariables[i-1] = args_[i];
                }
            }
            IBindable[] dependsOn;
            IGettable instance = this.CreateValueInstance(context, out dependsOn);
            // Same create, invoke and release sequence as the context overload, but with the
            // evaluated values.
            try { return ((IScriptInvokable)instance).TryInvoke(out result_, errors_, initVariables); }
            finally { ReleaseValueInstance(instance, dependsOn); }
        }

        /// <summary>
        /// Undoes the subscriptions made in the private CreateValueInstance, using the same array
        /// it returned.
        /// </summary>
        private static void ReleaseValueInstance(IGettable instance_, IBindable[] dependsOn_)
        {
            FuncValue func = instance_ as FuncValue;
            // Nothing to undo for the plain expression wrapper or when no dependencies were
            // subscribed.
            if (func == null || dependsOn_ == null) return;
            for (int i = 0; i < dependsOn_.Length; i++)
            {
                dependsOn_[i].OnChange -= func.ClearCache;
            }
        }
    }
}
