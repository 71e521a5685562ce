/*
 * Builds and drives the Unity scene object for one UX entity from its prototype. It loads the
 * base, attachment and animation prefabs (directly, through an optional cache provider, or by
 * reusing a pooled instance) and assembles them only after every pending load has reported back.
 * When Start runs, it binds script-visible values such as Transform, Visible, Tint, Layer and the
 * texture indices to the Unity objects through change handlers. Update integrates Velocity into
 * the transform and applies deferred collider resizing, while scripts reach members through the
 * ScriptGet family of key lookups. Destroy returns pooled objects to a static per-prefab queue and
 * releases loaded references.
 */
using System;
using System.Linq;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Core.Values;
using EVVONEX.Unity;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Implements IScriptInspectable so scripts can read members by string key, and FXEffect.Handler so
/// effects can be started on it. The renderer, animation table, FX handler and bone inspector are
/// filled only in Start, so code that needs them must run after it.
/// </summary>
public class ScriptableUXObject : UXObject, IScriptInspectable, FXEffect.Handler {
    /// <summary>
    /// Supplies optional shared caches for the three kinds of prefab. Loads go through them with
    /// this object as the reference holder, and Destroy hands the same object to ReleaseReferences.
    /// A null cache property makes RequestAssets fall back to AssetManager for that kind only.
    /// </summary>
    public interface ICacheProvider {
        AssetCache BasePrefabCache { get; }
        AssetCache AttachmentPrefabCache { get; }
        AssetCache AnimationPrefabCache { get; }

        void ReleaseReferences (object refHolder_);
    }

    /// <summary>
    /// InitializeInt checks this context key only when no provider was passed to the constructor; a
    /// stored value that is not an ICacheProvider becomes null through the 'as' cast.
    /// </summary>
    public const string CacheProviderContextKey = "cache_provider";

    private GameObject _gameObject;
    private GameObject _model;
    protected Renderer _renderer;
    private BFTextureCrossfader _textureCrossfader;
    private Material _tintedMaterial;
    private OnUnityEventComponent _events;
    protected Material _lightProbeMaterial;
    /// <summary>
    /// True while RequestAssets is still issuing requests, so a callback that fires synchronously
    /// inside that loop cannot start assembly before every request has been registered.
    /// </summary>
    private bool _requestingAssets;
    /// <summary>
    /// True from the moment a base prefab is requested until OnBaseAssetLoaded runs. It is cleared
    /// even if the loaded prefab is null, which lets assembly go ahead with a placeholder object.
    /// </summary>
    private bool _waitingForGameObjectPrefab;
    private GameObject _gameObjectPrefab;
    private List<IAssetRequest> _pendingRequests = new List<IAssetRequest>();
    protected BoneInspector _bones;
    /// <summary>
    /// Animation prefab names in request order, so SetupAnimations copies clips in a fixed order
    /// that does not depend on dictionary enumeration.
    /// </summary>
    private List<string> _animationPrefabNames = new List<string>();
    /// <summary>
    /// The prefab maps use a null value to mean 'still loading'. OnAssetLoadComplete waits while
    /// any null remains, and failed loads are removed rather than left null.
    /// </summary>
    private Dictionary<string, GameObject> _animationPrefabs = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> _attachmentPrefabs = new Dictionary<string, GameObject> ();
    private List<string> _loadedAudioControllers = new List<string>();
    /// <summary>
    /// Scratch list reused by IsIdling so it does not allocate on each call; it is cleared at the
    /// start of every call.
    /// </summary>
    private List<AnimationState> _validAnims = new List<AnimationState>();
    /// <summary>
    /// Prefab name used as the pool key. It is non-empty only for pooled prototypes, and Destroy
    /// sets it back to null after enqueuing.
    /// </summary>
    private string _pool;
    private Action _onStart;
    private string _idleAnimName;
    private string _layer;
    public GetterSetter<string> Layer;
    private FXEffectHandler _FXHandler;
    protected Dictionary<string, AnimationInfo> _animations;
    private ICacheProvider _cacheProvider;
    /// <summary>
    /// Lazily created scene root that parents pooled instances created through SetupGameObject; it
    /// is shared by all instances.
    /// </summary>
    private static GameObject _poolObject_;

    /// <summary>
    /// Script-bindable values. Start subscribes change handlers that push them to the game object,
    /// the renderer material or the texture crossfader, and the first pushes in Start apply any
    /// changes made before it.
    /// </summary>
    public VarValue<bool> Visible = new VarValue<bool> (true);

    public ScriptColor Tint = new ScriptColor ();
    public ScriptColor HomeTint = new ScriptColor ();

    public ScriptTransform Transform = new ScriptTransform ();
    public ScriptTransform HomeTransform = new ScriptTransform ();
    /// <summary>
    /// Per-second rates for position, rotation and scale, which Update integrates.
    /// </summary>
    public ScriptTransform Velocity = new ScriptTransform ();

    public Dictionary<string, GameObject> Attachments = new Dictionary<string, GameObject>();
    public Dictionary<string, ScriptableUXLight> Lights = new Dictionary<string, ScriptableUXLight>();

    public VarValue<int> MainTextureIndex = new VarValue<int> (0);
    /// <summary>
    /// The alternate index starts at -1, and the value is passed to the crossfader unchanged.
    /// </summary>
    public VarValue<int> AltTextureIndex = new VarValue<int> (-1);
    public VarValue<float> AltTextureBlend = new VarValue<float> (0f);

    private bool _started;
    /// <summary>
    /// Time of the previous Update, used to compute elapsed seconds for velocity integration. It is
    /// set when loading starts or when a pooled object is reused.
    /// </summary>
    private DateTime _lastUpdate;
    /// <summary>
    /// Set by UpdateBoxCollider and consumed by the next Update, which gives the skinned renderer
    /// one frame to recompute its bounds.
    /// </summary>
    private bool _updateColliderNextFrame;
    private bool _restoreCollider;
    /// <summary>
    /// Collider size and center, captured on the first UpdateBoxCollider call while this still has
    /// zero size; used when a restore is requested.
    /// </summary>
    private Bounds _originalBoxColliderBounds = new Bounds ();

    /// <summary>
    /// Every constructor stores the cache provider before calling InitializeInt, because
    /// InitializeInt only looks in the context while _cacheProvider is still null. The
    /// prototype-based constructors pass no sim object.
    /// </summary>
    public ScriptableUXObject(UXObject parent_, SimObject simObject_, Dictionary<string, object> params_ = null, ICacheProvider cacheProvider_ = null) : base(parent_, simObject_, params_){
        _cacheProvider = cacheProvider_;
        InitializeInt (simObject_, params_);
    }

    public ScriptableUXObject(UXObject parent_, ProtoUX proto_, Dictionary<string, object> params_ = null, ICacheProvider cacheProvider_ = null) : base(parent_, proto_, params_){
        _cacheProvider = cacheProvider_;
        InitializeInt (null, params_);
    }

    public ScriptableUXObject(UXManager manager_, SimObject simObject_, Dictionary<string, object> params_ = null, ICacheProvider cacheProvider_ = null) : base(manager_, simObject_, params_){
        _cacheProvider = cacheProvider_;
        InitializeInt (simObject_, params_);
    }

    public ScriptableUXObject(UXManager manager_, ProtoUX proto_, Dictionary<string, object> params_ = null, ICacheProvider cacheProvider_ = null) : base(manager_, proto_, params_){
        _cacheProvider = cacheProvider_;
        InitializeInt (null, params_);
    }

    #region ScriptableUXObject
    // NOTE: these need to be static so that if a class extends this
    // class and provides an accessor for a property (that overrides in the base class), the MemberInfo check
    // in CreateScriptProperty will accept this one (They don't need to be static for that, but it
    // was notably faster in my experimentation)
    private static object[] _ScriptMethod_IsIdling_default_params_ = new object[] { null };
    /// <summary>
    /// The MethodInfo is looked up once, from the runtime type of the first instance that asks, and
    /// kept in a static field for every instance. The ScriptFunction bound to this instance is
    /// built lazily on first access and then reused. The one-element default array supplies null
    /// for the optional exceptions_ parameter.
    /// </summary>
    private static MethodInfo _ScriptMethod_IsIdling_info_;
    private ScriptFunction _ScriptMethod_IsIdling;
    private ScriptFunction ScriptMethod_IsIdling { get { _ScriptMethod_IsIdling_info_ = _ScriptMethod_IsIdling_info_ ?? this.GetType().GetMethod<Func<string[], bool>>("IsIdling", BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public); _ScriptMethod_IsIdling = _ScriptMethod_IsIdling ?? ScriptFunction.Create ((object)this, _ScriptMethod_IsIdling_info_, _ScriptMethod_IsIdling_default_params_); return _ScriptMethod_IsIdling; } }
    private static MethodInfo _ScriptMethod_Front_info_;
    private ScriptFunction _ScriptMethod_Front;
    /// <summary>
    /// Front and Back follow the same caching pattern but have no default arguments, so scripts
    /// must pass the distance.
    /// </summary>
    private ScriptFunction ScriptMethod_Front { get { _ScriptMethod_Front_info_ = _ScriptMethod_Front_info_ ?? this.GetType().GetMethod<Func<FixedPointNumber,FVector3>>("Front", BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public); _ScriptMethod_Front = _ScriptMethod_Front ?? ScriptFunction.Create ((object)this, _ScriptMethod_Front_info_); return _ScriptMethod_Front; } }
    private static MethodInfo _ScriptMethod_Back_info_;
    private ScriptFunction _ScriptMethod_Back;
    private ScriptFunction ScriptMethod_Back { get { _ScriptMethod_Back_info_ = _ScriptMethod_Back_info_ ?? this.GetType().GetMethod<Func<FixedPointNumber,FVector3>>("Back", BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public); _ScriptMethod_Back = _ScriptMethod_Back ?? ScriptFunction.Create ((object)this, _ScriptMethod_Back_info_); return _ScriptMethod_Back; } }
    /// <summary>
    /// Maps a script key to the live member object, not a snapshot. Value holders such as Transform
    /// or Visible are returned themselves, so scripts can read, set or subscribe to them. 'front',
    /// 'back' and 'is_idling' return callable ScriptFunctions. A null key, like any unlisted key,
    /// is passed on to Values, and the result is null when Values offers no inspectable.
    /// </summary>
    public object ScriptGet(object key_) {
        switch (key_ != null ? key_.ToString() : null) {
        case "abilities":
        return Abilities;
        case "alt_texture_blend":
        return AltTextureBlend;
        case "alt_texture_index":
        return AltTextureIndex;
        case "animations":
        return _animations;
        case "async_tasks":
        return _asyncTasks;
        case "attachments":
        return Attachments;
        case "audio_pitch":
        return AudioPitch;
        case "back":
        return ScriptMethod_Back;
        case "bones":
        return _bones;
        case "children":
        return Children;
        case "context":
        return Context;
        case "destroyed":
        return Destroyed;
        case "front":
        return ScriptMethod_Front;
        case "fx":
        return FXHandler;
        case "game_object":
        return _gameObject;
        case "home":
        return HomeTransform;
        case "home_tint":
        return HomeTint;
        case "id":
        return InstanceID;
        case "idle_anim":
        return IdleAnimName;
        case "is_idling":
        return ScriptMethod_IsIdling;
        case "layer":
        return Layer;
        case "lights":
        return Lights;
        case "main_texture_index":
        return MainTextureIndex;
        case "manager":
        return Manager;
        case "params":
        return Params;
        case "parent":
        return Parent;
        case "position":
        return Position;
        case "proto":
        return Proto;
        case "radius":
        return Radius;
        case "rotation":
        return Rotation;
        case "scale":
        return Scale;
        case "serial_tasks":
        return _serialTasks;
        case "sim_object":
        return SimObject;
        case "task_index":
        return _taskIndex;
        case "tint":
        return Tint;
        case "transform":
        return Transform;
        case "values":
        return Values;
        case "velocity":
        return Velocity;
        case "visible":
        return Visible;
        case "time":
        return Time;
        default:
        return Values.AsScriptInspectable()?.ScriptGet(key_);
        }
    }

    /// <summary>
    /// Reports true for every fixed key even when its current value is null, such as 'animations'
    /// or 'bones' before Start; other keys are answered by Values.
    /// </summary>
    public bool ScriptIsSet(object key_) {
        switch (key_ != null ? key_.ToString() : null) {
        case "abilities":
        return true;
        case "alt_texture_blend":
        return true;
        case "alt_texture_index":
        return true;
        case "animations":
        return true;
        case "async_tasks":
        return true;
        case "attachments":
        return true;
        case "audio_pitch":
        return true;
        case "back":
        return true;
        case "bones":
        return true;
        case "children":
        return true;
        case "context":
        return true;
        case "destroyed":
        return true;
        case "front":
        return true;
        case "fx":
        return true;
        case "game_object":
        return true;
        case "home":
        return true;
        case "home_tint":
        return true;
        case "id":
        return true;
        case "idle_anim":
        return true;
        case "is_idling":
        return true;
        case "layer":
        return true;
        case "lights":
        return true;
        case "main_texture_index":
        return true;
        case "manager":
        return true;
        case "params":
        return true;
        case "parent":
        return true;
        case "position":
        return true;
        case "proto":
        return true;
        case "radius":
        return true;
        case "rotation":
        return true;
        case "scale":
        return true;
        case "serial_tasks":
        return true;
        case "sim_object":
        return true;
        case "task_index":
        return true;
        case "tint":
        return true;
        case "transform":
        return true;
        case "values":
        return true;
        case "velocity":
        return true;
        case "visible":
        return true;
        case "time":
        return true;
        default:
        return (Values != null && Values.AsScriptInspectable().ScriptIsSet(key_));
        }
    }

    /// <summary>
    /// Uses the same key table as ScriptGet and returns true for fixed keys whatever their value.
    /// Unlisted keys are delegated to Values; when there is no inspectable, the out value is null
    /// and the result is false.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_) {
        switch (key_ != null ? key_.ToString() : null) {
        case "abilities":
        result_ = (Abilities);
        return true;
        case "alt_texture_blend":
        result_ = (AltTextureBlend);
        return true;
        case "alt_texture_index":
        result_ = (AltTextureIndex);
        return true;
        case "animations":
        result_ = (_animations);
        return true;
        case "async_tasks":
        result_ = (_asyncTasks);
        return true;
        case "attachments":
        result_ = (Attachments);
        return true;
        case "audio_pitch":
        result_ = (AudioPitch);
        return true;
        case "back":
        result_ = (ScriptMethod_Back);
        return true;
        case "bones":
        result_ = (_bones);
        return true;
        case "children":
        result_ = (Children);
        return true;
        case "context":
        result_ = (Context);
        return true;
        case "destroyed":
        result_ = (Destroyed);
        return true;
        case "front":
        result_ = (ScriptMethod_Front);
        return true;
        case "fx":
        result_ = (FXHandler);
        return true;
        case "game_object":
        result_ = (_gameObject);
        return true;
        case "home":
        result_ = (HomeTransform);
        return true;
        case "home_tint":
        result_ = (HomeTint);
        return true;
        case "id":
        result_ = (InstanceID);
        return true;
        case "idle_anim":
        result_ = (IdleAnimName);
        return true;
        case "is_idling":
        result_ = (ScriptMethod_IsIdling);
        return true;
        case "layer":
        result_ = (Layer);
        return true;
        case "lights":
        result_ = (Lights);
        return true;
        case "main_texture_index":
        result_ = (MainTextureIndex);
        return true;
        case "manager":
        result_ = (Manager);
        return true;
        case "params":
        result_ = (Params);
        return true;
        case "parent":
        result_ = (Parent);
        return true;
        case "position":
        result_ = (Position);
        return true;
        case "proto":
        result_ = (Proto);
        return true;
        case "radius":
        result_ = (Radius);
        return true;
        case "rotation":
        result_ = (Rotation);
        return true;
        case "scale":
        result_ = (Scale);
        return true;
        case "serial_tasks":
        result_ = (_serialTasks);
        return true;
        case "sim_object":
        result_ = (SimObject);
        return true;
        case "task_index":
        result_ = (_taskIndex);
        return true;
        case "tint":
        result_ = (Tint);
        return true;
        case "transform":
        result_ = (Transform);
        return true;
        case "values":
        result_ = (Values);
        return true;
        case "velocity":
        result_ = (Velocity);
        return true;
        case "visible":
        result_ = (Visible);
        return true;
        case "time":
        result_ = (Time);
        return true;
        default:
        IScriptInspectable inspectable = Values.AsScriptInspectable();
	    if(inspectable != null){
	        return inspectable.ScriptTryGet(key_, out result_);
	    }
	    result_ = null;
        return false;
        }
    }
    #endregion

    /// <summary>
    /// Maps a scene object back to its owner through the UX manager's registry, which
    /// SetupGameObject and the pool path fill via RegisterGameObject. Returns null when no UX
    /// manager is available.
    /// </summary>
    public static ScriptableUXObject FromGameObject (GameObject gameObject_) {

        return EVVONEX.Hammer.Hammer.UX != null && EVVONEX.Hammer.Hammer.UX.Manager != null ? EVVONEX.Hammer.Hammer.UX.Manager.ScriptableUXObjectFromGameObject(gameObject_) : null;

    }

    /// <summary>
    /// Convenience overload that uses the main camera and only controls whether a true
    /// 'handles_tap' value is required.
    /// </summary>
    public static ScriptableUXObject AtScreenPosition(Vector2 pos_, bool require_handles_tap) {

        return AtScreenPosition(pos_, null, require_handles_tap);

    }

    /// <summary>
    /// Casts a ray through the screen point and walks every hit from nearest to farthest, returning
    /// the first collider owned by a ScriptableUXObject. With require_handles_tap, objects whose
    /// 'handles_tap' value is not true are passed over, so a tap can reach an object behind a
    /// non-tappable one. Returns null when nothing qualifies.
    /// </summary>
    public static ScriptableUXObject AtScreenPosition(Vector2 pos_,  Camera camera_ = null, bool require_handles_tap = true){
        if (camera_ == null) {
            // Without a camera, this falls back to a scene object named 'Main Camera'.
            camera_ = GameObject.Find ("Main Camera").GetComponent<Camera> ();
        }

        RaycastHit[] hits = Physics.RaycastAll(camera_.ScreenPointToRay(pos_));
        // RaycastAll returns hits in no guaranteed order, so they are sorted by distance,
        // ascending.
        Array.Sort(hits, (RaycastHit a, RaycastHit b) => { return a.distance.CompareTo(b.distance); });

        foreach (RaycastHit hit in hits) {
            if (hit.collider != null) {
                ScriptableUXObject ux = FromGameObject(hit.collider.gameObject);
                if (ux != null && (!require_handles_tap || ux.ScriptGetOrDefault<bool>("handles_tap", false))) {
                    return ux;
                }
            }
        }

        return null;
    }

    public GameObject GameObject{ get { return _gameObject; } }
    public GameObject Model{ get { return _model; } }
    /// <summary>
    /// Before Start, assigning stores the callback for Start to run. After Start, the callback runs
    /// immediately and is not stored. Start itself assigns null while _started is still false,
    /// which clears the stored callback.
    /// </summary>
    public Action OnStart{ get { return _onStart; } set { if(!_started){_onStart = value;} else if(value != null){value();}}}
    public GetterSetter<string> IdleAnimName {
        get;
        private set;
    }

    /// <summary>
    /// Returns false if any state other than the idle state is playing, unless its name starts with
    /// the name of the idle state or of an exception state. Returns true when there is no idle
    /// state or no Animation component. Example: with an exception state named 'hit', a playing
    /// 'hit_back' still counts as idling, while 'run' does not.
    /// </summary>
    public bool IsIdling(string[] exceptions_ = null){
        // quick and dirty cache for valid anims
        _validAnims.Clear ();
        AnimationState idleState = GetAnim (_idleAnimName);
        _validAnims.Add (idleState);
        if (exceptions_ != null){
            AnimationState anim = null;
            for(int i = 0; i < exceptions_.Length; ++i){
                anim = GetAnim(exceptions_[i]);
                // Exception names that resolve to no state are skipped, so unknown names have no
                // effect.
                if(anim){
                    _validAnims.Add(anim);
                }
            }
        }

        if (idleState != null && _model.GetComponent<Animation>() != null)
        {
            foreach (AnimationState animation in _model.GetComponent<Animation>())
            {
                if (animation != idleState && _model.GetComponent<Animation>().IsPlaying(animation.name) && !_validAnims.Find((AnimationState exception)=>{return animation.name.StartsWith(exception.name);}))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Tears down after the base class. Prefab references are dropped and the scene object is
    /// either returned to its pool or destroyed. Outstanding loads, FX, audio controllers and
    /// change handlers are then released.
    /// </summary>
    public override void Destroy (){
        base.Destroy ();

        if (_animationPrefabs != null) {
            _animationPrefabs.Clear ();
        }
        if (_attachmentPrefabs != null) {
            _attachmentPrefabs.Clear ();
        }
        if (_gameObjectPrefab != null) {
            _gameObjectPrefab = null;
        }

        if (_gameObject != null) {
            // Pooled objects are kept alive. The event handler is detached so the recycled object
            // no longer calls into this instance, then the object is deactivated and queued under
            // the prefab name for InitializeInt to reuse.
            if (!_pool.IsNullOrEmpty()) {
                _events.Handler = null;
                _gameObject.SetActive(false);
                _prefabPools_.GetOrCreate(_pool).Enqueue(_gameObject);
                _pool = null;
            }
            else {
                GameObject.Destroy (_gameObject);
            }
        }

        if(Manager != null){
            // Unregisters the object even when it was pooled, because the next owner registers it
            // again on dequeue.
            Manager.UnregisterGameObject (_gameObject);
        }

        _gameObject = null;
        _model = null;
        _renderer = null;
        _events = null;

        if (_cacheProvider != null) {
            // Releases every cache entry that RequestAssets loaded with this instance as the
            // holder.
            _cacheProvider.ReleaseReferences (this);
        }

        // _tintedMaterial is the per-renderer copy that UpdateTint obtained from
        // Renderer.material, so this instance owns it and destroys it here.
        if (_tintedMaterial) {
            UnityEngine.Object.DestroyImmediate (_tintedMaterial);
            _tintedMaterial = null;
        }

        _lightProbeMaterial = null;

        if (_FXHandler != null) {
            // Stops FX with a null id and the immediate flag set.
            _FXHandler.StopFX(null, true);
        }

        foreach (IAssetRequest req in _pendingRequests) {
            req.Cancel ();
        }
        _pendingRequests.Clear ();

        // Unloads the controllers loaded from the prototype's '_load' sound entry.
        foreach (string controller in _loadedAudioControllers){
            BFAudioManager.UnloadAudioController(controller);
        }
        _loadedAudioControllers.Clear();

        foreach(var kv in Attachments){
            var value = kv.Value;
            if(value == null){continue;}
            // hax
            var tracker = value.GetComponent<ObjectTracker>();
            if(tracker != null){
                GameObject.Destroy(value);
            }
        }

        // Unsubscribes handlers added in Start, so value changes after destruction no longer reach
        // the released objects.
        Transform.OnChange -= UpdateTransform;
        Visible.OnChange -= UpdateVisible;
        MainTextureIndex.OnChange -= UpdateMainTextureIndex;
        AltTextureIndex.OnChange -= UpdateAltTextureIndex;
        AltTextureBlend.OnChange -= UpdateAltTextureBlend;
    }

    public ScriptVector3 Position{ get { return Transform.Position; } }
    public ScriptVector3 Scale{ get { return Transform.Scale; } }
    public ScriptVector3 Rotation{ get { return Transform.Rotation; } }
    public ScaledTimeProvider Time{ get; private set; }

    /// <summary>
    /// Model radius scaled by the absolute X scale, so a mirrored object keeps a positive radius.
    /// Example: model radius 2 and scale x -1.5 give 3.
    /// </summary>
    public FixedPointNumber Radius {
        get {
            return Proto.Model.Radius * FixedPointNumber.Abs(Scale.x.Get ());
        }
    }

    /// <summary>
    /// Point on the X axis that lies Radius plus distance_ ahead of the object, with facing taken
    /// from the sign of scale x; a zero scale counts as facing negative. Example: position x 10,
    /// Radius 3, distance 1 and scale x -1.5 give x = 10 - 4 = 6, and Back gives 14.
    /// </summary>
    public FVector3 Front(FixedPointNumber distance_) {
        return Position.Get() + FVector3.UnitX * ((Radius + distance_) * (Scale.x.Get() > FixedPointNumber.Zero ? FixedPointNumber.One : FixedPointNumber.NegativeOne));
    }

    /// <summary>
    /// Mirror of Front, in the opposite direction.
    /// </summary>
    public FVector3 Back(FixedPointNumber distance_) {
        return Position.Get() - FVector3.UnitX * ((Radius + distance_) * (Scale.x.Get() > FixedPointNumber.Zero ? FixedPointNumber.One : FixedPointNumber.NegativeOne));
    }

    /// <summary>
    /// Null until Start creates the handler, which is why the FX entry points check it.
    /// </summary>
    public FXEffectHandler FXHandler{ get { return _FXHandler; } }

    /// <summary>
    /// 'probe' gives the object its own material instance, 'shared_probe' keeps shared materials,
    /// and 'default' adds a disabled probe. Any other mode, including null, adds none. Start reads
    /// a probe's Material for tinting, so the mode decides which material the tint changes.
    /// </summary>
    private void AddLightProbe (GameObject gameObject_, string lightingMode_){
        switch (lightingMode_) {
        case "probe": {
                var probe = gameObject_.AddComponent<BFLightProbe> ();
                probe.FindChildRenderers = true;
                probe.InstantiateMaterial = true;
            }
            break;

        case "shared_probe": {
                var probe = gameObject_.AddComponent<BFLightProbe> ();
                probe.FindChildRenderers = true;
                probe.InstantiateMaterial = false;
            }
            break;

        case "default": {
                var probe = gameObject_.AddComponent<BFLightProbe> ();
                probe.enabled = false;
            }
            break;
        }
    }

    #region UXObject overrides
    /// <summary>
    /// Left empty so that a call to Initialize does nothing; the constructors do the real work in
    /// InitializeInt once _cacheProvider is assigned.
    /// </summary>
    protected override void Initialize(SimObject simObject_, Dictionary<string, object> params_) {
        // blank. we don't need to do anything in this override.
    }

    private void InitializeInt(SimObject simObject_, Dictionary<string, object> params_){
        // overridden to bypass base class's Initialize function
        base.Initialize (simObject_, params_);

        object cacheProviderContextValue;
        // A provider passed to the constructor takes precedence over one found in the context.
        if (_cacheProvider == null && Context.TryGet (CacheProviderContextKey, out cacheProviderContextValue)) {
            _cacheProvider = cacheProviderContextValue as ICacheProvider;
        }

        // Everything below reads Proto.Model, so a missing prototype or model makes construction
        // fail immediately.
        if (Proto == null) {
            throw new InvalidOperationException("Proto = null");
        }
        if (Proto.Model == null) {
            throw new InvalidOperationException("Proto.Model = null");
        }

        // initialize time provider
        Time = new ScaledTimeProvider(Manager);
        // This clock drives the elapsed time in Update and is exposed to scripts as 'time' and
        // through the context.
        Time.Rate.Scope = "UX";

        // assign scope
        HomeTransform.Scope = "UX";
        Transform.Scope = "UX";
        Velocity.Scope = "UX";
        Visible.Scope = "UX";
        Tint.Scope = "UX";
        MainTextureIndex.Scope = "UX";
        AltTextureIndex.Scope = "UX";
        AltTextureBlend.Scope = "UX";

        // Clears the scale rate so Update, which adds Velocity.Scale times delta to Scale, leaves
        // scale alone until a script sets a rate.
        Velocity.Scale.Set (FVector3.Zero);

        // Layer wraps _layer so scripts can observe changes. The field is seeded from the
        // prototype, and UpdateLayer applies it once Start subscribes.
        Layer = new GetterSetter<string>(()=>{return _layer;}, (string l)=>{_layer = l;}, "UX");
        _layer = Proto.Layer;

        // Registers this object as the FX, sound and removal handler, and its clock as the time
        // provider, for code that shares the context. 'now' is read lazily, so it follows the
        // scaled clock.
        Context.Set("fx_handler", this);
        Context.Set("sound_handler", this);
        Context.Set("remove_ux_handler", this);
        Context.Set("time_provider", Time);
        Context.SetGetter("now", ()=>{return Time.Now;});

        // check for a prefab passed in
        GameObject prefab = params_.RemoveOrDefaultAs<GameObject>("prefab_object", null);

        // A supplied prefab is instantiated directly with no asset requests, so attachments and
        // animation prefabs are not set up on this path; the object is activated right away.
        if (prefab != null) {
            SetupGameObject (prefab);
            if (_events == null) {
                _events = _gameObject.AddComponent<OnUnityEventComponent> ();
            }
            _events.Handler = this;
            _gameObject.SetActive (true);
            
        }
        else {
            // check for a pooled item
            if (Proto.Model.Pool) {
                // Pooled prototypes use the prefab name as the key. It stays set when the pool is
                // empty, so a fresh instance is parented under the pool root and returned to the
                // queue on Destroy.
                _pool = Proto.Model.Prefab;
                var pool = _prefabPools_.GetOrCreate (_pool);
                if (pool.Count > 0) {
                    _gameObject = pool.Dequeue ();
                    Manager.RegisterGameObject (_gameObject, this);
                    // The recycled object keeps its event component; only the handler is rebound
                    // to this instance.
                    _events = _gameObject.GetComponent<OnUnityEventComponent> ();
                    _events.Handler = this;
                    _lastUpdate = Manager.Now;
                    _gameObject.SetActive (true);
                    // If the component has already reported Started, Start is called here directly
                    // instead of waiting for it.
                    if (_events.Started) {
                        Start ();
                    }
                    // Returning skips RequestAssets, because the pooled object is already fully
                    // assembled.
                    return;
                }
            }
            
            // Reached for unpooled prototypes, and for pooled ones whose queue is empty.
            RequestAssets ();
            _lastUpdate = Manager.Now;
        }
    }

    /// <summary>
    /// Issues every load the prototype needs, then calls OnAssetLoadComplete once itself. That
    /// final call assembles the object when all loads finished synchronously or there was nothing
    /// to load. Asynchronous callbacks each call it again, and the last one to finish completes the
    /// set.
    /// </summary>
    private void RequestAssets() {
        _waitingForGameObjectPrefab = false;
        _requestingAssets = true;
        // Pooled prototypes bypass the cache provider and load through AssetManager.
        bool useCacheProvider =  !Proto.Model.Pool && _cacheProvider != null;
        if (!String.IsNullOrEmpty (Proto.Model.Prefab)) {
            _waitingForGameObjectPrefab = true;
            // Each kind of prefab falls back to AssetManager on its own when the provider lacks
            // that cache.
            if (!useCacheProvider || _cacheProvider.BasePrefabCache == null) {
                AssetManager.RequestAsset<GameObject> (Proto.Model.Prefab, (IAssetRequest<GameObject> req) => {
                    OnBaseAssetLoaded (req.asset);
                });
            }
            else {
                _cacheProvider.BasePrefabCache.LoadAsset<GameObject>(Proto.Model.Prefab, this, OnBaseAssetLoaded);
            }
        }

        if (Proto.Model.Attachments != null) {
            foreach (var attachmentKeyValue in Proto.Model.Attachments) {
                var attachment = attachmentKeyValue.Value;
                // The null placeholder marks the prefab as pending and also removes duplicates, so
                // several attachments sharing one prefab trigger a single load.
                if (!String.IsNullOrEmpty (attachment.Prefab) && !_attachmentPrefabs.ContainsKey (attachment.Prefab)) {
                    _attachmentPrefabs [attachment.Prefab] = null;
                    if (!useCacheProvider || _cacheProvider.AttachmentPrefabCache == null) {
                        AssetManager.RequestAsset<GameObject> (attachment.Prefab, (IAssetRequest<GameObject> req) => {
                            OnAttachmentAssetLoaded (attachment.Prefab, req.asset);
                        });
                    }
                    else {
                        _cacheProvider.AttachmentPrefabCache.LoadAsset<GameObject> (attachment.Prefab, this, OnAttachmentAssetLoaded);
                    }
                }
            }
        }

        // Animation prefabs are loaded only when the model declares animations. Each name gets a
        // pending placeholder and a position in _animationPrefabNames.
        if (Proto.Model.Animations != null && Proto.Model.Animations.Count > 0 && Proto.Model.AnimationPrefabs != null) {
            for (int i = 0; i < Proto.Model.AnimationPrefabs.Count; i++) {
                var animPrefabName = Proto.Model.AnimationPrefabs[i];
                _animationPrefabs [animPrefabName] = null;
                _animationPrefabNames.Add (animPrefabName);
                if (!useCacheProvider || _cacheProvider.AnimationPrefabCache == null) {
                    AssetManager.RequestAsset<GameObject> (animPrefabName, (IAssetRequest<GameObject> req) => {
                        OnAnimationAssetLoaded (animPrefabName, req.asset);
                    });
                }
                else {
                    _cacheProvider.AnimationPrefabCache.LoadAsset<GameObject> (animPrefabName, this, OnAnimationAssetLoaded);
                }
            }
        }

        string audioControllersToLoad;
        // The '_load' sound entry is a comma-separated list; each trimmed name is loaded now and
        // remembered for Destroy. Example: 'a, b' loads 'a' and 'b'.
        if(Proto.Sounds != null && Proto.Sounds.TryGetValue("_load", out audioControllersToLoad)){
            string[] split = audioControllersToLoad.Split(',');

            for(int i = 0 ; i < split.Length ; ++i){
                string controller = split[i].Trim();


                BFAudioManager.LoadAudioController(controller);
                _loadedAudioControllers.Add(controller);
            }
        }

        // Clearing the flag before the call lets OnAssetLoadComplete pass its first check.
        _requestingAssets = false;
        OnAssetLoadComplete ();
    }

    /// <summary>
    /// Receives the base prefab, which can be null if loading failed. The waiting flag is cleared
    /// either way, so a failed load ends up as a placeholder object in SetupGameObject.
    /// </summary>
    private void OnBaseAssetLoaded(GameObject prefab){
        _gameObjectPrefab = prefab;
        _waitingForGameObjectPrefab = false;
        OnAssetLoadComplete ();
    }

    /// <summary>
    /// A failed load removes the entry so it no longer counts as pending, and SetupAttachments then
    /// skips attachments that use that prefab.
    /// </summary>
    private void OnAttachmentAssetLoaded(string assetName, GameObject prefab){
        if (prefab == null) {
            _attachmentPrefabs.Remove (assetName);
        }
        else {
            _attachmentPrefabs[assetName] = prefab;
        }
        OnAssetLoadComplete ();
    }

    /// <summary>
    /// As with attachments, failures drop out of the pending set and are skipped when clips are
    /// copied.
    /// </summary>
    private void OnAnimationAssetLoaded(string assetName, GameObject prefab){
        if (prefab == null) {
            _animationPrefabs.Remove (assetName);
        }
        else {
            _animationPrefabs[assetName] = prefab;
        }
        OnAssetLoadComplete ();
    }

    /// <summary>
    /// Creates the scene object only once; later calls do nothing. A null prefab yields an empty
    /// object named after the prototype plus '(Missing Prefab)', placed at the current Transform
    /// position and rotation. The object is registered so FromGameObject can find this owner, left
    /// inactive until assembly finishes, and given a light probe according to the model's lighting
    /// mode.
    /// </summary>
    private void SetupGameObject(GameObject prefab_){
        if (_gameObject == null) {
            if (prefab_ == null) {
                _gameObject = new GameObject(Proto.Name + " (Missing Prefab)");

                _gameObject.transform.position = Position.Get ().ToVector3 ();
                _gameObject.transform.rotation = Quaternion.Euler (Rotation.Get ().ToVector3 ());
            }
            else {
                _gameObject = GameObject.Instantiate (prefab_, Position.Get().ToVector3(), Quaternion.Euler(Rotation.Get().ToVector3())) as GameObject;

                // pooling
                if (!_pool.IsNullOrEmpty()) {
                    // The pool root is created on first need and reused by later pooled instances.
                    _poolObject_ = _poolObject_ ?? new GameObject("POOL:ScriptableUXObject");
                    _gameObject.transform.parent = _poolObject_.transform;
                }
            }
            Manager.RegisterGameObject(_gameObject, this);
            _gameObject.SetActive (false);
            AddLightProbe (_gameObject, Proto.Model.LightingMode);
        }
    }
   
    /// <summary>
    /// Builds each attachment under the child named by attachment.Bone, or under the root object
    /// when there is no such child. Prefab-less entries become empty anchor objects; prefab entries
    /// are instantiated only if their prefab loaded. Dictionary.Add throws on a repeated attachment
    /// name.
    /// </summary>
    private void SetupAttachments(){
        if (_gameObject != null && Proto.Model.Attachments != null) {
            foreach (ProtoAttachment attachment in Proto.Model.Attachments.Values) {
                if (String.IsNullOrEmpty (attachment.Prefab)) {
                    GameObject parentGo = _gameObject.GetNamedChild(attachment.Bone) ?? _gameObject;

                    GameObject attachmentObject = new GameObject(attachment.Name);
                    // World position and rotation are first set to the parent's, then the object
                    // is parented and the prototype's local offset, rotation and scale replace
                    // them.
                    attachmentObject.transform.position = parentGo.transform.position;
                    attachmentObject.transform.rotation = parentGo.transform.rotation;
                    attachmentObject.layer = _gameObject.layer;
                    attachmentObject.transform.parent = parentGo.transform;
                    attachmentObject.transform.localPosition = attachment.Position.ToVector3 ();
                    attachmentObject.transform.localRotation = Quaternion.Euler (attachment.Rotation.ToVector3 ());
                    attachmentObject.transform.localScale = attachment.Scale.ToVector3 ();

                    attachmentObject.SetActive (attachment.Visible);
                    Attachments.Add (attachment.Name, attachmentObject);
                }
                else {
                    GameObject prefab = _attachmentPrefabs.GetOrDefault (attachment.Prefab, null);
                    if (prefab != null) {
                        GameObject parentGo = _gameObject.GetNamedChild(attachment.Bone) ?? _gameObject;

                        GameObject attachmentObject = GameObject.Instantiate(prefab, parentGo.transform.position, parentGo.transform.rotation) as GameObject;
                        
                        ObjectTracker tracker = attachmentObject.GetComponent<ObjectTracker>();

                        // An ObjectTracker attachment is left unparented and told to follow the
                        // bone instead, so its layer is not copied and the prototype offsets are
                        // not applied; UpdateLayer and Destroy handle these separately.
                        if (tracker != null) {
                            tracker.target = parentGo;
                        }
                        else {
                            attachmentObject.layer = _gameObject.layer;
                            attachmentObject.transform.parent = parentGo.transform;
                            attachmentObject.transform.localPosition = attachment.Position.ToVector3 ();
                            attachmentObject.transform.localRotation = Quaternion.Euler (attachment.Rotation.ToVector3 ());
                            attachmentObject.transform.localScale = attachment.Scale.ToVector3 ();
                        }
                        

                        attachmentObject.SetActive (attachment.Visible);
                        Attachments.Add (attachment.Name, attachmentObject);

                        // Only prefab attachments get a light probe, using the attachment's own
                        // lighting mode.
                        AddLightProbe (attachmentObject, attachment.Lighting);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies animation clips from the loaded animation prefabs onto the model node, which is the
    /// parent of the first skinned mesh renderer found, inactive ones included. Only clips whose
    /// names appear in the prototype's animation list are copied, each keyed by clip name. Example:
    /// an entry named 'Walk01' copies GetClip('Walk01') from each prefab that has it. Without a
    /// skinned renderer, nothing happens.
    /// </summary>
    private void SetupAnimations(){
        if (_gameObject != null && Proto.Model.Animations != null && Proto.Model.Animations.Count > 0) {
            SkinnedMeshRenderer[] renderers = _gameObject.GetComponentsInChildren<SkinnedMeshRenderer> (true);
            if (renderers.Length == 0) {
                return;
            }

            GameObject modelGo = renderers [0].transform.parent.gameObject;

            if (modelGo == null) {
                return;
            }

            // Playback settings are copied only onto a component added here, so an Animation
            // already on the prefab keeps its own settings. With several prefabs, the last one
            // processed sets them.
            bool addedAnimationComponent = false;
            if (modelGo.GetComponent<Animation> () == null) {
                addedAnimationComponent = true;
                modelGo.AddComponent<Animation> ();
            }

            // copy animations
            for (int i = 0; i < _animationPrefabNames.Count; i++) {        
                var prefabName = _animationPrefabNames [i];
                GameObject prefab = _animationPrefabs.GetOrDefault (prefabName, null);
                if (prefab == null) {
                    continue;
                }

                if (addedAnimationComponent) {
                    // The prefab's default clip replaces the current one only when the prefab has
                    // one.
                    modelGo.GetComponent<Animation> ().clip = prefab.GetComponent<Animation> ().clip ?? modelGo.GetComponent<Animation> ().clip;
                    modelGo.GetComponent<Animation> ().playAutomatically = prefab.GetComponent<Animation> ().playAutomatically;
                    modelGo.GetComponent<Animation> ().animatePhysics = prefab.GetComponent<Animation> ().animatePhysics;
                    modelGo.GetComponent<Animation> ().cullingType = prefab.GetComponent<Animation> ().cullingType;
                }

                foreach (var kv in Proto.Model.Animations) {
                    string animName = kv.Value.Name;
                    AnimationClip clip = prefab.GetComponent<Animation> ().GetClip (animName);
                    if (clip != null) {
                        modelGo.GetComponent<Animation> ().AddClip (clip, clip.name);
                    }
                }
            }

            // Ensures the default clip is also a named state: if no state has its name, it is
            // added; otherwise the default is pointed at the registered clip.
            if (modelGo.GetComponent<Animation> ().clip != null) {
                AnimationClip defaultClip = modelGo.GetComponent<Animation>().GetClip(modelGo.GetComponent<Animation> ().clip.name);
                if(defaultClip == null){
                    modelGo.GetComponent<Animation> ().AddClip (modelGo.GetComponent<Animation> ().clip, modelGo.GetComponent<Animation> ().clip.name);
                }else{
                    modelGo.GetComponent<Animation> ().clip = defaultClip;
                }
            }
        }
    }

    /// <summary>
    /// Runs after each load callback and once from RequestAssets. It proceeds only when no request
    /// is still being issued, the base prefab has reported back, and neither prefab map holds a
    /// pending null. It then assembles the object, drops the prefab references and activates it.
    /// Nothing happens after Destroy.
    /// </summary>
    private void OnAssetLoadComplete(){
        if (Destroyed) {
            return;
        }
        if (_requestingAssets || _pendingRequests.Count > 0) {
            return;
        }

        if(_waitingForGameObjectPrefab && _gameObjectPrefab == null) {
            return;
        }

        if (_animationPrefabs.ContainsValue (null)) {
            return;
        }

        if (_attachmentPrefabs.ContainsValue (null)) {
            return;
        }

        // Attachments and animations both need the game object that SetupGameObject creates, so it
        // comes first.
        SetupGameObject (_gameObjectPrefab);
        SetupAttachments ();
        SetupAnimations ();

        // Prefab references are not needed once the instances exist; clearing them also leaves no
        // pending entries for a later call.
        if (_animationPrefabs != null) {
            _animationPrefabs.Clear ();
        }
        if (_attachmentPrefabs != null) {
            _attachmentPrefabs.Clear ();
        }

        if (_gameObjectPrefab != null) {
            _gameObjectPrefab = null;
        }

        // Unpooled objects get their event component here, with the handler set before activation.
        if (_events == null) {
            _events = _gameObject.AddComponent<OnUnityEventComponent> ();
            _events.Handler = this;
        }

        Animation[] anims = _gameObject.GetComponentsInChildren<Animation> (true);

        if (anims.Length > 0) {
            // The first Animation found, inactive children included, becomes the model used by
            // every animation method and by scaling in Start.
            _model = anims [0].gameObject;

            // SKINNING TEST: this seems to do something
            _model.GetComponent<Animation> ().cullingType = AnimationCullingType.AlwaysAnimate;

            // REALLY funky way of ensuring the model is properly updated
            _model.GetComponent<Animation>().enabled = false;
            _model.GetComponent<Animation>().enabled = true;
        }

        // Activated last, after assembly and handler binding; SetupGameObject left the object
        // inactive.
        _gameObject.SetActive (true);
    }

    /// <summary>
    /// Finishes setup once the object exists. It captures the renderer and its base color,
    /// subscribes the value handlers and pushes the current values, and applies model scale. It
    /// then builds the animation table and idle setter, creates the FX handler and bone inspector,
    /// runs the OnStart callback and publishes a 'start' event.
    /// </summary>
    public virtual void Start(){
        BFLightProbe probe = _gameObject.GetComponent<BFLightProbe>();
        if (probe != null) {
            _lightProbeMaterial = probe.Material;
        }
        // Prefers a skinned mesh renderer anywhere under the object and falls back to any
        // renderer; that renderer is the one tinted, crossfaded and measured for bounds.
        _renderer = (_gameObject.GetComponentInChildren<SkinnedMeshRenderer>() ?? _gameObject.GetComponentInChildren<Renderer>()) as Renderer;

        if (_renderer != null) {
            // The base color comes from the probe material when there is one, otherwise from the
            // shared material, so reading it does not create a material copy. Tint and HomeTint
            // both start at this color.
            var material = _lightProbeMaterial ?? _renderer.sharedMaterial;
            if (material != null && material.HasProperty("_Color")) {
                var c = material.GetColor ("_Color").ToBFColor ();
                Tint.Set (c);
                HomeTint.Set (c);
            }

            _textureCrossfader = _renderer.GetComponent<BFTextureCrossfader> ();
        }

        Time.Rate.OnChange += UpdateTimeRate;
        Visible.OnChange += UpdateVisible;
        Transform.OnChange += UpdateTransform;
        Tint.OnChange += UpdateTint;
        Layer.OnChange += UpdateLayer;
        MainTextureIndex.OnChange += UpdateMainTextureIndex;
        AltTextureIndex.OnChange += UpdateAltTextureIndex;
        AltTextureBlend.OnChange += UpdateAltTextureBlend;

        // Handlers are called once by hand so that values set before Start take effect. Tint is
        // not pushed, since it was just read from the material.
        UpdateLayer ();
        UpdateVisible();
        UpdateTransform();
        UpdateMainTextureIndex();
        UpdateAltTextureIndex();
        UpdateAltTextureBlend();

        // scale should get applied after model
        GameObject scaleTarget = (_model != null ? _model.gameObject : _renderer != null ? _renderer.gameObject : null);
        // Prototype scale goes on the model or renderer node, not the root, so it combines with
        // Transform, which UpdateTransform applies to the root. A numeric scale is uniform, so 2
        // gives (2,2,2); any other value leaves the scale unchanged.
        if(scaleTarget != null){
            if(Proto.Model.Scale is FVector3){
                scaleTarget.transform.localScale = ((FVector3)Proto.Model.Scale).ToVector3();
            }else if(Proto.Model.Scale != null && Proto.Model.Scale.IsNumericValue()){
                float sf = Proto.Model.Scale.ToFixedPointNumber().ToFloat();
                scaleTarget.transform.localScale = new Vector3(sf,sf,sf);
            }
        }

        // setup animations
        if (_model != null) {
            // anim info
            if (Proto.Model.Animations != null) {
                // Keyed by prototype animation key. Entries whose clip name has no state on the
                // model are left out, and GetAnim then falls back to looking the name up directly.
                _animations = new Dictionary<string, AnimationInfo> ();
                foreach (var kv in Proto.Model.Animations) {
                    string animName = kv.Value.Name;
                    AnimationState state = _model.GetComponent<Animation> () [animName];
                    if (state != null) {
                        _animations.Add (kv.Key, new AnimationInfo (state, kv.Value));
                    }
                }
            }

            IdleAnimName = new GetterSetter<string> (
                () => {
                    return _idleAnimName;
                },
                (string name) => {
                    // The setter ignores names with no state. A valid state is moved to layer 0,
                    // below the layer 1 used by PlayAnimation, and crossfaded in over 0.1 s, or
                    // instantly if it is already playing.
                    AnimationState idleState = GetAnim (name);
                    if (idleState != null) {
                        _idleAnimName = name;
                        idleState.layer = 0;
                        _model.GetComponent<Animation> ().CrossFade (idleState.name, _model.GetComponent<Animation> ().IsPlaying (idleState.name) ? 0 : .1f);
                    }
                }
            );

            IdleAnimName.Scope = "UX";
            IdleAnimName.Set ("idle");

            // Makes the idle clip the component default when an 'idle' state exists.
            AnimationState idleAnim = GetAnim ("idle");

            if(idleAnim != null){
                _model.GetComponent<Animation>().clip = idleAnim.clip;
            }
        }
        else {
            // Without a model, the idle name reads as null and assignments are ignored.
            IdleAnimName = new GetterSetter<string> (
                () => {
                    return null;
                },
                (string s) => {
                },
                "UX"
            );
        }

        // Created only here, so FX calls made before Start are ignored.
        _FXHandler = new FXEffectHandler(this);

        _bones = new BoneInspector (this);


        // call the on start callback
        if(OnStart != null){
            OnStart ();
        }
        OnStart = null;

        // Published after the callback and before _started is set.
        Manager.Publish (new NamedEvent ("start"), this);

        _started = true;
    }

    /// <summary>
    /// Integrates each velocity component over elapsed scaled time, skipping zero components so
    /// their values are not written. Example: a position velocity of (2,0,0) and 0.5 s since the
    /// last frame move x by 1.
    /// </summary>
    public virtual void Update(){
        // advance according to velocity
        var now = Time.Now;
        FixedPointNumber delta = (now - _lastUpdate).TotalSeconds.ToFixedPointNumber();

        _lastUpdate = now;

        var vel = Velocity.Position.Get();
        if(vel != FVector3.Zero){
            Position.Set(Position.Get() + vel * delta);
        }

        vel = Velocity.Rotation.Get();
        if(vel != FVector3.Zero){
            Rotation.Set(Rotation.Get() + vel * delta);
        }

        vel = Velocity.Scale.Get();
        if(vel != FVector3.Zero){
            Scale.Set(Scale.Get() + vel * delta);
        }

        // Applies a collider change that UpdateBoxCollider requested one frame earlier, after the
        // renderer has had a frame to recompute its bounds offscreen, then turns offscreen
        // updating back off.
        if (_updateColliderNextFrame) {
            SkinnedMeshRenderer skinnedMeshRenderer = _renderer as SkinnedMeshRenderer;
            BoxCollider boxCollider = GameObject.GetComponentInChildren<BoxCollider> ();
            if (boxCollider != null) {
                if (_restoreCollider) {
                    boxCollider.size = _originalBoxColliderBounds.size;
                    boxCollider.center = _originalBoxColliderBounds.center;
                }
                else {
                    if (skinnedMeshRenderer != null) {
                        Bounds localBounds = skinnedMeshRenderer.localBounds;
                        Vector3 scale = Scale.Get ().ToVector3 ();
                        // Collider size is the renderer bounds divided by scale, clamped to [-1,1]
                        // on x and z and to [-0.5,0.5] on y. Example: bounds (3, 0.8, 1) at scale
                        // 2 give (1, 0.4, 0.5). The center is taken unscaled.
                        boxCollider.size = new Vector3 (Mathf.Clamp (localBounds.size.x / scale.x, -1, 1),
                                                        Mathf.Clamp (localBounds.size.y / scale.y, -0.5f, 0.5f),
                                                        Mathf.Clamp (localBounds.size.z / scale.z, -1, 1));
                        boxCollider.center = localBounds.center;
                    }
                }
            }

            if (skinnedMeshRenderer != null) {
                skinnedMeshRenderer.updateWhenOffscreen = false;
            }

            _updateColliderNextFrame = false;
        }
    }

    /// <summary>
    /// Applies the whole Transform to the root object; it does nothing before the object exists.
    /// </summary>
    protected void UpdateTransform(){
        if (_gameObject != null) {
            Transform.Get().Apply (_gameObject.transform);
        }
    }

    /// <summary>
    /// Showing or hiding toggles the whole hierarchy, parented attachments included, and the FX
    /// handler. Becoming visible restarts idle with blend 0 and time -1, which PlayAnimation
    /// resolves to its plain play branch.
    /// </summary>
    private void UpdateVisible(){
        bool visible = Visible.Get ();

        if (_gameObject != null) {
            _gameObject.SetActive (visible);
        }

        if (_FXHandler != null) {
            _FXHandler.SetActive (visible);
        }

        if (visible) {
            PlayAnimation("idle", FixedPointNumber.Zero, FixedPointNumber.NegativeOne);
        }
    }

    /// <summary>
    /// Sets every animation state's speed to the time rate, which also overrides the zero speed of
    /// a frozen pose. PlayAnimation calls this before freezing, so its freeze still holds.
    /// </summary>
    private void UpdateTimeRate(){
        if(_model != null && _model.GetComponent<Animation>() != null){
            float r = Time.Rate.Get().ToFloat();

            foreach(AnimationState state in _model.GetComponent<Animation>()){
                state.speed = r;
            }
        }
    }

    /// <summary>
    /// A null layer name means 'Default'. Tracker attachments are not under the root, so they are
    /// updated separately.
    /// </summary>
    private void UpdateLayer(){
        if (_gameObject != null) {
            var layer = LayerMask.NameToLayer(Layer.Get () ?? "Default");
            _gameObject.SetLayer (layer);

            if(Attachments != null){
                foreach(var kv in Attachments){
                    var value = kv.Value;
                    if(value == null) {continue;}
                    
                    var tracker = value.GetComponent<ObjectTracker>();
                    if(tracker != null){
                        value.SetLayer(layer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the material to tint: the cached copy, else the probe material, else
    /// Renderer.material, which gives this renderer its own copy. That copy is kept in
    /// _tintedMaterial so later changes reuse it and Destroy frees it.
    /// </summary>
    private void UpdateTint(){
        if (_renderer != null) {
            var material = (_tintedMaterial ? _tintedMaterial : _lightProbeMaterial ? _lightProbeMaterial : _renderer.material);

            if (material != null) {
                material.SetColor ("_Color", Tint.Get ().ToUnityColor ());
            }

            if (_lightProbeMaterial == null && _tintedMaterial == null) {
                _tintedMaterial = material;
            }
        }
    }

    /// <summary>
    /// These three handlers pass the values unchanged to the crossfader, if the renderer has one.
    /// </summary>
    private void UpdateMainTextureIndex(){
        if (_textureCrossfader != null) {
            _textureCrossfader.MainTextureIndex = MainTextureIndex.Get ();
        }
    }
    private void UpdateAltTextureIndex(){
        if (_textureCrossfader != null) {
            _textureCrossfader.AltTextureIndex = AltTextureIndex.Get ();
        }
    }
    private void UpdateAltTextureBlend(){
        if (_textureCrossfader != null) {
            _textureCrossfader.AltTextureBlend = AltTextureBlend.Get ();
        }
    }

    /// <summary>
    /// Union of the renderer's bounds and the bounds of attachment renderers, skipping attachments
    /// that contain particle systems and renderers with zero extents. Without a renderer, the union
    /// starts from an empty box at the origin.
    /// </summary>
    public Bounds WorldBounds{
        get{
            Bounds bounds = (_renderer != null ? _renderer.bounds : new Bounds());

            foreach(var kv in Attachments){
                var value = kv.Value;
                var ps = value.GetComponentInChildren<ParticleSystem>();

                if(ps != null){
                    continue;
                }

                Renderer renderer = (value.GetComponentInChildren<SkinnedMeshRenderer>() as Renderer) ?? (value.GetComponentInChildren<Renderer>() as Renderer);
                if(renderer != null){     
                    Bounds attachmentBounds = renderer.bounds;
                    if(attachmentBounds.extents != Vector3.zero){
                        bounds.Encapsulate(attachmentBounds);
                    }
                }
            }

            return bounds;
        }
    }

    /// <summary>
    /// Projects the root position and its world extents with the main camera, giving a box in
    /// pixels centered on the middle of the screen. Example: on a 1920x1080 screen, a point
    /// projected to (960, 540) gives center (0, 0). The size is twice the projected extents.
    /// </summary>
    public Bounds ScreenBounds{
        get{
            Bounds bounds = WorldBounds;

            Vector3 position = _gameObject.transform.position;
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(position);
            Vector3 screenExtents = Camera.main.WorldToScreenPoint(position + bounds.extents) - screenPoint;

            int screenHeight = Screen.height;
            int screenWidth = Screen.width;

            screenPoint.x -= screenWidth / 2.0f;
            screenPoint.y -= screenHeight / 2.0f;

            return new Bounds(screenPoint, screenExtents * 2f);
        }
    }

    /// <summary>
    /// Looks the name up as a prototype key first, then as a state name on the model; returns null
    /// without a model.
    /// </summary>
    private AnimationState GetAnim(string name_){
        if (_model == null) {
            return null;
        }

        AnimationInfo info = _animations.GetOrDefault(name_, null);

        return (info != null ? info.State : _model.GetComponent<Animation>()[name_]);
    }

    /// <summary>
    /// A non-negative blend_ is used as given. A negative one takes the animation's own blend if
    /// that is zero or more, otherwise the model default. Example: -1 with a per-animation blend of
    /// 0.25 gives 0.25.
    /// </summary>
    private float GetBlendTime(string name_, FixedPointNumber blend_){
        if (blend_ >= FixedPointNumber.Zero) {
            return blend_.ToFloat();
        }

        AnimationInfo info = _animations.GetOrDefault(name_, null);
        if (info != null && info.Info != null && info.Info.Blend >= 0) {
            return info.Info.Blend;
        }

        return Proto.Model.DefaultBlendTime;
    }

    public virtual bool HasAnimation(string name_){
       return !String.IsNullOrEmpty (name_) && GetAnim (name_) != null;
    }

    /// <summary>
    /// 'idle' is redirected to the current idle state and played with StopAll; other names play on
    /// layer 1 above it. A blend_ below zero uses the configured blend. A positive blend
    /// crossfades, zero blend with specificTime_ -1 plays normally, and any other time freezes the
    /// state at that time with speed 0. Example: 'attack' with blend -1, no per-animation blend and
    /// a default of 0.2 crossfades over 0.2 s.
    /// </summary>
    public virtual void PlayAnimation(string name_, FixedPointNumber blend_, FixedPointNumber specificTime_, bool restart_ = false){
        if(_model != null){
            float blend = GetBlendTime (name_, blend_);

            if (name_ == "idle") {
                AnimationState idleState = GetAnim (_idleAnimName);
                if (idleState != null) {

                    UpdateTimeRate();

                    // cross fade by default
                    if (blend > 0) {
                        _model.GetComponent<Animation>().CrossFade(idleState.name, blend, PlayMode.StopAll);
                    }
                    // play idle at current time
                    else if(specificTime_ == FixedPointNumber.NegativeOne) {
                        _model.GetComponent<Animation>().Play(idleState.name, PlayMode.StopAll);
                    }
                    // play idle and set time
                    else {
                        _model.GetComponent<Animation>()[idleState.name].time = specificTime_.ToFloat();
                        _model.GetComponent<Animation>()[idleState.name].speed = 0f;
                        _model.GetComponent<Animation>().Play(idleState.name, PlayMode.StopAll);
                    }
                }
            }else{
                AnimationState anim = GetAnim(name_);
            
                if(anim != null){
                    bool playing = _model.GetComponent<Animation>().IsPlaying(anim.name);

                    if(name_ == "die"){
                        // dead people don't loop
                        anim.wrapMode = WrapMode.ClampForever;
                    }
                    // base on http://docs.unity3d.com/Documentation/ScriptReference/AnimationState-layer.html we should set this if we want it to always play
                    anim.layer = 1;

                    // set our time cursor to 0
                    // otherwise, restarting an anim from halfway in will have it actually be queued, and play at time 0 after your anim finishes
                    if (restart_ && playing || 
                        _model.GetComponent<Animation>()[anim.name].speed == 0f && specificTime_ == FixedPointNumber.NegativeOne) {
                        // This also resets a state frozen by an earlier specific-time call when no
                        // time is given; UpdateTimeRate below then restores its speed.
                        anim.time = 0;
                        playing = false;
                    }

                    UpdateTimeRate();

                    if(blend > 0){
                        // cross fade
                        if(!playing){
                            _model.GetComponent<Animation>().CrossFade(anim.name, blend);
                        }
                        // queue cross fade
                        else{
                            // When the state is already playing, QueueMode.PlayNow starts a queued
                            // copy at once instead of waiting for the current play to end.
                            _model.GetComponent<Animation>().CrossFadeQueued(anim.name, blend, QueueMode.PlayNow);
                        }
                    }
                    else if(specificTime_ == FixedPointNumber.NegativeOne){
                        // play
                        if(!playing){
                            _model.GetComponent<Animation>().Play(anim.name);
                        }
                        // queue play
                        else{
                            _model.GetComponent<Animation>().CrossFadeQueued(anim.name, 0, QueueMode.PlayNow);
                        }
                    }
                    else {
                        // if a specific time is specified, we don't do any blending and force a specific time
                        _model.GetComponent<Animation>()[anim.name].time = specificTime_.ToFloat();
                        _model.GetComponent<Animation>()[anim.name].speed = 0f;
                        _model.GetComponent<Animation>().Play(anim.name, PlayMode.StopAll);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the prototype's event table for that key itself, not a copy, or null when the key is
    /// unknown.
    /// </summary>
    public virtual Dictionary<string, FixedPointNumber> GetAnimationEvents(string name_){
        Dictionary<string, FixedPointNumber> events = null;

        var info = _animations.GetOrDefault(name_, null);
        if (info != null && info.Info != null) {
            events = info.Info.Events;
        }

        return events;
    }

    /// <summary>
    /// Clip length in seconds, or zero for unknown names.
    /// </summary>
    public virtual FixedPointNumber GetAnimationDuration(string name_){
        AnimationState anim = GetAnim (name_);
        return (anim != null ? anim.length.ToFixedPointNumber() : FixedPointNumber.Zero);
    }

    /// <summary>
    /// The fx_ name is mapped through the prototype's FX table, falling back to the name itself;
    /// attached effects also need the game object.
    /// </summary>
    public virtual void StartFX(string id_, string fx_, string attach_, bool child_, FXEffect.Loop loop_, TimeSpan duration_, CallbackToken stopToken_, ITaskManager taskManager_, IBindable<FixedPointNumber> rate_, Action<object> callback_){
        if (_FXHandler != null && _gameObject != null) {
            _FXHandler.StartFX(id_, Proto.FX.GetOrDefault(fx_, fx_), attach_, child_, loop_, duration_, stopToken_, taskManager_, rate_, callback_);
        }
    }

    /// <summary>
    /// The position-based variant needs only the FX handler.
    /// </summary>
    public virtual void StartFX(string id_, string fx_, FVector3 position_, FXEffect.Loop loop_, TimeSpan duration_, CallbackToken stopToken_, ITaskManager taskManager_, IBindable<FixedPointNumber> rate_, Action<object> callback_){
        if (_FXHandler != null) {
            _FXHandler.StartFX(id_, Proto.FX.GetOrDefault(fx_, fx_), position_, loop_, duration_, stopToken_, taskManager_, rate_, callback_);
        }
    }

    public virtual void StopFX(string id_, bool immediate_){
        if (_FXHandler != null && _gameObject != null) {
            _FXHandler.StopFX (id_, immediate_);
        }
    }

    /// <summary>
    /// Press, Tap and Touch each publish a named event that carries this object under 'ux', sourced
    /// from this object and its sim object; Touch can be limited to a scope.
    /// </summary>
    public virtual void Press(){
        Manager.Publish (new NamedEvent ("ux_pressed", new Dictionary<string, object>{{"ux", this}}), this, SimObject);
    }

    public virtual void Tap(){
        Manager.Publish(new NamedEvent("ux_tapped", new Dictionary<string, object>{{"ux", this}}), this, SimObject);
    }

    public virtual void Touch(IEventScope scope_ = null){
        Manager.Publish(new NamedEvent("ux_touched", new Dictionary<string, object>{{"ux", this}}), this, SimObject, scope_);
    }

    #endregion

    /// <summary>
    /// Requests a collider resize on the next Update, capturing the original collider the first
    /// time. restore_ chooses the original size over the size derived from the bounds. Turning on
    /// offscreen updates makes the skinned renderer refresh its local bounds for that pass.
    /// </summary>
    public void UpdateBoxCollider(bool restore_){
        BoxCollider boxCollider = GameObject != null ? GameObject.GetComponentInChildren<BoxCollider> () : null;
        if (boxCollider != null) {
            if (_originalBoxColliderBounds.size == Vector3.zero) {
                _originalBoxColliderBounds.size = boxCollider.size;
                _originalBoxColliderBounds.center = boxCollider.center;
            }
            _restoreCollider = restore_;
            _updateColliderNextFrame = true;
        }

        SkinnedMeshRenderer skinnedMeshRenderer = _renderer as SkinnedMeshRenderer;
        if (skinnedMeshRenderer != null) {
           skinnedMeshRenderer.updateWhenOffscreen = true;
        }
    }


    /// <summary>
    /// Static pools keyed by prefab name and shared by every instance: Destroy enqueues deactivated
    /// objects and InitializeInt dequeues them.
    /// </summary>
    private static Dictionary<string, Queue<GameObject>> _prefabPools_ = new Dictionary<string, Queue<GameObject>> ();
}
