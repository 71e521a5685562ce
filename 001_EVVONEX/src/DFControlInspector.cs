/*
 * Exposes a dfControl GUI control to scripts as a keyed property bag. ScriptGet, ScriptIsSet and
 * ScriptTryGet map fixed key strings to control properties, and pass any other key to the
 * inspectable of the control's game object. Each property is built on first read as a CheckedValue
 * that reads and writes only while a control is present, and is then cached in its field. Where a
 * change event is supplied, it is subscribed once at build time and forwarded to the value's
 * OnChange. Create keeps one inspector per control by storing it in the control's BFInspector
 * slot.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using UnityEngine;

public partial class DFControlInspector : IScriptInspectable
{
    /// <summary>
    /// The reflected WorldPosition method is shared by all instances, found once with the
    /// Func&lt;object, Camera, FVector3&gt; signature.
    /// </summary>
    private static System.Reflection.MethodInfo _ScriptMethod_WorldPosition_info_;
    /// <summary>
    /// One default-argument slot handed to ScriptFunction.Create together with the reflected
    /// method.
    /// </summary>
    private static object[] _ScriptMethod_WorldPosition_default_params_ = new object[1];
    /// <summary>
    /// Per-instance script function bound to this inspector, built on first read of "world_pos".
    /// </summary>
    private EVVONEX.Core.BFScript.ScriptFunction _ScriptMethod_WorldPosition;
    private ScriptFunction ScriptMethod_WorldPosition
    {
        get
        {
            _ScriptMethod_WorldPosition_info_ = _ScriptMethod_WorldPosition_info_ ?? this.GetType().GetMethod<System.Func<object, UnityEngine.Camera, FVector3>>("WorldPosition", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);
            _ScriptMethod_WorldPosition = _ScriptMethod_WorldPosition ?? ScriptFunction.Create(this, _ScriptMethod_WorldPosition_info_, _ScriptMethod_WorldPosition_default_params_, true, false);
            return _ScriptMethod_WorldPosition;
        }
    }

    /// <summary>
    /// Looked up through GuiHelper on every read, not cached.
    /// </summary>
    public DialogBase Dialog { get { return GuiHelper.GetDialog(_control); } }
    private dfControl _control;
    protected IScriptInspectable _default;
    private Getter<DialogBase> _dialog;

    public DFControlInspector(object control_)
    {
        // A null argument is kept as null; an object that is not a dfControl makes this cast
        // throw.
        _control = (dfControl)control_;
        // Fallback inspectable for keys this class does not handle; null when there is no control
        // or no game object.
        _default = _control != null && _control.gameObject != null ? _control.gameObject.AsScriptInspectable() : null;
    }

    #region IScriptInspectable

    public object ScriptGet(object key_)
    {
        // Keys are compared by their string form, so a null key matches no case and goes to the
        // fallback.
        switch (key_ != null ? key_.ToString() : null)
        {
            case "camera": return Camera;
            case "click_sound": return ClickSound;
            case "dialog": return Dialog;
            case "enabled": return Enabled;
            case "game_object": return _default;
            case "height": return Height;
            case "interactive": return Interactive;
            case "opacity": return Opacity;
            case "position": return Position;
            case "relative_position": return RelativePosition;
            case "screen_pos": return ScreenPosition;
            case "screen_rect": return ScreenRect;
            case "size": return Size;
            case "visible": return Visible;
            case "width": return Width;
            // Returns a callable script function, not a position, so the script supplies z and
            // optionally a camera.
            case "world_pos": return ScriptMethod_WorldPosition;
            case "zorder": return ZOrder;
        }
        // Null when there is no fallback inspectable.
        return _default.AsScriptInspectable()?.ScriptGet(key_);
    }

    public bool ScriptIsSet(object key_)
    {
        switch (key_ != null ? key_.ToString() : null)
        {
            case "camera": return true;
            case "click_sound": return true;
            case "dialog": return true;
            case "enabled": return true;
            case "game_object": return true;
            case "height": return true;
            case "interactive": return true;
            case "opacity": return true;
            case "position": return true;
            case "relative_position": return true;
            case "screen_pos": return true;
            case "screen_rect": return true;
            case "size": return true;
            case "visible": return true;
            case "width": return true;
            case "world_pos": return true;
            case "zorder": return true;
        }
        // Short-circuits so that a missing fallback reports unset.
        return _default != null && _default.AsScriptInspectable().ScriptIsSet(key_);
    }

    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_ != null ? key_.ToString() : null)
        {
            case "camera": result_ = Camera; return true;
            case "click_sound": result_ = ClickSound; return true;
            case "dialog": result_ = Dialog; return true;
            case "enabled": result_ = Enabled; return true;
            case "game_object": result_ = _default; return true;
            case "height": result_ = Height; return true;
            case "interactive": result_ = Interactive; return true;
            case "opacity": result_ = Opacity; return true;
            case "position": result_ = Position; return true;
            case "relative_position": result_ = RelativePosition; return true;
            case "screen_pos": result_ = ScreenPosition; return true;
            case "screen_rect": result_ = ScreenRect; return true;
            case "size": result_ = Size; return true;
            case "visible": result_ = Visible; return true;
            case "width": result_ = Width; return true;
            case "world_pos": result_ = ScriptMethod_WorldPosition; return true;
            case "zorder": result_ = ZOrder; return true;
        }
        // Unknown keys are answered by the fallback when it exists; otherwise the result is null
        // with false.
        var di_ = _default.AsScriptInspectable();
        if (di_ != null)
            return di_.ScriptTryGet(key_, out result_);
        result_ = null;
        return false;
    }

    // A subclass's own key (own_, null when the key is not its own) answered first; any other key is the control's.
    protected object ScriptGet(System.Func<object> own_, object key_)
    {
        return own_ != null ? own_() : ScriptGet(key_);
    }

    protected bool ScriptIsSet(System.Func<object> own_, object key_)
    {
        return own_ != null || ScriptIsSet(key_);
    }

    protected bool ScriptTryGet(System.Func<object> own_, object key_, out object result_)
    {
        // No own value means the key belongs to the control, so the base lookup decides both
        // result and return value.
        if (own_ == null)
            return ScriptTryGet(key_, out result_);
        result_ = own_();
        return true;
    }

    #endregion

    #region Script Properties, Functions

    public UnityEngine.Vector3 ScreenPosition
    {
        get
        {
            // No control yields the origin, not an error.
            if (_control == null) return Vector3.zero;
            var _manager = _control.GetManager();
            // The absolute position is the top-left corner in GUI units; adding half the size
            // moves it to the centre.
            Vector3 v = _control.GetAbsolutePosition();
            v.x += _control.Width / 2;
            v.y += _control.Height / 2;
            Vector2 _size = _manager.GetScreenSize();
            Camera _camera = Camera.main;
            // Scales GUI units to camera pixels. Example: GUI screen 1280x720, camera 1920x1080,
            // control at (100,50) sized 200x100 gives centre (200,100), then pixels (300,150), and
            // after the flip below y = 1080-150 = 930.
            v.x = (v.x * _camera.pixelWidth) / _size.x;
            v.y = (v.y * _camera.pixelHeight) / _size.y;
            // GUI y grows downward while screen y grows upward, so y is measured from the bottom.
            v.y = _camera.pixelHeight - v.y;
            // z holds the control's draw order, not a depth.
            v.z = _control.ZOrder;
            return v;
        }
    }

    public UnityEngine.Rect ScreenRect
    {
        get
        {
            // An empty Rect when there is no control.
            return _control != null ? _control.GetScreenRect() : new Rect();
        }
    }

    public UnityEngine.Camera Camera
    {
        get
        {
            return _control != null ? _control.GetCamera() : null;
        }
    }

    public FVector3 WorldPosition(object z_, UnityEngine.Camera camera_ = null)
    {
        if (_control != null)
        {
            // Falls back to the main camera when none is passed, matching the camera
            // ScreenPosition scales by.
            camera_ = camera_ ?? Camera.main;
            var v = this.ScreenPosition;
            // ScreenToWorldPoint reads z as distance from the camera, so subtracting the camera's
            // z gives world z equal to z_ for a camera facing +z without rotation.
            v.z = z_.ToFixedPointNumber().ToFloat() - camera_.transform.position.z;
            return camera_.ScreenToWorldPoint(v).ToFVector3();
        }
        // Default vector when there is no control.
        return default(FVector3);
    }

    public IValue<bool> Enabled
    {
        get
        {
            // Built once and cached in _enabled. The third lambda subscribes the CheckedValue to
            // IsEnabledChanged so scripts see changes made elsewhere.
            return _enabled = _enabled ?? this.Expose(
                () => _control.IsEnabled,
                (b) => GuiHelper.SetEnabled(_control, b),
                (b) => _control.IsEnabledChanged += b);
        }
    }
    private CheckedValue<bool> _enabled;

    public IValue<bool> Visible
    {
        get
        {
            return _visible = _visible ?? this.Expose(
                () => _control.IsVisible,
                (b) => GuiHelper.SetVisible(_control, b),
                (b) => _control.IsVisibleChanged += b);
        }
    }
    private CheckedValue<bool> _visible;

    public IValue<bool> Interactive
    {
        get
        {
            // No change event is bound, so script bindings are not told when IsInteractive changes
            // elsewhere.
            return _interactive = _interactive ?? this.Expose(
                () => _control.IsInteractive,
                (b) => _control.IsInteractive = b);
        }
    }
    private CheckedValue<bool> _interactive;

    public IValue<float> Opacity
    {
        get
        {
            return _opacity = _opacity ?? this.Expose(
                () => _control.Opacity,
                (f) => GuiHelper.SetOpacity(_control, f),
                (b) => _control.OpacityChanged += b);
        }
    }
    private CheckedValue<float> _opacity;

    public IValue<float> Width
    {
        get
        {
            // Width and Height have no change binding; size changes are reported through Size
            // instead.
            return _width = _width ?? this.Expose(
                () => _control.Width,
                (f) => _control.Width = f);
        }
    }
    private CheckedValue<float> _width;

    public IValue<float> Height
    {
        get
        {
            return _height = _height ?? this.Expose(
                () => _control.Height,
                (f) => _control.Height = f);
        }
    }
    private CheckedValue<float> _height;

    public IValue<Vector3> Position
    {
        get
        {
            // The value is a Vector3 but PositionChanged carries Vector2, hence the explicit
            // handler type argument.
            return _position = _position ?? this.ExposeV3<Vector2>(
                () => _control.Position,
                (v) => { _control.Position = v; },
                (b) => _control.PositionChanged += b);
        }
    }
    private CheckedValue<Vector3> _position;

    public IValue<Vector3> RelativePosition
    {
        get
        {
            // Bound to no change event.
            return _relativePosition = _relativePosition ?? this.ExposeV3(
                () => _control.RelativePosition,
                (v) => _control.RelativePosition = v);
        }
    }
    private CheckedValue<Vector3> _relativePosition;

    public IValue<Vector2> Size
    {
        get
        {
            return _size = _size ?? this.ExposeV2(
                () => _control.Size,
                (v) => _control.Size = v,
                (b) => _control.SizeChanged += b);
        }
    }
    private CheckedValue<Vector2> _size;

    public IValue<int> ZOrder
    {
        get
        {
            // Writes go through GuiHelper.SetZOrder rather than the control's setter.
            return _zorder = _zorder ?? this.Expose(
                () => _control.ZOrder,
                (i) => GuiHelper.SetZOrder(_control, i),
                (b) => _control.ZOrderChanged += b);
        }
    }
    private CheckedValue<int> _zorder;

    public IValue<string> ClickSound
    {
        get
        {
            // Bound to no change event.
            return _clickSound = _clickSound ?? this.Expose(
                () => _control.ClickSound,
                (s) => _control.ClickSound = s);
        }
    }
    private CheckedValue<string> _clickSound;

    #endregion

    #region Inspector Factory

    public static IScriptInspectable Create(object object_)
    {
        // Returns the inspector already stored on the control if there is one, so repeated calls
        // share one instance and its cached values.
        return CreateInspector(object_, (o) => { return new DFControlInspector(o); });
    }

    protected static IScriptInspectable CreateInspector<T>(object object_, System.Func<object, T> new_) where T : DFControlInspector
    {
        IScriptInspectable inspector_ = null;
        var obj_ = object_ as dfControl;
        if (object_ != null)
        {
            // The factory runs only when BFInspector is empty; whatever is already stored is kept,
            // even an inspector of another type.
            obj_.BFInspector = (object)obj_.BFInspector ?? (object)new_(object_);
            // Null if the stored object does not implement IScriptInspectable.
            inspector_ = obj_.BFInspector as IScriptInspectable;
        }
        return inspector_;
    }

    /// <summary>
    /// Gate used by every checked getter, setter and CheckedValue in this class.
    /// </summary>
    private bool _check()
    {
        return _control != null;
    }

    protected System.Action<T> Check<T>(System.Action<T> action_)
    {
        // Drops the write silently when there is no control.
        return (T v) => { if (_check()) action_(v); };
    }

    protected System.Func<T> Check<T>(System.Func<T> func_)
    {
        // Reads give default(T) when there is no control, for example 0 for Width or null for
        // ClickSound.
        return () => _check() ? func_() : default(T);
    }

    protected CheckedValue<T> Check<T, B>(IValue<T> value_, System.Action<global::PropertyChangedEventHandler<B>> bind_ = null)
    {
        // The CheckedValue consults _check on each access, so a value outlives its control without
        // throwing.
        var cv_ = new CheckedValue<T>(_check, value_);
        // The change event is subscribed only when a control exists at build time; a value built
        // without one never gets notifications.
        if (bind_ != null && _control != null)
            bind_(Bind<B>(cv_));
        return cv_;
    }

    protected CheckedValue<T> Expose<T>(System.Func<T> get_, System.Action<T> set_, System.Action<global::PropertyChangedEventHandler<T>> bind_ = null)
    {
        // Unlike the vector and colour variants, get_ and set_ are not wrapped in Check here; the
        // CheckedValue gate is the only guard.
        return Check(new GetterSetter<T>(get_, set_, "UX", true), bind_);
    }

    protected CheckedValue<Vector2> ExposeV2(System.Func<Vector2> get_, System.Action<Vector2> set_, System.Action<global::PropertyChangedEventHandler<Vector2>> bind_ = null)
    {
        return Check<Vector2, Vector2>(new Vector2GetterSetter(Check(get_), Check(set_), "UX", true), bind_);
    }

    protected CheckedValue<Vector3> ExposeV3(System.Func<Vector3> get_, System.Action<Vector3> set_, System.Action<global::PropertyChangedEventHandler<Vector3>> bind_ = null)
    {
        return Check<Vector3, Vector3>(new Vector3GetterSetter(Check(get_), Check(set_), "UX", true), bind_);
    }

    protected CheckedValue<Vector3> ExposeV3<T>(System.Func<Vector3> get_, System.Action<Vector3> set_, System.Action<global::PropertyChangedEventHandler<T>> bind_ = null)
    {
        // T is the change event's payload type, which may differ from Vector3 as it does for
        // Position.
        return Check<Vector3, T>(new Vector3GetterSetter(Check(get_), Check(set_), "UX", true), bind_);
    }

    protected CheckedValue<Color32> ExposeColor(System.Func<Color32> get_, System.Action<Color32> set_, System.Action<global::PropertyChangedEventHandler<Color32>> bind_ = null)
    {
        return Check<Color32, Color32>(new Color32GetterSetter(Check(get_), Check(set_), "UX", true), bind_);
    }

    /// <summary>
    /// One handler per bindable value, created on first Bind.
    /// </summary>
    private System.Collections.Generic.Dictionary<EVVONEX.Core.Values.IBindable, System.Delegate> _changeHandlers;

    private global::PropertyChangedEventHandler<T> Bind<T>(EVVONEX.Core.Values.IBindable bindable_)
    {
        // Allocated lazily, so inspectors with no bound values carry no dictionary.
        _changeHandlers = _changeHandlers ?? new System.Collections.Generic.Dictionary<EVVONEX.Core.Values.IBindable, System.Delegate>();
        System.Delegate d_ = null;
        if (!_changeHandlers.TryGetValue(bindable_, out d_))
            _changeHandlers[bindable_] = d_ = new global::PropertyChangedEventHandler<T>((c, v) => bindable_.OnChange.Invoke());
        // Repeated calls for the same bindable return the same delegate instance.
        return (global::PropertyChangedEventHandler<T>)d_;
    }

    #endregion
}
