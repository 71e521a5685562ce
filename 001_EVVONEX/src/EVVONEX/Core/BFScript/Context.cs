namespace EVVONEX.Core.BFScript
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A layered scope. A name is looked up in the values set here, then in each layer in the
    /// order given (constructor layers first, imported ones after). A dictionary layer is read by
    /// its keys; any other layer through its script inspector.
    /// </summary>
    public class Context : IScriptInspectable
    {
        Dictionary<string, object> _values = new Dictionary<string, object>();
        List<object> _layers = new List<object>();

        public Context(params object[] layers_)
        {
            if (layers_ != null)
            {
                foreach (var layer in layers_) Import(layer);
            }
        }

        /// <summary>
        /// A null layer is skipped.
        /// </summary>
        public void Import(object layer_)
        {
            object layer = layer_ as IDictionary ?? (object)layer_.AsScriptInspectable();
            if (layer != null) _layers.Add(layer);
        }

        public void Set(string name_, object value_)
        {
            _values[name_] = value_;
        }

        public void Set(IEnumerable<string> names_, object value_)
        {
            foreach (var name in names_) _values[name] = value_;
        }

        /// <summary>
        /// The getter is called on every read of the name.
        /// </summary>
        public void SetGetter(string name_, Func<object> get_)
        {
            _values[name_] = new DeferredValue { Get = get_ };
        }

        /// <summary>
        /// Removes a value set here; the layers are left alone.
        /// </summary>
        public void Clear(string name_)
        {
            _values.Remove(name_);
        }

        public bool TryGet(object key_, out object result_)
        {
            return ScriptTryGet(key_, out result_);
        }

        public object ScriptGet(object key_)
        {
            object result;
            if (!ScriptTryGet(key_, out result)) throw new KeyNotFoundException("'{0}' is not set in the context".Fmt(key_));
            return result;
        }

        public bool ScriptIsSet(object key_)
        {
            object result;
            return ScriptTryGet(key_, out result);
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            var name = key_ == null ? null : key_.ToString();
            if (name != null && _values.TryGetValue(name, out result_))
            {
                var deferred = result_ as DeferredValue;
                if (deferred != null) result_ = deferred.Get();
                return true;
            }
            foreach (var layer in _layers)
            {
                var dictionary = layer as IDictionary;
                if (dictionary == null ? ((IScriptInspectable)layer).ScriptTryGet(key_, out result_) : dictionary.TryGetValue(name, out result_)) return true;
            }
            result_ = null;
            return false;
        }

        class DeferredValue
        {
            public Func<object> Get;
        }
    }
}
