/*
 * Exposes a Color32 reached through get and set delegates to scripts as float channels: red,
 * green, blue and alpha as fractions of 255, and hue, saturation and value through ColorUtils.
 * Each channel is a GetterSetter<float> built lazily, whose getter reads the live color and whose
 * setter writes a whole new color through Set. Scripts look members up by lower-case key through
 * ScriptGet, ScriptTryGet and ScriptIsSet, which list the same keys.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using UnityEngine;

public class Color32GetterSetter : GetterSetter<Color32>, IScriptInspectable {

    /// <summary>
    /// Hands strict_ to the base; every channel wrapper later reuses the base's Scope and
    /// _strictSet, so it behaves like this parent when set.
    /// </summary>
    public Color32GetterSetter(
        Func<Color32> get_,
        Action<Color32> set_,
        string scope_ = null,
        bool strict_ = true
    ) : base(get_, set_, scope_, strict_) {

    }

    /// <summary>
    /// Built on first access and cached, so later reads of R return the same wrapper; it stores no
    /// value and calls Get on each read, so it reflects the color at that moment.
    /// </summary>
    GetterSetter<float> _r;
    public IValue<float> R { get {
            return _r ?? (_r = new GetterSetter<float>(
                    get_ : () => {
                        // Scales the byte to 0..1, e.g. r = 128 reads as 128 / 255 ≈ 0.502.
                        return Get().r / 255f;
                    },
                    set_: (float f) => {
                        // Reads the current color, derives a new one from it through WithR and
                        // writes it back whole through Set, so every channel write goes through
                        // the parent's setter.
                        Set(Get().WithR(f));

                    }, scope_: Scope, strictSet_: _strictSet));
        } }

    GetterSetter<float> _g;
    public IValue<float> G { get {
            return _g ?? (_g = new GetterSetter<float>(
                    get_ : () => {
                        return Get().g / 255f;
                    },
                    set_: (float f) => {
                        Set(Get().WithG(f));

                    }, scope_: Scope, strictSet_: _strictSet));
        } }

    GetterSetter<float> _b;
    public IValue<float> B { get {
            return _b ?? (_b = new GetterSetter<float>(
                    get_ : () => {
                        return Get().b / 255f;
                    },
                    set_: (float f) => {
                        Set(Get().WithB(f));

                    }, scope_: Scope, strictSet_: _strictSet));
        } }

    GetterSetter<float> _h;
    public IValue<float> H { get {
            return _h ?? (_h = new GetterSetter<float>(
                    get_ : () => {
                        // Hue, saturation and value are not stored; each read converts the current
                        // color through ColorUtils.ToHSVA again.
                        return ColorUtils.ToHSVA(Get()).h;
                    },
                    set_: (float f) => {
                        Set(Get().WithH(f));

                    }, scope_: Scope, strictSet_: _strictSet));
        } }

    GetterSetter<float> _s;
    public IValue<float> S { get {
            return _s ?? (_s = new GetterSetter<float>(
                    get_ : () => {
                        return ColorUtils.ToHSVA(Get()).s;
                    },
                    set_: (float f) => {
                        Set(Get().WithS(f));

                    }, scope_: Scope, strictSet_: _strictSet));
        } }

    GetterSetter<float> _v;
    public IValue<float> V { get {
            return _v ?? (_v = new GetterSetter<float>(
                    get_ : () => {
                        return ColorUtils.ToHSVA(Get()).v;
                    },
                    set_: (float f) => {
                        Set(Get().WithV(f));

                    }, scope_: Scope, strictSet_: _strictSet));
        } }

    GetterSetter<float> _a;
    public IValue<float> A { get {
            return _a ?? (_a = new GetterSetter<float>(
                    get_ : () => {
                        return Get().a / 255f;
                    },
                    set_: (float f) => {
                        Set(Get().WithA(f));

                    }, scope_: Scope, strictSet_: _strictSet));
        } }

    /// <summary>
    /// Keys are matched on their ToString text and are case-sensitive, so "R" is not found; this
    /// switch, ScriptIsSet and ScriptTryGet must name the same keys.
    /// </summary>
    public object ScriptGet(object key_) {

        switch (key_?.ToString()) {
            case "a": return A;
            case "b": return B;
            case "g": return G;
            case "h": return H;
            case "r": return R;
            case "s": return S;
            case "v": return V;
            case "scope": return Scope;
            case "on_change": return OnChange;
        }

        // An unknown key throws, with the key text or "<null>" as message; callers that only probe
        // should use ScriptTryGet.
        throw new ArgumentException(key_?.ToString() ?? "<null>");
    }

    public bool ScriptIsSet(object key_) {

        switch (key_?.ToString()) {
            case "a": return true;
            case "b": return true;
            case "g": return true;
            case "h": return true;
            case "r": return true;
            case "s": return true;
            case "v": return true;
            case "scope": return true;
            case "on_change": return true;
        }

        return false;
    }

    public bool ScriptTryGet(object key_, out object result_) {

        switch (key_?.ToString()) {
            case "a": result_ = A; return true;
            case "b": result_ = B; return true;
            case "g": result_ = G; return true;
            case "h": result_ = H; return true;
            case "r": result_ = R; return true;
            case "s": result_ = S; return true;
            case "v": result_ = V; return true;
            case "scope": result_ = Scope; return true;
            case "on_change": result_ = OnChange; return true;
        }

        // The out value must be assigned on every path, so a miss yields null with false.
        result_ = null;
        return false;
    }
}
