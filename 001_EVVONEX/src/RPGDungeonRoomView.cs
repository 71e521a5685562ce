/*
 * Presents one room of a dungeon SimObject as a 3D scene behind this dialog, with the room's
 * treasure chest and its team's characters spawned into it. LoadRoom fades a "Dim" panel to opaque
 * and tears down the current room. It then reuses a cached room instance or loads and instantiates
 * the room prefab, sets up the camera, chest and characters, and fades back in. Update advances
 * the dim fade and the camera zoom over time, and a finished fade runs a stored callback, which is
 * how LoadRoom orders its steps. Script code reads the view through the IScriptInspectable
 * members, and Show, Hide and Cleanup reactivate, hide or tear down the room.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Math.Easing;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Hammer;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

[ProtoName("rpg_dungeon_room_view")]
public class RPGDungeonRoomView : DialogBase, IScriptInspectable
{
	/// <summary>
	/// Tracks the Dim panel's opacity: Out means the dim is fully opaque at 1 and hides the scene,
	/// In means it is fully transparent at 0.
	/// </summary>
	private enum FadeState
	{
		FadingIn,
		In,
		FadingOut,
		Out
	}

	/// <summary>
	/// Tracks which camera pose is current: In uses _cameraIn and Out uses _cameraOut, and the
	/// Zooming states interpolate between them in Update.
	/// </summary>
	private enum ZoomState
	{
		ZoomingIn,
		In,
		ZoomingOut,
		Out
	}

    private dfPanel _dim;

    private SimObject _dungeon;
    private BindableList<ScriptableUXObject> _characters = new BindableList<ScriptableUXObject>();
    /// <summary>
    /// Instantiated rooms keyed by room index, so revisiting a room reuses its instance.
    /// CleanupRoom only deactivates them, and they live under _myDungeon until OnDestroy.
    /// </summary>
    private Dictionary<int, GameObject> _rooms = new Dictionary<int, GameObject>();
    /// <summary>
    /// -1 means no room is shown. LoadRoom sets it only once the room is ready, and CleanupRoom
    /// resets it.
    /// </summary>
    private int _roomIndex = -1;
    private GameObject _room;
    private ScriptableUXObject _chest;
    /// <summary>
    /// Parent object for all room instances, created on the first prefab load.
    /// </summary>
    private GameObject _myDungeon;
    
	private FadeState _fadeState = FadeState.Out;
    /// <summary>
    /// Back-dated start time of the current fade, so a fade can begin from a partial opacity
    /// instead of from its start value.
    /// </summary>
    private float _fadeTime;
    private const float FADE_DURATION = 0.1f;
    /// <summary>
    /// Runs once when a FadingIn or FadingOut reaches its end in Update, then is cleared.
    /// </summary>
    private Action _fadeCallback;

    private ZoomState _zoomState = ZoomState.In;
    private float _zoomTime;
    private const float ZOOM_DURATION = 0.5f;
    /// <summary>
    /// The two camera poses. Scale.x holds the field of view, not a scale.
    /// </summary>
    private FTransform _cameraIn;
    private FTransform _cameraOut;

    /// <summary>
    /// Gates OnClick; taps are ignored while false.
    /// </summary>
    public bool AllowTap;

	private static MethodInfo _ScriptMethod_Subscribe_info_;
	private ScriptFunction _ScriptMethod_Subscribe;

	/// <summary>
	/// The reflected public Subscribe method is looked up once per type and kept in a static field.
	/// Each instance wraps it lazily in its own ScriptFunction.
	/// </summary>
	private ScriptFunction ScriptMethod_Subscribe
	{
		get
		{
			_ScriptMethod_Subscribe_info_ = _ScriptMethod_Subscribe_info_ ?? base.GetType().GetMethod<Func<IScriptInspectable, Expression[], IBindable>>("Subscribe", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			_ScriptMethod_Subscribe = _ScriptMethod_Subscribe ?? ScriptFunction.Create(this, _ScriptMethod_Subscribe_info_, false, false);
			return _ScriptMethod_Subscribe;
		}
	}

	/// <summary>
	/// Maps script key names to this view's state. A null key switches on null and falls to the
	/// default branch. Unknown keys go to ScriptDefault and give null when it is not inspectable.
	/// </summary>
	public object ScriptGet(object key_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
		case "characters":
			return _characters;
		case "chest":
			return _chest;
		case "input_enabled":
			return _scriptInputEnabled;
		case "is_focused":
			return _scriptFocused;
		case "is_showing":
			return _scriptShowing;
		case "name":
			return Name;
		case "pending_asset_requests":
			return PendingAssetRequests;
		case "resources":
			return ResourceWidgets;
		case "room":
			return _room;
		case "shown_before":
			return ShownBefore;
		case "subscribe":
			return ScriptMethod_Subscribe;
		case "ux_dialog":
			return UXDialog;
		default:
			return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
		}
	}

	/// <summary>
	/// The key list here must match the cases in ScriptGet and ScriptTryGet, or scripts would see a
	/// key as unset while it still returns a value.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
		case "characters":
		case "chest":
		case "input_enabled":
		case "is_focused":
		case "is_showing":
		case "name":
		case "pending_asset_requests":
		case "resources":
		case "room":
		case "shown_before":
		case "subscribe":
		case "ux_dialog":
			return true;
		default:
			return ScriptDefault != null && ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
		}
	}

	/// <summary>
	/// For unknown keys with no inspectable ScriptDefault, sets result_ to null and returns false.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_)
	{
		switch (key_ != null ? key_.ToString() : null)
		{
		case "characters":
			result_ = _characters;
			return true;
		case "chest":
			result_ = _chest;
			return true;
		case "input_enabled":
			result_ = _scriptInputEnabled;
			return true;
		case "is_focused":
			result_ = _scriptFocused;
			return true;
		case "is_showing":
			result_ = _scriptShowing;
			return true;
		case "name":
			result_ = Name;
			return true;
		case "pending_asset_requests":
			result_ = PendingAssetRequests;
			return true;
		case "resources":
			result_ = ResourceWidgets;
			return true;
		case "room":
			result_ = _room;
			return true;
		case "shown_before":
			result_ = ShownBefore;
			return true;
		case "subscribe":
			result_ = ScriptMethod_Subscribe;
			return true;
		case "ux_dialog":
			result_ = UXDialog;
			return true;
		default:
			IScriptInspectable inspectable = ScriptDefault.AsScriptInspectable();
			if (inspectable != null)
			{
				return inspectable.ScriptTryGet(key_, out result_);
			}
			result_ = null;
			return false;
		}
	}

    /// <summary>
    /// Accepts either the dungeon SimObject itself or a ScriptSetupState whose Params hold it under
    /// "dungeon". Any other state, or a missing dungeon, throws. The light set comes from the
    /// dialog proto's "light_set", or "Dungeon_01" when that is absent.
    /// </summary>
    public override void Setup(object state_, Action callback_)
    {
        base.Setup(state_, callback_);

        _dungeon = state_ as SimObject;
        if(_dungeon == null)
        {
            ScriptSetupState scriptSetupState_ = state_ as ScriptSetupState;
            if(scriptSetupState_ == null)
            {
                throw new InvalidOperationException("invalid state object");
            }
            _dungeon = scriptSetupState_.Params.GetOrDefaultAs<SimObject>("dungeon", null);
            if(_dungeon == null)
            {
                throw new InvalidOperationException("_dungeon == null");
            }
        }

        string str = (_uxDialog != null && _uxDialog.Proto != null) ? _uxDialog.Proto.ScriptGetOrDefault<string>("light_set", null) : null;
        LightSet = str ?? "Dungeon_01";

        // Whenever "chest_reinforcement_changed" fires, the chest is destroyed and rebuilt from
        // current data.
        Subscribe("chest_reinforcement_changed", new Action(LoadChest), null);
	}

    public int RoomIndex {
        get { return _roomIndex; }
    }

    /// <summary>
    /// Shows the dungeon child at roomIndex_, which must be within 0 to Children.Count - 1. Asking
    /// for the room already shown returns at once, without running callback_.
    /// </summary>
    public void LoadRoom(int roomIndex_, Action callback_ = null)
    {
        if(_dungeon == null)
        {
            throw new InvalidOperationException("_dungeon == null");
        }

        if(roomIndex_ < 0 || roomIndex_ >= _dungeon.Children.Count)
        {
            throw new InvalidOperationException("roomIndex_ < 0 || roomIndex_ >= _dungeon.Children.Count");
        }

        if(_roomIndex == roomIndex_)
        {
            return;
        }

        // Drops this view's background cache references before a new prefab may be requested.
        CleanupRoomPrefabAsset();

        // Snapshot of the rooms, indexed by position for the closures below.
        List<SimObject> rooms = _dungeon.Children.ToList();

        // Runs once ShowRoom has placed the camera. It subscribes to the new room's team, so later
        // team changes respawn the characters, and then lifts the dim. It reads _roomIndex, which
        // both load paths set before calling ShowRoom.
        Action loadComplete = new Action(delegate {
            callback_.SafeInvoke();

            rooms[_roomIndex].ScriptGetAs<IBindable>("team", null).OnChange += LoadCharacters;

            FadeIn(null);
        });

        // Has to run before FadeOut, because CleanupRoom inside the fade callback resets
        // _roomIndex to -1 and the unsubscribe needs the old index.
        UnsubscribeRoomTeam();

        // The callback runs at once if the dim is already Out, otherwise when Update finishes the
        // fade-out.
        FadeOut(delegate {

            CleanupRoom();

            _room = _rooms.GetOrDefault(roomIndex_, null);
            if(_room == null)
            {
                string prefab = rooms[roomIndex_].ScriptGetAs<string>("prefab", null);

                // Asynchronous load. The room is set up only inside this callback, so _room stays
                // null until then.
                GuiHelper.BackgroundSceneCache.LoadAsset<GameObject>(prefab, this, (GameObject asset) => {
                    if(asset != null)
                    {
                        _rooms[roomIndex_] = _room = UnityEngine.Object.Instantiate<GameObject>(asset);

                        GameObject spawnPoints = _room.GetNamedChild("SpawnPoints");
                        GameObject roomCenter = spawnPoints.GetNamedChild("RoomCenter");
                        if(roomCenter == null)
                        {
                            throw new InvalidOperationException("Unable to find SpawnPoints.RoomCenter in " + prefab);
                        }

                        // Shifts the room so its RoomCenter lands on the world origin. For
                        // example, a RoomCenter at (5, 0, 3) moves the room to (-5, 0, -3).
                        _room.transform.position = Vector3.zero - roomCenter.transform.position;

                        if(_myDungeon == null)
                        {
                            _myDungeon = new GameObject("MyDungeon");
                        }

                        _room.transform.parent = _myDungeon.transform;

                        // Set before ShowRoom, because loadComplete indexes the rooms with it.
                        _roomIndex = roomIndex_;

                        // Batches the room's static geometry after it has been moved into place.
                        StaticBatchingUtility.Combine(_room);

                        // Script context chained to ScriptFunctions.Context with "this" bound to
                        // the room. Lights always come from the "DefaultRoom_dungeon01" proto
                        // entry, whatever the index, and only on first instantiation.
                        EVVONEX.Core.BFScript.Context scriptFunctions = new EVVONEX.Core.BFScript.Context(new object[] { ScriptFunctions.Context });
                        scriptFunctions.Set("this", _room);
                        _dungeon.Sim.ProtoData.DungeonRooms["DefaultRoom_dungeon01"].UX.Lights.CreateScriptLights(scriptFunctions, _room);

                        ShowRoom(loadComplete);
                    }
                    else
                    {
                        throw new InvalidOperationException("Unable to find RPG Dungeon Room Prefab: " + prefab);
                    }
                });
            }
            else
            {
                // A cached room skips batching and light creation, which already ran when it was
                // first loaded.
                _roomIndex = roomIndex_;
                ShowRoom(loadComplete);
            }
        });
    }

    private void CleanupRoomPrefabAsset()
    {
        GuiHelper.BackgroundSceneCache.ReleaseReferences(this);
    }

    /// <summary>
    /// Builds both camera poses. When the room has a "MyDungeonCamera" child, its transform and
    /// field of view are used. Otherwise the "DefaultRoom" proto camera is used, with its own FOV
    /// for the in pose and 20 for the out pose.
    /// </summary>
    private void ShowRoom(Action callback_)
    {
        Camera camera = _room.GetNamedChild<Camera>("MyDungeonCamera");
        ProtoCameraTransform camera2 = _dungeon.Sim.ProtoData.DungeonRooms["DefaultRoom"].UX.Camera;

        if(camera != null)
        {
            _cameraIn = camera.transform.ToFTransform();
            _cameraIn.Scale.x = (FixedPointNumber)camera.fieldOfView;
        }
        else
        {
            _cameraIn = new FTransform(camera2.Position, camera2.Rotation, new FVector3(camera2.FOV, FixedPointNumber.Zero, FixedPointNumber.Zero));
        }

        Camera camera2_ = _room.GetNamedChild<Camera>("MyDungeonCamera");
        if(camera2_ != null)
        {
            _cameraOut = camera2_.transform.ToFTransform();
            _cameraOut.Scale.x = (FixedPointNumber)camera2_.fieldOfView;
        }
        else
        {
            _cameraOut = new FTransform(camera2.Position, camera2.Rotation, new FVector3((FixedPointNumber)20, FixedPointNumber.Zero, FixedPointNumber.Zero));
        }

        // Any zoom in progress is resolved to its target without animation: ZoomingOut and Out
        // become Out, everything else becomes In.
        if(_zoomState == ZoomState.ZoomingOut)
        {
            _zoomState = ZoomState.Out;
        }
        else if(_zoomState == ZoomState.Out)
        {
            _zoomState = ZoomState.Out;
        }
        else
        {
            _zoomState = ZoomState.In;
        }

        // Camera.main jumps straight to the chosen pose.
        _zoomTime = 0.0f;
        (_zoomState == ZoomState.In ? _cameraIn : _cameraOut).Apply(Camera.main.transform);

        Camera main = Camera.main;
        main.fieldOfView = ((_zoomState == ZoomState.In) ? _cameraIn : _cameraOut).Scale.x.ToFloat();

        // If the dialog was hidden while the prefab loaded, the room stays inactive until Show.
        _room.SetActive(IsShowing);

        // The callback, and with it the fade-in, starts before the chest and characters are
        // created.
        callback_.SafeInvoke();

        LoadChest();
        LoadCharacters();
    }

    /// <summary>
    /// Rebuilds the chest. Nothing is spawned unless the room has SpawnPoints/TreasureChest and the
    /// dungeon has a "proto_chest" with UX data.
    /// </summary>
    private void LoadChest()
    {
        CleanupChest();

        SimObject simObject = _dungeon.Children.ToList().GetOrDefault(_roomIndex, null);
        GameObject spawnPoints = _room.GetNamedChild("SpawnPoints");
        if(spawnPoints != null)
        {
            GameObject chest = spawnPoints.GetNamedChild("TreasureChest");
            if(chest != null)
            {
                ProtoCharacter proto = _dungeon.ScriptGetAs<ProtoCharacter>("proto_chest", null);
                if(proto != null && proto.UX != null)
                {
                    _chest = new ScriptableUXObject(Hammer.UX.Manager, RPGData.LoadedData.MakeUIChar(proto.UX), new Dictionary<string, object>
                    {
                        { "resource_chest", true }
                    }, GuiHelper.ScriptableUXObjectCacheProvider);

                    _chest.Context.Set("ux_char", _chest);
                    _chest.Context.Set("rpg_dungeon_room", simObject);

                    _chest.Transform.Set(chest.transform.ToFTransform());
                    // The spawned pose also becomes the chest's home pose.
                    _chest.HomeTransform.Set(_chest.Transform);

                    // When the player's pvp_season.rewards.can_claim is true, the chest runs its
                    // "full" action once it starts.
                    if(_dungeon.Sim.Player.ScriptInspect<bool>(new object[] { "pvp_season", "rewards", "can_claim" }))
                    {
                        _chest.OnStart = new Action(delegate {
                            _chest.Execute("full", new object[] { });
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys all characters and spawns one per team id. Ids missing from the player's
    /// RPGCharacters are skipped, but slot i still follows the position in the team array.
    /// </summary>
    private void LoadCharacters()
    {
        CleanupCharacters();

        SimObject simObject = _dungeon.Children.ToList().GetOrDefault(_roomIndex, null);
        GameObject spawnPoints = _room.GetNamedChild("SpawnPoints");
        if(spawnPoints != null)
        {
            // Fallback placement when the room has no HomeRoom_Formation: formation 0 of
            // "my_dungeon_formation", with a fixed yaw for each of four slots.
            FVector3[] formations = _dungeon.Sim.ProtoData.BattleFormations["my_dungeon_formation"].Formations[0].Coordinates;
            float[] rotations = new float[] { 90.0f, 180.0f, 90.0f, 180.0f };

            int[] team = simObject.ScriptGetAsArray<int>("team");
            if(team != null && team.Length > 0)
            {
                GameObject formation = spawnPoints.GetNamedChild("HomeRoom_Formation");
                for(int i = 0; i < team.Length; ++i)
                {
                    RPGCharacter character = _dungeon.Sim.Player.RPGCharacters.GetOrDefault(team[i], null);
                    if(character != null)
                    {
                        GeneratedCharacter generatedCharacter = character.GetGeneratedCharacter(true, null);

                        ScriptableUXObject uxChar = new ScriptableUXObject(Hammer.UX.Manager, RPGData.LoadedData.MakeUIChar(generatedCharacter.Proto.UX), NamedValues.Create(new object[] {
                            "rpg_char_id", character.Proto.ProtoID,
                            "rpg_room_id", simObject.InstanceID
                        }), GuiHelper.ScriptableUXObjectCacheProvider);

                        uxChar.Context.Set("ux_char", uxChar);

                        if(formation != null)
                        {
                            // The formation's i-th child is the spawn point for team slot i.
                            Transform spawnPoint = formation.transform.GetChild(i);
                            uxChar.Transform.Set(spawnPoint.transform.ToFTransform());
                        }
                        else
                        {
                            uxChar.Position.Set(formations[i]);
                            uxChar.Rotation.y.Set(rotations[i].ToFixedPointNumber());
                        }

                        uxChar.HomeTransform.Set(uxChar.Transform);

                        // Once started, the character is parented to the room, so it is hidden
                        // with it, and runs its "defender_spawned" script action.
                        uxChar.OnStart = new Action(delegate {
                            uxChar.GameObject.transform.parent = _room.transform;
                            uxChar.Execute("defender_spawned", new object[] { });
                        });

                        _characters.Add(uxChar);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Unsubscribes before CleanupRoom, because CleanupRoom clears the _roomIndex that the
	/// unsubscribe needs.
	/// </summary>
	public override void Cleanup()
    {
		base.Cleanup();

        EVVONEX.Unity.AssetManager.RunUnloadUnusedResources();
        UnsubscribeRoomTeam();
        CleanupRoom();
	}

    // The shown room's team stops reloading the characters; _roomIndex must still name that room.
    private void UnsubscribeRoomTeam()
    {
        SimObject room = _dungeon != null ? _dungeon.Children.ToList().GetOrDefault(_roomIndex, null) : null;
        if(room != null)
        {
            room.ScriptGetAs<IBindable>("team", null).OnChange -= LoadCharacters;
        }
    }

    /// <summary>
    /// Returns to the no-room state: dim fully opaque, fade Out, and any pending fade callback
    /// dropped, so a LoadRoom still fading out never loads. The room instance is deactivated but
    /// kept in _rooms.
    /// </summary>
    private void CleanupRoom()
    {
        _roomIndex = -1;

        CleanupRoomPrefabAsset();
        CleanupChest();
        CleanupCharacters();

        if(_room != null)
        {
            _room.SetActive(false);
        }

        _room = null;

        _dim = _dim ?? base.gameObject.GetNamedChild<dfPanel>("Dim");
        GuiHelper.SetOpacity(_dim, 1.0f);

        _fadeCallback = null;
        _fadeState = FadeState.Out;
    }

    private void CleanupChest()
    {
		if(_chest != null)
        {
			_chest.Destroy();
			_chest = null;
		}
    }

    private void CleanupCharacters()
    {
        foreach(ScriptableUXObject character in _characters)
        {
            character.Destroy();
        }

        _characters.Clear();
    }

    /// <summary>
    /// Fade progress is elapsed time over 0.1 s. For example, a fade-out started at opacity 0.4 has
    /// _fadeTime back-dated by 0.04 s, so it starts at 0.4 and reaches 1 after another 0.06 s. A
    /// zoom lasts 0.5 s.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if(_fadeState == FadeState.FadingIn || _fadeState == FadeState.FadingOut)
        {
            _dim = _dim ?? base.gameObject.GetNamedChild<dfPanel>("Dim");

            float duration = ((Time.time - _fadeTime) / FADE_DURATION);
            float startOpacity = (_fadeState == FadeState.FadingIn) ? 1.0f : 0.0f;
            float endOpacity = (_fadeState == FadeState.FadingIn) ? 0.0f : 1.0f;

            if(duration >= 1.0f)
            {
                GuiHelper.SetOpacity(_dim, endOpacity);
                // The final state is set before the callback runs, so a FadeIn or FadeOut called
                // from it sees the completed state.
                _fadeState = (_fadeState == FadeState.FadingOut) ? FadeState.Out : FadeState.In;
                _fadeCallback.SafeInvoke();
                _fadeCallback = null;
            }
            else
            {
                GuiHelper.SetOpacity(_dim, startOpacity + ((endOpacity - startOpacity) * duration));
            }
        }

        if(_zoomState == ZoomState.ZoomingIn || _zoomState == ZoomState.ZoomingOut)
        {
            float duration = ((Time.time - _zoomTime) / ZOOM_DURATION);

            FTransform startTransform = (_zoomState == ZoomState.ZoomingIn) ? _cameraOut : _cameraIn;
            FTransform endTransform = (_zoomState == ZoomState.ZoomingIn) ? _cameraIn : _cameraOut;

            if(duration >= 1.0f)
            {
                endTransform.Apply(Camera.main.transform);
                Camera.main.fieldOfView = endTransform.Scale.x.ToFloat();

                _zoomState = (_zoomState == ZoomState.ZoomingIn) ? ZoomState.In : ZoomState.Out;
            }
            else
            {
				// Interpolates the poses, field of view included in Scale.x, through the UX script
				// "lerp" function, with a quadratic ease-in-out factor.
				FTransform ftransform = Hammer.UX.Context.ScriptInvoke<FTransform>("lerp", new object[] {
                    startTransform,
                    endTransform,
                    (FixedPointNumber)EVVONEX.Core.Math.Easing.Ease.Quadratic.InOut(duration)
                });

                ftransform.Apply(Camera.main.transform);
                Camera.main.fieldOfView = ftransform.Scale.x.ToFloat();
            }
        }
    }

    /// <summary>
    /// Already Out runs callback_ at once. During a fade-out, callback_ is ignored and the earlier
    /// callback is kept. From In or FadingIn, the fade starts at the current opacity, or completes
    /// at once if that is already 1.
    /// </summary>
    private void FadeOut(Action callback_ = null)
    {
        _dim = _dim ?? base.gameObject.GetNamedChild<dfPanel>("Dim");

        if(_fadeState != FadeState.FadingOut && _fadeState != FadeState.Out)
        {
            if(_dim.Opacity < 1.0f)
            {
                _fadeCallback = callback_;
                // Back-dating by opacity × duration makes Update's progress start at the current
                // opacity.
                _fadeTime = Time.time - (_dim.Opacity * FADE_DURATION);
                _fadeState = FadeState.FadingOut;
            }
            else
            {
                _fadeState = FadeState.Out;
                callback_.SafeInvoke();
            }
        }
        else if(_fadeState == FadeState.Out)
        {
            callback_.SafeInvoke();
        }
    }

    private void FadeIn(Action callback_ = null)
    {
        _dim = _dim ?? base.gameObject.GetNamedChild<dfPanel>("Dim");

        if(_fadeState != FadeState.In && _fadeState != FadeState.FadingIn)
        {
            if(_dim.Opacity > 0.0f)
            {
                _fadeCallback = callback_;
                // For example, opacity 0.75 back-dates by 0.025 s, so progress starts at 0.25 and
                // opacity at 0.75.
                _fadeTime = Time.time - ((1.0f - _dim.Opacity) * FADE_DURATION);
                _fadeState = FadeState.FadingIn;
            }
            else
            {
                _fadeState = FadeState.In;
                callback_.SafeInvoke();
            }
        }
        else if(_fadeState == FadeState.In)
        {
            callback_.SafeInvoke();
        }
    }

    public void ZoomIn()
    {
        Zoom(true);
	}

    public void ZoomOut()
    {
        Zoom(false);
    }

    private void Zoom(bool in_)
    {
    }

	/// <summary>
	/// Releases cache references, deactivates the room and hides the chest and characters without
	/// destroying them, so Show can bring them back. Then it restores the previous ambient sound.
	/// </summary>
	public override void Hide()
    {
		base.Hide();

        CleanupRoomPrefabAsset();

        if(_room != null)
        {
            _room.SetActive(false);

            if(_chest != null)
            {
                _chest.Visible.Set(false);
            }

            foreach(ScriptableUXObject character in _characters)
            {
                character.Visible.Set(false);
            }
        }

        BFAudioManager.SetAmbientSoundToPrevious(0.0f);
    }

	/// <summary>
	/// Reactivates an existing room. With no room, it loads room 0 when none has been shown, or
	/// reloads _roomIndex when that is still in range.
	/// </summary>
	public override void Show()
    {
		base.Show();

        if(_room != null)
        {
            _room.SetActive(true);

            if(_chest != null)
            {
                _chest.Visible.Set(true);
            }

            foreach(ScriptableUXObject character in _characters)
            {
                character.Visible.Set(true);
            }
        }
        else if(_roomIndex == -1)
        {
            LoadRoom(0, null);
        }
        else if(_roomIndex >= 0 && _roomIndex < _dungeon.Children.Count)
        {
            LoadRoom(_roomIndex, null);
        }

        BFAudioManager.SetAmbientSoundTo("ambient_loop_my_dungeon", 0.0f, 0.0f);
    }

	/// <summary>
	/// Destroying the parent also destroys every cached room instance under it.
	/// </summary>
	private void OnDestroy() {
        if(_myDungeon != null)
        {
            UnityEngine.Object.DestroyImmediate(_myDungeon);
		}
		_myDungeon = null;
	}

	/// <summary>
	/// When taps are allowed, forwards the click to the ScriptableUXObject found at the click's
	/// screen position, if any.
	/// </summary>
	public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if(AllowTap)
        {
            ScriptableUXObject atScreenPosition = ScriptableUXObject.AtScreenPosition(args_.Position, false);
            if(atScreenPosition != null)
            {
                atScreenPosition.Tap();
            }
        }
	}
}
