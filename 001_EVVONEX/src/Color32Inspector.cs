/*
 * Wraps a boxed Color32 as a read-only script-inspectable snapshot offering the same lower-case
 * channel keys as the getter-setter wrapper, without scope and on_change.
 */
using System;
using EVVONEX.Core.BFScript;
using UnityEngine;
using EVVONEX.Core.Values;

public class Color32Inspector : IScriptInspectable {

    Color32 _color;
    /// <summary>
    /// Unboxing copies the struct, so later changes to the source color are not seen; a null or
    /// non-Color32 argument makes the cast throw.
    /// </summary>
    public Color32Inspector(object o_) {
        _color = (Color32) o_;
    }

    public float R { get { return (_color.r / 255f); } }
    public float G { get { return (_color.g / 255f); } }
    public float B { get { return (_color.b / 255f); } }
    /// <summary>
    /// Each hue, saturation or value read runs the full HSV conversion again rather than caching
    /// it.
    /// </summary>
    public float H { get { return ColorUtils.ToHSVA(_color).h; } }
    public float S { get { return ColorUtils.ToHSVA(_color).s; } }
    public float V { get { return ColorUtils.ToHSVA(_color).v; } }
    public float A { get { return (_color.a / 255f); } }

    public object ScriptGet(object key_) {

        switch (key_?.ToString()) {
            case "a": return A;
            case "b": return B;
            case "g": return G;
            case "h": return H;
            case "r": return R;
            case "s": return S;
            case "v": return V;
        }

        // Unknown keys throw with the key text, or "<null>" when the key is null; ScriptTryGet
        // instead reports false.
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
        }

        result_ = null;
        return false;
    }
}
