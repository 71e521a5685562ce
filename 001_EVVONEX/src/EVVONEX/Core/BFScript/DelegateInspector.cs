/*
 * Adapts caller-supplied delegates to IScriptInspectable, so scripts can read values by key. The
 * get delegate is required. Is-set and try-get fall back to defaults built on it, and the explicit
 * interface methods simply forward to whichever delegates are stored.
 */
namespace EVVONEX.Core.BFScript
{
    using System;

    public class DelegateInspector : IScriptInspectable
    {
        public delegate object GetDelegate(object key_);
        public delegate bool IsSetDelegate(object key_);
        public delegate bool TryGetDelegate(object key_, out object result_);

        GetDelegate _get;
        IsSetDelegate _isSet;
        TryGetDelegate _tryGet;

        public DelegateInspector(GetDelegate get_, IsSetDelegate isSet_ = null, TryGetDelegate tryGet_ = null)
        {
            if (get_ == null) throw new ArgumentNullException("get_");
            _get = get_;
            // A missing is-set delegate falls back to calling get, so get runs once for each
            // check.
            _isSet = isSet_ ?? _defaultIsSet;
            _tryGet = tryGet_ ?? _defaultTryGet;
        }

        /// <summary>
        /// A key is counted as set only when get returns non-null, so a key holding a real null
        /// reads as unset.
        /// </summary>
        bool _defaultIsSet(object key_)
        {
            return _get(key_) != null;
        }

        /// <summary>
        /// For example, if get returns null for a key, the result is null and this returns false,
        /// the same as for an absent key.
        /// </summary>
        bool _defaultTryGet(object key_, out object result_)
        {
            result_ = _get(key_);
            return result_ != null;
        }
        #region IScriptInspectable
        object IScriptInspectable.ScriptGet(object key_)
        {
            return _get(key_);
        }


        bool IScriptInspectable.ScriptIsSet(object key_)
        {
            return _isSet(key_);
        }

        bool IScriptInspectable.ScriptTryGet(object key_, out object result_)
        {
            return _tryGet(key_, out result_);
        }
        #endregion
    }
}
