/*
 * Presents one room of a dungeon in the scene and links it to its neighbours as a doubly linked
 * chain of rooms. A room is built from its generated data or prototype, then bound to a
 * DungeonRoom sim object, which subscribes it to "encounter_start" and "encounter_finish" events.
 * Those events create or tear down the encounter's UX object and its character UX objects. Start
 * measures the entrance and exit anchors, and BuildPaths turns the named child objects of the room
 * prefab into lookup tables of spawn points, navigation paths, camera paths and nodes. Scripts
 * read all of this by key through the IScriptInspectable members.
 */
using UnityEngine;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Events;
using EVVONEX.Core.BFScript;
using System.Linq;

public class DungeonRoomUX : ScriptableUXObject, IScriptInspectable
{
  /// <summary>
  /// Current encounter's UX object. SetDungeonRoom sets it on load, and OnEvent replaces or clears
  /// it through queued actions, so it can lag behind the event by one queue flush.
  /// </summary>
  UXObject _encounterUX = null;

  /// <summary>
  /// Filled by BuildPaths and keyed by child GameObject name. These fields stay null until
  /// BuildPaths has run.
  /// </summary>
  Dictionary<string, NavigateEffect.WaypointInfo> _spawnPoints;
  Dictionary<string, List<NavigateEffect.WaypointInfo>> _navPaths;
  Dictionary<string, List<ITransform>> _cameraPaths;
  Dictionary<string, ITransform> _nodes;
  /// <summary>
  /// Maps a trimmed, lower-cased tag to every node carrying it. Like _nodes, it is only assigned
  /// when the prefab has a "Nodes" child.
  /// </summary>
  Dictionary<string, List<ITransform>> _taggedNodes;
  /// <summary>
  /// _prevRoom and _nextRoom form the chain: the constructor sets both ends, and IsFirst and IsLast
  /// test them for null.
  /// </summary>
  DungeonRoomUX _prevRoom = null;
  DungeonRoomUX _nextRoom = null;

  /// <summary>
  /// Set in Start: the room origin minus the entrance anchor's world position, and the exit
  /// anchor's position minus the room origin.
  /// </summary>
  public Vector3 EntranceOffset;
  public Vector3 ExitOffset;
  /// <summary>
  /// Wraps the instance method "IsIdling" as a script-callable function for the "is_idling" key.
  /// The MethodInfo is looked up by reflection once and kept in a static field, while each instance
  /// builds its own ScriptFunction bound to itself on first access.
  /// </summary>
  private ScriptFunction ScriptMethod_IsIdling
  {
    get
    {
      _ScriptMethod_IsIdling_info_ = _ScriptMethod_IsIdling_info_  ?? MemberReferenceExtensions.GetMethod<System.Func<string[], bool>>( this.GetType(), "IsIdling", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public );
      _ScriptMethod_IsIdling = _ScriptMethod_IsIdling ?? ScriptFunction.Create( this, _ScriptMethod_IsIdling_info_, _ScriptMethod_IsIdling_default_params_ );
      return _ScriptMethod_IsIdling;
    }
  }
  static System.Reflection.MethodInfo _ScriptMethod_IsIdling_info_ = null;
  /// <summary>
  /// A one-element array holding null, passed to ScriptFunction.Create as the default parameter
  /// values for IsIdling.
  /// </summary>
  static object[] _ScriptMethod_IsIdling_default_params_ = new object[]{null };private ScriptFunction _ScriptMethod_IsIdling = null;

  /// <summary>
  /// Same lazy pattern as ScriptMethod_IsIdling, for a method "Front" taking a FixedPointNumber and
  /// returning an FVector3. It is exposed under the "front" key.
  /// </summary>
  private ScriptFunction ScriptMethod_Front
  {
    get
    {
      _ScriptMethod_Front_info_ = _ScriptMethod_Front_info_  ?? MemberReferenceExtensions.GetMethod<System.Func<FixedPointNumber, FVector3>>( this.GetType(), "Front", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public );
      _ScriptMethod_Front = _ScriptMethod_Front ?? ScriptFunction.Create( this, _ScriptMethod_Front_info_, true);
      return _ScriptMethod_Front;
    }
  }
  static System.Reflection.MethodInfo _ScriptMethod_Front_info_ = null;
  private ScriptFunction _ScriptMethod_Front = null;

  /// <summary>
  /// Mirror of ScriptMethod_Front for the "back" key, bound to a method named "Back".
  /// </summary>
  private ScriptFunction ScriptMethod_Back
  {
    get
    {
      _ScriptMethod_Back_info_ = _ScriptMethod_Back_info_  ?? MemberReferenceExtensions.GetMethod<System.Func<FixedPointNumber, FVector3>>( this.GetType(), "Back", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public );
      _ScriptMethod_Back = _ScriptMethod_Back ?? ScriptFunction.Create( this, _ScriptMethod_Back_info_ , true);
      return _ScriptMethod_Back;
    }
  }
  static System.Reflection.MethodInfo _ScriptMethod_Back_info_ = null;
  private ScriptFunction _ScriptMethod_Back = null;

  /// <summary>
  /// Chains to the prototype constructor using the generated room's Proto.UX, then keeps the
  /// generated data for the "generated" script key.
  /// </summary>
  public DungeonRoomUX(DungeonUX dungeonUX_, GeneratedDungeonRoom generated_, DungeonRoomUX prevRoom_, Dictionary<string, object> params_ = null) :
    this(dungeonUX_, generated_.Proto.UX, prevRoom_, params_)
  {
    _generated = generated_;
  }

  /// <summary>
  /// Passing the previous room also sets that room's _nextRoom to this one, so constructing rooms
  /// in order builds the chain in both directions.
  /// </summary>
  public DungeonRoomUX(DungeonUX dungeonUX_, ProtoUX proto_, DungeonRoomUX prevRoom_, Dictionary<string, object> params_ = null) :
    base(dungeonUX_, proto_, params_)
  {
    _prevRoom = prevRoom_;
    if(_prevRoom != null) {
      _prevRoom._nextRoom = this;
    }
  }

  #region IScriptInspectable

  /// <summary>
  /// Maps a script key to a property, field or bound method. Any other key, including null, goes to
  /// the default branch and is looked up in Values. A new key has to be added here, in ScriptIsSet
  /// and in ScriptTryGet, or the three will disagree.
  /// </summary>
  public object ScriptGet(object key_)
  {
    switch(key_?.ToString()) {
      case "abilities": return Abilities;
      case "alt_texture_blend": return AltTextureBlend;
      case "alt_texture_index": return AltTextureIndex;
      case "animations": return _animations;
      case "async_tasks": return _asyncTasks;
      case "attachments": return Attachments;
      case "audio_pitch": return AudioPitch;
      case "back": return ScriptMethod_Back;
      case "bones": return _bones;
      case "camera_paths": return CameraPaths;
      case "children": return Children;
      case "context": return Context;
      case "destroyed": return Destroyed;
      case "encounter": return Encounter;
      case "entrance_offset": return EntranceOffset;
      case "exit_offset": return ExitOffset;
      case "front": return ScriptMethod_Front;
      case "fx": return FXHandler;
      case "game_object": return GameObject;
      case "generated": return _generated;
      case "home": return HomeTransform;
      case "home_tint": return HomeTint;
      case "id": return InstanceID;
      case "idle_anim": return IdleAnimName;
      case "is_first": return IsFirst;
      case "is_idling": return ScriptMethod_IsIdling;
      case "is_last": return IsLast;
      case "layer": return Layer;
      case "lights": return Lights;
      case "main_texture_index": return MainTextureIndex;
      case "manager": return Manager;
      case "model": return Model;
      case "nav_paths": return NavPaths;
      case "next_room": return _nextRoom;
      case "nodes": return Nodes;
      case "params": return Params;
      case "parent": return Parent;
      case "position": return Position;
      case "prev_room": return _prevRoom;
      case "proto": return Proto;
      case "radius": return Radius;
      case "rotation": return Rotation;
      case "scale": return Scale;
      case "screen_bounds": return ScreenBounds;
      case "serial_tasks": return _serialTasks;
      case "sim_object": return SimObject;
      case "sound_handler": return SoundHandler;
      case "spawn_points": return SpawnPoints;
      case "tagged_nodes": return TaggedNodes;
      case "task_index": return _taskIndex;
      case "tint": return Tint;
      case "transform": return Transform;
      case "values": return Values;
      case "velocity": return Velocity;
      case "visible": return Visible;
      case "world_bounds": return WorldBounds;
      case "time": return Time;
      // The null-conditional call yields null when Values offers no inspectable view.
      default: return Values.AsScriptInspectable()?.ScriptGet(key_);
    }
  }

  /// <summary>
  /// Every named key reports true even when its value is null. Other keys are only set when Values
  /// exists and reports them set.
  /// </summary>
  public bool ScriptIsSet(object key_)
  {
    switch(key_?.ToString()) {
      case "abilities": return true;
      case "alt_texture_blend": return true;
      case "alt_texture_index": return true;
      case "animations": return true;
      case "async_tasks": return true;
      case "attachments": return true;
      case "audio_pitch": return true;
      case "back": return true;
      case "bones": return true;
      case "camera_paths": return true;
      case "children": return true;
      case "context": return true;
      case "destroyed": return true;
      case "encounter": return true;
      case "entrance_offset": return true;
      case "exit_offset": return true;
      case "front": return true;
      case "fx": return true;
      case "game_object": return true;
      case "generated": return true;
      case "home": return true;
      case "home_tint": return true;
      case "id": return true;
      case "idle_anim": return true;
      case "is_first": return true;
      case "is_idling": return true;
      case "is_last": return true;
      case "layer": return true;
      case "lights": return true;
      case "main_texture_index": return true;
      case "manager": return true;
      case "model": return true;
      case "nav_paths": return true;
      case "next_room": return true;
      case "nodes": return true;
      case "params": return true;
      case "parent": return true;
      case "position": return true;
      case "prev_room": return true;
      case "proto": return true;
      case "radius": return true;
      case "rotation": return true;
      case "scale": return true;
      case "screen_bounds": return true;
      case "serial_tasks": return true;
      case "sim_object": return true;
      case "sound_handler": return true;
      case "spawn_points": return true;
      case "tagged_nodes": return true;
      case "task_index": return true;
      case "tint": return true;
      case "transform": return true;
      case "values": return true;
      case "velocity": return true;
      case "visible": return true;
      case "world_bounds": return true;
      case "time": return true;
      default: return Values != null && Values.AsScriptInspectable().ScriptIsSet(key_);
    }
  }
  /// <summary>
  /// Same key table as ScriptGet, but it reports success. An unknown key returns false with a null
  /// result unless Values has an inspectable view that knows it.
  /// </summary>
  public bool ScriptTryGet(object key_, out object result_)
  {
    switch(key_?.ToString()) {
      case "abilities": result_ = Abilities; return true;
      case "alt_texture_blend": result_ = AltTextureBlend; return true;
      case "alt_texture_index": result_ = AltTextureIndex; return true;
      case "animations": result_ = _animations; return true;
      case "async_tasks": result_ = _asyncTasks; return true;
      case "attachments": result_ = Attachments; return true;
      case "audio_pitch": result_ = AudioPitch; return true;
      case "back": result_ = ScriptMethod_Back; return true;
      case "bones": result_ = _bones; return true;
      case "camera_paths": result_ = CameraPaths; return true;
      case "children": result_ = Children; return true;
      case "context": result_ = Context; return true;
      case "destroyed": result_ = Destroyed; return true;
      case "encounter": result_ = Encounter; return true;
      case "entrance_offset": result_ = EntranceOffset; return true;
      case "exit_offset": result_ = ExitOffset; return true;
      case "front": result_ = ScriptMethod_Front; return true;
      case "fx": result_ = FXHandler; return true;
      case "game_object": result_ = GameObject; return true;
      case "generated": result_ = _generated; return true;
      case "home": result_ = HomeTransform; return true;
      case "home_tint": result_ = HomeTint; return true;
      case "id": result_ = InstanceID; return true;
      case "idle_anim": result_ = IdleAnimName; return true;
      case "is_first": result_ = IsFirst; return true;
      case "is_idling": result_ = ScriptMethod_IsIdling; return true;
      case "is_last": result_ = IsLast; return true;
      case "layer": result_ = Layer; return true;
      case "lights": result_ = Lights; return true;
      case "main_texture_index": result_ = MainTextureIndex; return true;
      case "manager": result_ = Manager; return true;
      case "model": result_ = Model; return true;
      case "nav_paths": result_ = NavPaths; return true;
      case "next_room": result_ = _nextRoom; return true;
      case "nodes": result_ = Nodes; return true;
      case "params": result_ = Params; return true;
      case "parent": result_ = Parent; return true;
      case "position": result_ = Position; return true;
      case "prev_room": result_ = _prevRoom; return true;
      case "proto": result_ = Proto; return true;
      case "radius": result_ = Radius; return true;
      case "rotation": result_ = Rotation; return true;
      case "scale": result_ = Scale; return true;
      case "screen_bounds": result_ = ScreenBounds; return true;
      case "serial_tasks": result_ = _serialTasks; return true;
      case "sim_object": result_ = SimObject; return true;
      case "sound_handler": result_ = SoundHandler; return true;
      case "spawn_points": result_ = SpawnPoints; return true;
      case "tagged_nodes": result_ = TaggedNodes; return true;
      case "task_index": result_ = _taskIndex; return true;
      case "tint": result_ = Tint; return true;
      case "transform": result_ = Transform; return true;
      case "values": result_ = Values; return true;
      case "velocity": result_ = Velocity; return true;
      case "visible": result_ = Visible; return true;
      case "world_bounds": result_ = WorldBounds; return true;
      case "time": result_ = Time; return true;
      default: {
        IScriptInspectable inspectable = Values.AsScriptInspectable();
        if(inspectable != null) {
          return inspectable.ScriptTryGet(key_, out result_);
        }
        result_ = null;
        return false;
      }
    }
  }
  #endregion
  /// <summary>
  /// Read-only views of the state filled by OnEvent, SetDungeonRoom and BuildPaths; each returns
  /// the live dictionary or object, not a copy.
  /// </summary>
  public UXObject Encounter
  {
    get { return _encounterUX; }
  }

  public Dictionary<string, NavigateEffect.WaypointInfo> SpawnPoints
  {
    get { return _spawnPoints; }
  }
  public Dictionary<string, List<NavigateEffect.WaypointInfo>> NavPaths
  {
    get { return _navPaths; }
  }
  public Dictionary<string, List<ITransform>> CameraPaths
  {
    get { return _cameraPaths; }
  }
  public Dictionary<string, ITransform> Nodes
  {
    get { return _nodes; }
  }

  public Dictionary<string, List<ITransform>> TaggedNodes
  {
    get { return _taggedNodes; }
  }

  /// <summary>
  /// True for the room built with no previous room. IsLast stays true until a later room is
  /// constructed with this one as its previous room.
  /// </summary>
  public bool IsFirst
  {
    get { return _prevRoom == null; }
  }

  public bool IsLast
  {
    get { return _nextRoom == null; }
  }

  /// <summary>
  /// Binds the sim object, then replays one event so this room and its event handler react to it at
  /// once. The handler is only dispatched when one exists.
  /// </summary>
  public void SetDungeonRoom(DungeonRoom room_, Event event_, IEventScope[] scopes_)
  {
    // Set the room silently, then apply the event so we load the proper simobject.
    SetDungeonRoom(room_);
    OnEvent(scopes_, event_);
    if(_eventHandler != null) {
      _eventHandler.Dispatch(scopes_, event_);
    }
  }

  /// <summary>
  /// With load_ set and an encounter already running, it creates the encounter UX directly. Without
  /// load_, the encounter UX only appears on a later "encounter_start" event.
  /// </summary>
  public void SetDungeonRoom(DungeonRoom room_, bool load_ = false)
  {
    SetSimObject(room_);
    if(load_ && room_.CurrentEncounter != null) {
      _encounterUX = new UXObject(this, room_.CurrentEncounter);
    }
  }

  /// <summary>
  /// After the base binding, it subscribes this object to both encounter events of the new sim
  /// object. A null sim object skips the subscriptions.
  /// </summary>
  protected override void SetSimObject(SimObject simObject_)
  {
    base.SetSimObject(simObject_);
    if(simObject_ != null) {
      Manager.AddSubscriber("encounter_start", this, simObject_);
      Manager.AddSubscriber("encounter_finish", this, simObject_);
    }
  }

  /// <summary>
  /// The prefab must contain an "Anchors" child with descendants named "Entrance" and "Exit". For
  /// example, with the room at (0,0,0), the entrance at (-5,0,0) and the exit at (5,0,0), both
  /// offsets are (5,0,0).
  /// </summary>
  public override void Start()
  {
    base.Start();
    Transform anchors = GameObject.transform.Find("Anchors");
    Transform entrance = anchors.FindChildRecursive("Entrance");
    Transform exit = anchors.FindChildRecursive("Exit");

    EntranceOffset = GameObject.transform.position - entrance.position;
    ExitOffset = exit.position - GameObject.transform.position;
  }

  /// <summary>
  /// Generated data passed to the first constructor. It stays null when a room is built from a bare
  /// prototype.
  /// </summary>
  private GeneratedDungeonRoom _generated;

  /// <summary>
  /// Turns each formation's coordinates into scaled, rotated offsets. The result is keyed by unit
  /// count, so a later formation with the same count replaces an earlier one. For example,
  /// rotation_ 90 gives a zero-degree turn, so the offsets are just the coordinates times scale_.
  /// </summary>
  public static Dictionary<int,FTransform[]> GetOffsetsFromProtoFormations(List<ProtoFormation> formations_, float rotation_ = 0f, float scale_ = 1f)
  {
    Dictionary<int,FTransform[]> results = new Dictionary<int, FTransform[]>();
    foreach(ProtoFormation pf in formations_) {
      int size = pf.Coordinates.Length;

      var ts = new FTransform[size];
      for(int i = 0; i < size; i++) {
        // The scale is applied in fixed point, then the vector goes through a Unity Vector3 for
        // the quaternion rotation and is converted back to FVector3.
        var rot = Quaternion.AngleAxis(rotation_ - 90f, Vector3.up); // rotate so that first unit is entering the screen from 'onscreen_left'.
        ts[i] = new FTransform((rot * (pf.Coordinates[i] * scale_.ToFixedPointNumber()).ToVector3()).ToFVector3());
      }
      results[size] = ts;
    }

    return results;
  }

  // Builds paths as dictionaries.
  public void BuildPaths()
  {
    // Recreated on every call, so rebuilding drops the old spawn points, nav paths and camera
    // paths.
    _spawnPoints = new Dictionary<string, NavigateEffect.WaypointInfo>();

    ProtoBattleFormation battleFormation = null;

    GameObject battleIndicatorNav = Utility.GetNamedChild(GameObject, "SpawnPoints");
    if(battleIndicatorNav != null) {
      for(int si = 0; si < battleIndicatorNav.transform.childCount; ++si) {
        // Each point starts from battleFormation and only changes it when it has a
        // WaypointPathPoint, which also supplies the scale. Otherwise the scale stays at 1.
        ProtoBattleFormation currFormation = battleFormation;
        GameObject spawnPointObject = battleIndicatorNav.transform.GetChild(si).gameObject;
        WaypointPathPoint wp = spawnPointObject.GetComponent<WaypointPathPoint>();
        float scale = 1f;
        if(wp != null) {
          scale = wp.FormationScale;
          currFormation = RPGData.LoadedData.BattleFormations.GetOrDefault(wp.FormationName, battleFormation) as ProtoBattleFormation;
        }
        // Only the yaw (Y euler angle) of the point orients the formation; pitch and roll are
        // ignored.
        var offsets = GetOffsetsFromProtoFormations(currFormation.Formations, spawnPointObject.transform.rotation.eulerAngles.y, scale);
        // Keyed by the child's name, so two spawn points with the same name leave only the later
        // one.
        _spawnPoints[spawnPointObject.name] = new NavigateEffect.WaypointInfo { Formation = new FormationTransform(spawnPointObject.transform.ToFTransform(), offsets), NavigationEffect = wp != null ? wp.NavigationEffect : null };

      }
    }

    _navPaths = new Dictionary<string, List<NavigateEffect.WaypointInfo>>();
    GameObject navPaths = Utility.GetNamedChild(this.GameObject, "NavPaths");
    if(navPaths != null) {
      for(int i = 0; i < navPaths.transform.childCount; ++i) {
        // Each child of "NavPaths" becomes one list, keeping the order returned by GetWaypoints
        // and keyed by the path object's name.
        WaypointPath path = navPaths.transform.GetChild(i).gameObject.GetComponent<WaypointPath>();
        List<NavigateEffect.WaypointInfo> ll = new List<NavigateEffect.WaypointInfo>();
        foreach(Component c in path.GetWaypoints()) {
          ProtoBattleFormation currFormation = battleFormation;
          WaypointPathPoint wp = c.GetComponent<WaypointPathPoint>();
          float scale = 1f;
          if(wp != null) {
            // The formation is looked up by name, with battleFormation as the fallback for unknown
            // names.
            currFormation = RPGData.LoadedData.BattleFormations.GetOrDefault(wp.FormationName, battleFormation);
            scale = wp.FormationScale;
          }
          var offsets = GetOffsetsFromProtoFormations(currFormation.Formations, c.transform.rotation.eulerAngles.y, scale);
          ll.Add(new NavigateEffect.WaypointInfo { Formation = new FormationTransform(c.transform.ToFTransform(), offsets), NavigationEffect = wp.NavigationEffect });
        }
        _navPaths[path.gameObject.name] = ll;
      }
    }

    // Camera path points keep the child order under each path object.
    _cameraPaths = new Dictionary<string, List<ITransform>>();
    Transform camPaths = GameObject.transform.Find("CameraPaths");
    if(camPaths != null) {
      for(int i = 0; i < camPaths.gameObject.transform.childCount; i++) {
        GameObject cameraPathObject = camPaths.gameObject.transform.GetChild(i).gameObject;
        List<ITransform> path = new List<ITransform>();
        for(int j = 0; j < cameraPathObject.transform.childCount; j++) {
          GameObject pathPointObject = cameraPathObject.transform.GetChild(j).gameObject;
          WaypointPathPoint waypoint = pathPointObject.GetComponent<WaypointPathPoint>();

          // Points with a WaypointPathPoint carry their navigation effect and no formation
          // offsets; plain children are wrapped in a TransformInspector. Either way the list holds
          // ITransform values.
          if(waypoint != null) {
            path.Add(new NavigateEffect.WaypointInfo { Formation = new FormationTransform(pathPointObject.transform.ToFTransform(), null), NavigationEffect = waypoint.NavigationEffect });
          } else {
            path.Add(new TransformInspector(pathPointObject.transform));
          }
        }
        _cameraPaths[cameraPathObject.gameObject.name] = path;
      }
    }

    // Build the nodes list.
    Transform nodesT = GameObject.transform.Find("Nodes");
    // With no "Nodes" child, _nodes and _taggedNodes keep whatever they held before.
    if(nodesT != null) {
      GameObject nodesParent = nodesT.gameObject;

      _nodes = new Dictionary<string, ITransform>();
      _taggedNodes = new Dictionary<string, List<ITransform>>();

      for(int i = 0; i < nodesParent.transform.childCount; i++) {
        GameObject child = nodesParent.transform.GetChild(i).gameObject;
        var tags = child.GetComponent<TagList>();
        // Add the tagged nodes.
        var ft = child.transform.ToFTransform();
        // A node may carry several tags. The same FTransform object goes into each tag list and
        // into _nodes.
        if(tags != null && tags.Tags != null) {
          // Tags are trimmed and lower-cased, so " Door " and "door" share one list.
          foreach(var tag in tags.Tags.Select(t => t.Trim().ToLower())) {
            var l = _taggedNodes.GetOrCreate(tag);
            l.Add(ft);
          }

        }
        // Add the node by name.
        if(_nodes.ContainsKey(child.name)) {
          // The name check comes after the tag lists are filled, so a duplicate's tags are already
          // recorded when this throws.
          throw new System.InvalidOperationException("Duplicate node name found in node list. " + child.name);
        }
        _nodes[child.name] = ft;
      }
    }

  }

  /** Set up lighting from Proto.Lights */
  public void SetupLighting()
  {
    // Replaces Lights with lights built from the prototype's light data for this room's
    // GameObject.
    this.Lights = Proto.Lights.CreateScriptLights(Context, GameObject);
  }

  /// <summary>
  /// Runs the base handling first, then acts on the encounter events this room subscribed to in
  /// SetSimObject. "encounter_start" is checked first, so an event carrying both names is treated
  /// as a start.
  /// </summary>
  public override void OnEvent(IEventScope[] scopes_, Event event_)
  {
    base.OnEvent(scopes_, event_);

    if(event_.Names.Contains("encounter_start")) {
      var old_encounter = _encounterUX;
      var enc = event_.ScriptGetAs<EVVONEX.PELMEVEL.RPG.Encounter>("encounter");
      // An encounter whose prototype has no UX gets no UX object of its own.
      var new_encounter = ((enc.Proto.UX != null)) ? new UXObject(this, enc) : null;
      // Each of the encounter's characters gets its twin under the encounter's.
      foreach(var character in enc.Children.OfType<Character>()) {
        // If there is no encounter UX object, the characters are parented to the room instead.
        new CharacterUX(character, (UXObject)new_encounter ?? this);
      }

      // The swap is queued on the manager, so Encounter still returns the old object until the
      // queue runs. The old object is destroyed there and not at once.
      Manager.QueueAction(() => {
        if(old_encounter != null) { old_encounter.Destroy(); } _encounterUX = new_encounter;
      });
    } else if(event_.Names.Contains("encounter_finish")) {
      // The teardown is also queued, so it runs in order after any swap queued before it.
      Manager.QueueAction(() => {
        if(_encounterUX != null) { _encounterUX.Destroy(); } _encounterUX = null;
      });
    }
  }

  public override string ToString()
  {
    // Appends the room's index in the parent DungeonUX's Rooms list; IndexOf gives -1 for a room
    // not in that list.
    return string.Format("{0} ({1})", base.ToString(), (Parent as DungeonUX).Rooms.IndexOf(this));
  }
}
