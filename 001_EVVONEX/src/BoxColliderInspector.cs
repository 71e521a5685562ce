using System;
using UnityEngine;
using EVVONEX.Core.Values;
using EVVONEX.Core.BFScript;

public class BoxColliderInspector : IScriptInspectable
{
    private BoxCollider _box;
    private IValue<Vector3> _size;
    private IValue<Vector3> _center;

    public BoxColliderInspector(BoxCollider box_)
    {
        this._box = box_;
    }

    /// <summary>
    /// Keys are matched by their ToString text, so only "center" and "size" resolve, and any other
    /// key, including null, throws with the key text or "&lt;null&gt;" as the message.
    /// </summary>
    public object ScriptGet(object key_)
    {
        switch (key_?.ToString())
        {
            case "center":
                return this.Center;
            case "size":
                return this.Size;
            default:
                throw new ArgumentException(key_?.ToString() ?? "<null>");
        }
    }

    /// <summary>
    /// Reports true for exactly the two keys that ScriptGet and ScriptTryGet accept.
    /// </summary>
    public bool ScriptIsSet(object key_)
    {
        switch (key_?.ToString())
        {
            case "center":
                return true;
            case "size":
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns false and sets result_ to null instead of throwing for an unknown or null key.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_?.ToString())
        {
            case "center":
                result_ = this.Center;
                return true;
            case "size":
                result_ = this.Size;
                return true;
            default:
                result_ = null;
                return false;
        }
    }

    /// <summary>
    /// Built once and cached in _size, so every read returns the same wrapper, whose guard re-tests
    /// _box for null on each call.
    /// </summary>
    public IValue<Vector3> Size => this._size ??=
        new CheckedValue<Vector3>(() => this._box != null, new Vector3GetterSetter(() => this._box.size, v => this._box.size = v, "UX", true), default);

    public IValue<Vector3> Center => this._center ??=
        new CheckedValue<Vector3>(() => this._box != null, new Vector3GetterSetter(() => this._box.center, v => this._box.center = v, "UX", true), default);

    /// <summary>
    /// Returns null for null or any non-BoxCollider object.
    /// </summary>
    public static IScriptInspectable Create(object object_)
    {
        BoxCollider box_ = object_ as BoxCollider;
        return box_ != null ? (IScriptInspectable)new BoxColliderInspector(box_) : (IScriptInspectable)null;
    }
}
