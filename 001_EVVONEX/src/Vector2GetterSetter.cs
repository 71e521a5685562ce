/*
 * Wraps a Vector2 getter and setter and exposes x and y to scripts as float GetterSetters created
 * on first use. Each channel reads through Get and writes by setting the whole vector with only
 * its own component replaced. Scope set on the vector is pushed to whichever channels already
 * exist.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using UnityEngine;

public class Vector2GetterSetter : GetterSetter<Vector2>, IScriptInspectable
{
    private GetterSetter<float> _x;
    private GetterSetter<float> _y;

    /// <summary>
    /// The strictness passed goes to the base, and the x and y channels share it.
    /// </summary>
    public Vector2GetterSetter(Func<Vector2> get_, Action<Vector2> set_, string scope_ = null, bool strict_ = true) : base(get_, set_, scope_, strict_) {
    }

    public object ScriptGet(object key_) {
        switch (key_?.ToString()) {
            case "on_change":  return OnChange;
            case "scope":  return Scope;
            case "x":  return X;
            case "y":  return Y;
            // Unlike ScriptTryGet, which returns false, an unknown or null key throws here, with
            // "<null>" as the message for a null key.
            default:  throw new ArgumentException(key_?.ToString() ?? "<null>");
        }
    }

    public bool ScriptIsSet(object key_) {
        switch (key_?.ToString()) {
            case "on_change":  return true;
            case "scope":  return true;
            case "x":  return true;
            case "y":  return true;
        }
        return false;
    }

    public bool ScriptTryGet(object key_, out object result_) {
        switch (key_?.ToString()) {
            case "on_change":  result_ = OnChange;  return true;
            case "scope":  result_ = Scope;  return true;
            case "x":  result_ = X;  return true;
            case "y":  result_ = Y;  return true;
        }
        result_ = null;
        return false;
    }

    public IValue<float> X {
        get {
            // The channel is built once with the current Scope. Example: with the vector at (3,
            // 4), setting X to 7 calls Set with (7, 4); y is read fresh from Get at that moment.
            return _x ?? (_x = new GetterSetter<float>(() => Get().x, delegate(float v) {
                Set(Get().WithX(v));
            }, Scope, _strictSet));
        }
    }

    public IValue<float> Y {
        get {
            return _y ?? (_y = new GetterSetter<float>(() => Get().y, delegate(float v) {
                Set(Get().WithY(v));
            }, Scope, _strictSet));
        }
    }

    public override string Scope {
        get { return base.Scope; }
        set {
            base.Scope = value;
            // Channels not yet created pick up the scope later, because the X and Y getters pass
            // Scope when they build them.
            if (_x != null) {
                _x.Scope = value;
            }
            if (_y != null) {
                _y.Scope = value;
            }
        }
    }
}
