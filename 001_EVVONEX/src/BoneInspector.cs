/*
 * Resolves script keys to child GameObjects of a scriptable UX object, first mapping each key
 * through the bone aliases of its proto model and caching the result per key. All three script
 * methods go through GetBone, so a key counts as set whenever it resolves to an object.
 */
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using UnityEngine;

public class BoneInspector : IScriptInspectable
{
    #region INIT<><><><><><><><>
    private ScriptableUXObject _uxObject;
    private Dictionary<string, string> _aliases;
    #endregion

    #region SCRIPTING<><><><><><><><>
    public BoneInspector(ScriptableUXObject uxObject_)
    {
        _uxObject = uxObject_;
        _aliases = _uxObject.Proto?.Model?.Bones;
    }

    public object ScriptGet(object key_)
    {
        return GetBone(key_);
    }

    public bool ScriptIsSet(object key_)
    {
        return HasBone(key_);
    }

    public bool ScriptTryGet(object key_, out object result_)
    {
        return TryGetBone(key_, out result_);
    }
    #endregion

    #region METHODS<><><><><><><><>
    Dictionary<string, GameObject> _bones = new Dictionary<string, GameObject>();

    public object GetBone(object key_)
    {
        if (key_ == null)
            return null;

        var key = key_.ToString();
        return
            _bones
            .GetOrCreate(
                key,
                () =>
                {
                    // A key with no alias keeps its own name; an empty resolved name yields null,
                    // and a name with no matching child falls back to the object's own GameObject.
                    key = _aliases.GetOrDefault(key, key);
                    if (key.IsNullOrEmpty()) return null;
                    return
                        _uxObject.GameObject.GetNamedChild(key) ??
                        _uxObject.GameObject;
                });
    }

    public bool TryGetBone(object key_, out object result_)
    {
        result_ = GetBone(key_);
        return result_ != null;
    }

    public bool HasBone(object key_)
    {
        return GetBone(key_) != null;
    }
    #endregion
}
