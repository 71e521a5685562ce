/*
 * Replaces a bindable's set of dependencies: it detaches every still-alive dependency recorded in
 * the caller's list, then evaluates a script expression against a context and attaches each
 * non-null result, recording it as a weak reference in that same list for the next call to undo.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.Core.Weak;
using System.Collections.Generic;

namespace EVVONEX.Core.Values
{
    public static class DynamicDependencies
    {
        public static void Update(IBindable bindable_, IScriptInspectable context_, ref List<WeakReference<IBindable>> dependencies_, Expression dependenciesExp_)
        {
            // A null bindable leaves the list untouched.
            if (bindable_ != null)
            {
                if (dependencies_ != null)
                {
                    for (var i = 0; i < dependencies_.Count; ++i)
                    {
                        var dep = dependencies_[i];
                        // Entries whose target is no longer alive are skipped, since there is
                        // nothing left to remove.
                        if (dep.IsAlive)
                        {
                            bindable_.RemoveDependency(dep.Target);
                        }
                    }
                    dependencies_.Clear();
                }
                // Without a context or expression, old dependencies are still removed and none are
                // added.
                if (context_ != null && dependenciesExp_ != null)
                {
                    var deps = dependenciesExp_.EvaluateAsArray<IBindable>(context_);
                    if (deps != null && deps.Length > 0)
                    {
                        // The list is allocated only when there is something to store, which is
                        // why it is passed by ref.
                        dependencies_ = dependencies_ ?? new List<WeakReference<IBindable>>();
                        for (var i = 0; i < deps.Length; ++i)
                        {
                            var dep = deps[i];
                            if (dep != null)
                            {
                                bindable_.AddDependency(dep);
                                dependencies_.Add(WeakReference<IBindable>.Create(dep));
                            }
                        }
                    }
                }
            }
        }
    }
}
