// Stand-in for iTween (the game's copy, which takes C# delegates for onstart/onupdate/oncomplete).
using System;
using System.Collections;
using UnityEngine;

/// <summary>One running tween: a component on the target that steps in Update and removes itself when done.</summary>
public class iTween : MonoBehaviour
{
    public enum EaseType { easeOutExpo, easeOutQuart, easeOutElastic, easeOutBounce }

    enum Kind { Value, Scale, Rotate }

    Kind _kind;
    string _name;
    object _from, _to;
    float _delay, _time, _elapsed;
    EaseType _ease;
    Delegate _onStart, _onUpdate, _onComplete;
    bool _started;

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable(args.Length / 2);
        // Pairs are read two at a time, so an odd last argument is silently dropped in this stub.
        // iTween instead logs an error and returns null when the count is odd.
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    /// <summary>Tweens "from" to "to" (float or any number, Vector3, Color) and hands each value to "onupdate".</summary>
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args, args["to"]); }

    /// <summary>Tweens the target's local scale to "scale".</summary>
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args, args["scale"]); }

    /// <summary>Tweens the target's rotation (Euler angles, the shorter way round) to "rotation".</summary>
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, Kind.Rotate, args, args["rotation"]); }

    public static void Stop(GameObject target) { StopByName(target, null); }

    /// <summary>Stops the target's tweens of that "name" (all of them when name is null); none completes.</summary>
    public static void StopByName(GameObject target, string name)
    {
        foreach (var tween in target.GetComponents<iTween>())
        {
            if (name != null && tween._name != name) continue;
            tween.enabled = false;
            Destroy(tween);
        }
    }

    static void Launch(GameObject target, Kind kind, Hashtable args, object to)
    {
        var tween = target.AddComponent<iTween>();
        tween._kind = kind;
        tween._name = args["name"] as string;
        tween._from = args["from"];
        tween._to = to;
        tween._delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween._time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween._ease = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
        tween._onStart = args["onstart"] as Delegate;
        tween._onUpdate = args["onupdate"] as Delegate;
        tween._onComplete = args["oncomplete"] as Delegate;
        if (kind == Kind.Value && !(to is Vector3 || to is Color))
        {
            tween._from = Convert.ToSingle(tween._from);
            tween._to = Convert.ToSingle(to);
        }
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed < _delay) return;
        if (!_started)
        {
            _started = true;
            if (_kind == Kind.Scale) _from = transform.localScale;
            else if (_kind == Kind.Rotate) _from = transform.eulerAngles;
            Call(_onStart, null);
        }
        float t = _time > 0f ? Math.Min((_elapsed - _delay) / _time, 1f) : 1f;
        object value = Interpolate(_from, _to, Ease(_ease, t), _kind == Kind.Rotate);
        if (_kind == Kind.Scale) transform.localScale = (Vector3)value;
        else if (_kind == Kind.Rotate) transform.eulerAngles = (Vector3)value;
        else Call(_onUpdate, value);
        if (t < 1f) return;
        enabled = false;
        Destroy(this);
        Call(_onComplete, null);
    }

    static void Call(Delegate d, object value)
    {
        if (d is Action a) a();
        else if (d is Action<float> f) f((float)value);
        else if (d is Action<Vector3> v) v((Vector3)value);
        else if (d is Action<Color> c) c((Color)value);
    }

    static object Interpolate(object from, object to, float e, bool angles)
    {
        if (from is float f) return f + ((float)to - f) * e;
        if (from is Color c) return c + ((Color)to - c) * e;
        Vector3 a = (Vector3)from, b = (Vector3)to;
        if (angles) b = new Vector3(a.x + Turn(a.x, b.x), a.y + Turn(a.y, b.y), a.z + Turn(a.z, b.z));
        return a + (b - a) * e;
    }

    static float Turn(float from, float to)
    {
        float d = (to - from) % 360f;
        return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
    }

    static float Ease(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.easeOutQuart:
                return 1f - (float)Math.Pow(1f - t, 4);
            case EaseType.easeOutElastic:
                if (t <= 0f || t >= 1f) return t;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * (2 * Math.PI) / 0.3) + 1);
            case EaseType.easeOutBounce:
                if (t < 1 / 2.75f) return 7.5625f * t * t;
                if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                if (t < 2.5 / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
            default:
                return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
        }
    }
}
