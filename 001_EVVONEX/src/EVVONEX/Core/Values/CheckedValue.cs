/*
 * Wraps an IValue<T> behind a Func<bool> check that is re-evaluated on every access, so reads,
 * writes, scope, change events, dependencies and script lookups reach the wrapped value only while
 * the check returns true. When the check fails, Get returns the constructor's default, Set and
 * dependency changes are dropped, OnChange reads as null, and script lookups go to an empty
 * inspectable. The scope is cached whenever the check passes, so it can still be reported after
 * the check starts failing.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Weak;
using System;

namespace EVVONEX.Core.Values
{
    /// <summary>
    /// A value wrapper that only gives access to the underlying value when a check is satisfied
    /// </summary>
    public class CheckedValue<T> : IValue<T>
    {
        /// <summary>
        /// Static per closed type T, so one NullInspectable is shared by all CheckedValue instances
        /// with the same T; it is created lazily the first time a script lookup finds the check
        /// failing.
        /// </summary>
        private static object _default_;

        private Func<bool> _check = null;
        private IValue<T> _value = null;
        private IBindable _bindable = null;
        private IScopedValue _scoped = null;
        private T _default = default(T);
        /// <summary>
        /// Last scope seen while the check passed; it stays null if the check never held when the
        /// scope was read or written.
        /// </summary>
        private string _cachedScope;

        /// <summary>
        /// Target of the script-inspection methods: the wrapped value while the check passes,
        /// otherwise the shared empty inspectable whose lookups answer null or false.
        /// </summary>
        private object ScriptDefault
        {
            get
            {
                object result;
                if (_check())
                {
                    result = _value;
                }
                else
                {
                    result = _default_;
                    if (result == null)
                    {
                        result = new NullInspectable();
                    }

                    _default_ = result;
                }

                return result;
            }
        }

        /// <summary>
        /// Creates a new <see cref="CheckedValue{T}"/>
        /// </summary>
        /// <param name="check_">A <see cref="System.Func{Boolean}"/> that determines whether <paramref name="value_"/> can be retrieved from and/or set on</param>
        /// <param name="value_">An <see cref="IValue{T}"/> that will be checked against <paramref name="check_"/></param>
        public CheckedValue(Func<bool> check_, IValue<T> value_, T default_ = default(T))
        {
            if (check_ == null)
            {
                throw new ArgumentNullException(nameof(check_));
            }

            if (value_ == null)
            {
                throw new ArgumentNullException(nameof(value_));
            }

            _check = check_;
            _value = value_;
            _bindable = value_ as IBindable;
            _scoped = value_;
            // The scope is read only if the check passes at construction time; otherwise the cache
            // starts out null.
            if (_scoped != null && _check())
            {
                _cachedScope = _scoped.Scope;
            }

            _default = default_;
        }

        #region IValue<T>
        public T Get()
        {
            return _check() ? _value.Get() : _default;
        }

        public void Set(T value_)
        {
            if (_check())
            {
                _value.Set(value_);
            }
        }
        #endregion // IValue<T>

        #region IScopedValue
        string IScopedValue.Scope { 
            get 
            {
                // The cache is refreshed only while the check holds; when it fails, the previously
                // cached scope is returned without querying the wrapped value.
                if (_scoped != null && _check())
                {
                    _cachedScope = _scoped.Scope;
                }
                return _cachedScope;
            }
            set
            {
                // Writes are dropped entirely while the check fails, leaving both the wrapped
                // scope and the cache unchanged.
                if (_scoped != null && _check())
                {
                    _cachedScope = _scoped.Scope = value;
                }
            }
        }
        #endregion // IScopedValue

        #region IValue
        object IGettable.Get()
        {
            return Get();
        }

        void ISettable.Set(object value_)
        {
            // The conversion runs before Set evaluates the check, so it happens even when the
            // write is then dropped.
            Set(value_.CastToType<T>());
        }
        #endregion // IValue

        #region IBindable
        public WeakEvent OnChange
        {
            get
            {
                // Returning null while the check fails makes a Binding on this value report
                // IsBound as false, so Binding.Apply skips its deferred callback and Unbind does
                // not detach its handler.
                return _bindable != null && _check() ? _bindable.OnChange : null;
            }
            set
            {
                if (_bindable != null && _check())
                {
                    _bindable.OnChange = value;
                }
            }
        }

        void IBindable.AddDependency(IBindable value_)
        {
            if (_bindable != null && _check())
            {
                _bindable.AddDependency(value_);
            }
        }

        void IBindable.RemoveDependency(IBindable value_)
        {
            if (_bindable != null && _check())
            {
                _bindable.RemoveDependency(value_);
            }
        }
        #endregion // IBindable

        #region IScriptInspectable
        public object ScriptGet(object key_)
        {
            return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
        }

        public bool ScriptIsSet(object key_)
        {
            return ScriptDefault.ScriptIsSet(key_);
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            return ScriptDefault.ScriptTryGet(key_, out result_);
        }
        #endregion // IScriptInspectable

        private class NullInspectable : IScriptInspectable
        {
            object IScriptInspectable.ScriptGet(object key_)
            {
                return null;
            }

            bool IScriptInspectable.ScriptIsSet(object key_)
            {
                return false;
            }

            bool IScriptInspectable.ScriptTryGet(object key_, out object result_)
            {
                result_ = null;
                return false;
            }
        }
    }
}
