/*
 * Gives LocalizedString a null-or-empty check and wraps an IFormattable so BFScript can format it
 * in the locale culture under the key "format". Format is found by reflection once and shared by
 * all instances. Each instance builds its ScriptFunction on first lookup. ScriptGet throws on
 * unknown keys, while ScriptIsSet and ScriptTryGet report that the key is absent.
 */
using System;
using System.Reflection;
using EVVONEX;
using EVVONEX.Core.BFScript;
using UnityEngine;

namespace EVVONEX.Core.Localization {
    public static class LocalizationHelpers {
        public static bool IsNullOrEmpty(this LocalizedString this_) {
            // Null, the shared Empty instance and any value that converts to an empty string all
            // count as empty. The reference check runs before the string cast.
            return (this_ == null || ReferenceEquals(this_, LocalizedString.Empty) || (string)this_ == string.Empty);
        }
    }

    public class IFormattableInspector : IScriptInspectable {
        IFormattable _formattable;
        static MethodInfo _ScriptMethod_Format_info_;
        ScriptFunction _ScriptMethod_Format;
        /// <summary>
        /// Has one slot, matching Format's single optional parameter.
        /// </summary>
        static object[] _ScriptMethod_Format_default_params_ = new object[1];

        public IFormattableInspector(object obj_) {
            // An argument that is not IFormattable leaves _formattable null.
            _formattable = (obj_ as IFormattable);
        }

        public string Format(string format_ = null) {
            return _formattable.ToString(format_, LocalizedString.LocaleCultureInfo);
        }

        ScriptFunction ScriptMethod_Format{
            get {
                // Stored in a static field, so only the first lookup does the reflection.
                _ScriptMethod_Format_info_ = _ScriptMethod_Format_info_ ?? GetType().GetMethod<Func<string, string>> ("Format", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                _ScriptMethod_Format = _ScriptMethod_Format ?? ScriptFunction.Create(this, _ScriptMethod_Format_info_, _ScriptMethod_Format_default_params_, true, false);
                return _ScriptMethod_Format;
            }
        }
        public object ScriptGet(object key_) {
            switch (key_ != null ? key_.ToString() : null) {
                case "format": return this.ScriptMethod_Format;

                default: throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
            }
        }
        public bool ScriptIsSet(object key_) {
            switch (key_ != null ? key_.ToString() : null) {
                case "format": return true;

                default: return false;
            }
        }
        public bool ScriptTryGet(object key_, out object result_) {
            switch (key_ != null ? key_.ToString() : null) {
                case "format": result_ = this.ScriptMethod_Format; return true;

                default: result_ = null; return false;
            }
        }
    }
}
