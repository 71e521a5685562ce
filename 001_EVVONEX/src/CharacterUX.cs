/*
 * Exposes a Character simulation object to the script system and builds its HUD pieces. ScriptGet,
 * ScriptIsSet and ScriptTryGet answer a fixed set of snake_case keys from this object's properties
 * and fields, and hand any other key to Values. Three of those keys return ScriptFunction wrappers
 * that are built lazily around the public IsIdling, Front and Back methods. Initialize publishes
 * the targeting-state constants into Context. Start requests the target indicator asynchronously
 * and loads a status panel synchronously, parenting both under the dungeon HUD. Destroy cancels or
 * destroys whichever of these exist and then calls the base.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Unity;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.PELMEVEL.RPG;

public class CharacterUX : ScriptableUXObject, IScriptInspectable {
	#pragma warning disable 0436 // Type conflicts with imported type
	
	/// <summary>
	/// The MethodInfo is cached in a static field, so it is looked up once from the runtime type of
	/// whichever instance asks first and then shared by every instance. The ScriptFunction is
	/// cached per instance because it is bound to this. IsIdling is wrapped with a one-element
	/// default-argument array, so scripts can call it without passing the string array.
	/// </summary>
	private ScriptFunction ScriptMethod_IsIdling {
		get {
			_ScriptMethod_IsIdling_info_ = _ScriptMethod_IsIdling_info_ ?? MemberReferenceExtensions.GetMethod<Func<string[], bool>>( GetType(), "IsIdling", BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy );
			_ScriptMethod_IsIdling = _ScriptMethod_IsIdling ?? ScriptFunction.Create( this, _ScriptMethod_IsIdling_info_, _ScriptMethod_IsIdling_default_params_, true, false );
			return _ScriptMethod_IsIdling;
		}
	}
	
	/// <summary>
	/// Same lazy pattern as IsIdling, but Create gets no default-argument array, so scripts must
	/// pass the FixedPointNumber argument.
	/// </summary>
	private ScriptFunction ScriptMethod_Front {
		get {
			_ScriptMethod_Front_info_ = _ScriptMethod_Front_info_ ?? MemberReferenceExtensions.GetMethod<Func<FixedPointNumber, FVector3>>( GetType(), "Front", BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy );
			_ScriptMethod_Front = _ScriptMethod_Front ?? ScriptFunction.Create( this, _ScriptMethod_Front_info_, true, false );
			return _ScriptMethod_Front;
		}
	}
	
	private ScriptFunction ScriptMethod_Back {
		get {
			_ScriptMethod_Back_info_ = _ScriptMethod_Back_info_ ?? MemberReferenceExtensions.GetMethod<Func<FixedPointNumber, FVector3>>( GetType(), "Back", BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy );
			_ScriptMethod_Back = _ScriptMethod_Back ?? ScriptFunction.Create( this, _ScriptMethod_Back_info_, true, false );
			return _ScriptMethod_Back;
		}
	}
	
	/// <summary>
	/// Keys are matched by ToString(), so a non-string key whose text equals a listed name resolves
	/// the same way. A null key falls to the default branch. The cases must stay in step with
	/// ScriptIsSet and ScriptTryGet.
	/// </summary>
	public object ScriptGet(object key_) {
		switch(key_?.ToString()) {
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
			case "character":
				return Character;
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
				return GameObject;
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
			case "model":
				return Model;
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
			case "screen_bounds":
				return ScreenBounds;
			case "serial_tasks":
				return _serialTasks;
			case "sim_object":
				return SimObject;
			case "sound_handler":
				return SoundHandler;
			case "status_ui":
				return StatusUI;
			case "target_indicator":
				return TargetIndicator;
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
			case "world_bounds":
				return WorldBounds;
			case "time":
				return Time;
			default:
				// An unknown key is looked up in Values when Values can be viewed as an
				// IScriptInspectable; otherwise the result is null.
				return Values.AsScriptInspectable()?.ScriptGet(key_ );
		}
	}
	
	/// <summary>
	/// Every listed key reports true even when its current value is null. For example,
	/// "target_indicator" is true before the indicator asset has arrived.
	/// </summary>
	public bool ScriptIsSet(object key_) {
		switch(key_?.ToString()) {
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
			case "character":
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
			case "model":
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
			case "screen_bounds":
				return true;
			case "serial_tasks":
				return true;
			case "sim_object":
				return true;
			case "sound_handler":
				return true;
			case "status_ui":
				return true;
			case "target_indicator":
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
			case "world_bounds":
				return true;
			case "time":
				return true;
			default:
				// Unlike the other two lookups, this branch null-checks Values itself and reports
				// false when Values is null.
				return Values?.AsScriptInspectable().ScriptIsSet( key_ ) ?? false;
		}
	}
	
	/// <summary>
	/// Mirrors ScriptGet. A listed key returns true with whatever value it holds, including null,
	/// so callers cannot use the return value to tell a null property from a missing one.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_) {
		switch(key_?.ToString()) {
			case "abilities":
				result_ = Abilities;
				return true;
			case "alt_texture_blend":
				result_ = AltTextureBlend;
				return true;
			case "alt_texture_index":
				result_ = AltTextureIndex;
				return true;
			case "animations":
				result_ = _animations;
				return true;
			case "async_tasks":
				result_ = _asyncTasks;
				return true;
			case "attachments":
				result_ = Attachments;
				return true;
			case "audio_pitch":
				result_ = AudioPitch;
				return true;
			case "back":
				result_ = ScriptMethod_Back;
				return true;
			case "bones":
				result_ = _bones;
				return true;
			case "character":
				result_ = Character;
				return true;
			case "children":
				result_ = Children;
				return true;
			case "context":
				result_ = Context;
				return true;
			case "destroyed":
				result_ = Destroyed;
				return true;
			case "front":
				result_ = ScriptMethod_Front;
				return true;
			case "fx":
				result_ = FXHandler;
				return true;
			case "game_object":
				result_ = GameObject;
				return true;
			case "home":
				result_ = HomeTransform;
				return true;
			case "home_tint":
				result_ = HomeTint;
				return true;
			case "id":
				result_ = InstanceID;
				return true;
			case "idle_anim":
				result_ = IdleAnimName;
				return true;
			case "is_idling":
				result_ = ScriptMethod_IsIdling;
				return true;
			case "layer":
				result_ = Layer;
				return true;
			case "lights":
				result_ = Lights;
				return true;
			case "main_texture_index":
				result_ = MainTextureIndex;
				return true;
			case "manager":
				result_ = Manager;
				return true;
			case "model":
				result_ = Model;
				return true;
			case "params":
				result_ = Params;
				return true;
			case "parent":
				result_ = Parent;
				return true;
			case "position":
				result_ = Position;
				return true;
			case "proto":
				result_ = Proto;
				return true;
			case "radius":
				result_ = Radius;
				return true;
			case "rotation":
				result_ = Rotation;
				return true;
			case "scale":
				result_ = Scale;
				return true;
			case "screen_bounds":
				result_ = ScreenBounds;
				return true;
			case "serial_tasks":
				result_ = _serialTasks;
				return true;
			case "sim_object":
				result_ = SimObject;
				return true;
			case "sound_handler":
				result_ = SoundHandler;
				return true;
			case "status_ui":
				result_ = StatusUI;
				return true;
			case "target_indicator":
				result_ = TargetIndicator;
				return true;
			case "task_index":
				result_ = _taskIndex;
				return true;
			case "tint":
				result_ = Tint;
				return true;
			case "transform":
				result_ = Transform;
				return true;
			case "values":
				result_ = Values;
				return true;
			case "velocity":
				result_ = Velocity;
				return true;
			case "visible":
				result_ = Visible;
				return true;
			case "world_bounds":
				result_ = WorldBounds;
				return true;
			case "time":
				result_ = Time;
				return true;
			default:
				// An unknown key is delegated with its out value when Values is inspectable;
				// otherwise the result is null and false.
				IScriptInspectable inspectable_ = Values.AsScriptInspectable();
				if( inspectable_ != null ) {
					return inspectable_.ScriptTryGet( key_, out result_ );
				}
				result_ = null;
				return false;
		}
	}

	#pragma warning restore 0436

	/// <summary>
	/// Stays null until the asset callback in Start gets a loaded prefab that carries a
	/// TargetingIndicator component. Destroy sets it back to null.
	/// </summary>
	public TargetingIndicator TargetIndicator {
		get; private set;
	}

	/// <summary>
	/// Assigned in Start only when the "status_ui" parameter is true, and cleared in Destroy.
	/// </summary>
	public CharacterStatusDF StatusUI {
		get; private set;
	}

	/// <summary>
	/// Null when SimObject is not a Character.
	/// </summary>
	public Character Character {
		get {
			return SimObject as Character;
		}
	}

	/// <summary>
	/// This constructor attaches the object to a UXManager.
	/// </summary>
	public CharacterUX(Character character_, UXManager manager_, Dictionary<string, object> params_ = null, ICacheProvider cacheProvider_ = null) : base( manager_, character_, params_, cacheProvider_ ) {
		// Intentionally left blank.
	}
	
	/// <summary>
	/// This constructor nests the object under a parent UXObject.
	/// </summary>
	public CharacterUX(Character character_, UXObject parent_, Dictionary<string, object> params_ = null, ICacheProvider cacheProvider_ = null) : base( parent_, character_, params_, cacheProvider_ ) {
		// Intentionally left blank.
	}
	
	protected override void Initialize(SimObject simObject_, Dictionary<string, object> params_) {
		// The base call runs first, then the four TargetState values are stored in Context under
		// snake_case names so scripts can compare targeting states by name.
		base.Initialize( simObject_, params_ );

		Context.Set( "invalid_target", TargetingIndicator.TargetState.Invalid );
		Context.Set( "weak_target", TargetingIndicator.TargetState.Weak );
		Context.Set( "neutral_target", TargetingIndicator.TargetState.Neutral );
		Context.Set( "strong_target", TargetingIndicator.TargetState.Strong );
	}
	
	public override void Start() {
		base.Start();

		// The request handle is kept so that Destroy can cancel it. If that happens, the callback
		// that creates the indicator does not run after teardown.
		targetIndicatorAssetRequest = AssetManager.RequestAsset<GameObject>($"UI/DFDialogs/HUD/TargetIndicator", ( IAssetRequest<GameObject> req ) => {
			if( req.asset != null ) {
				TargetIndicator = UnityEngine.Object.Instantiate<GameObject>( req.asset ).GetComponent<TargetingIndicator>();

				if( TargetIndicator != null ) {
					TargetIndicator.transform.parent = EVVONEX.Hammer.Hammer.UX.Dungeon.HUD.transform;
					// The dfControl components on the Weak, Neutral and Strong children are
					// switched on explicitly when the indicator is created.
					TargetIndicator.Weak.GetComponent<dfControl>().enabled = true;
					TargetIndicator.Neutral.GetComponent<dfControl>().enabled = true;
					TargetIndicator.Strong.GetComponent<dfControl>().enabled = true;

					TargetIndicator.SetAssociatedCharacter( this );
				}
			}
		} );

		// The panel is built unless "status_ui" is explicitly false, because a missing parameter
		// defaults to true.
		bool statusUI = Params.GetOrDefaultAs<bool>( "status_ui", true );

		if( statusUI ) {
			// A direct cast, so a SimObject that is not a Character throws here instead of
			// yielding null.
			bool enemy = ((Character)SimObject).IsEnemy;
			// A missing "enemy_type" gives null, which is not "boss", so the regular or enemy
			// panel is used.
			bool boss = Character.Params.ScriptGetOrDefault<string>( "enemy_type", null ) == "boss";
			if( boss ) { 
				// The boss bar is loaded synchronously through Resources rather than through
				// AssetManager.
				GameObject BossStatusPanelPanel = (GameObject)Resources.Load( "UI/DFDialogs/HUD/BossBarPanel" );
				GameObject _BossStatusPanelPanel = UnityEngine.Object.Instantiate( BossStatusPanelPanel, Vector3.zero, Quaternion.identity );
				_BossStatusPanelPanel.transform.parent = EVVONEX.Hammer.Hammer.UX.Dungeon.HUD.transform;

				StatusUI = _BossStatusPanelPanel.GetComponent<CharacterStatusDF>( );
				StatusUI.SetAssociatedCharacter( this, false );
				DungeonHUD HUD = UIManager.Instance.GetTopDialog<DungeonHUD>();
				// The chat panel of the topmost DungeonHUD dialog is turned off while a boss bar
				// is in use.
				HUD.ChatPanel.enabled = false;
			}
			else { 
				// Enemies get the enemy variant of the panel prefab; every other character gets
				// the plain panel.
				GameObject CharacterStatusPanelPrefab = (GameObject)Resources.Load( enemy ? "UI/DFDialogs/HUD/CharacterStatusEnemyPanel" : "UI/DFDialogs/HUD/CharacterStatusPanel" );
				GameObject CharacterStatusPanel = UnityEngine.Object.Instantiate( CharacterStatusPanelPrefab, Vector3.zero, Quaternion.identity );
				// Assigning transform.parent keeps the world scale, which would change localScale
				// under a scaled HUD. The prefab's local scale is saved here and restored after
				// parenting.
				UnityEngine.Vector3 local_scale = CharacterStatusPanel.transform.localScale;
				CharacterStatusPanel.transform.parent = EVVONEX.Hammer.Hammer.UX.Dungeon.HUD.transform;
				CharacterStatusPanel.transform.localScale = local_scale;
				
				StatusUI = CharacterStatusPanel.GetComponent<CharacterStatusDF>( );
				// The second argument is false here, as it is for the boss bar.
				StatusUI.SetAssociatedCharacter( this, false );
			}
		}
	}
	
	/// <summary>
	/// The pending request is cancelled first, so no indicator can appear after teardown. The UI
	/// objects are then destroyed, and the base Destroy runs last. Each step is null-checked, so
	/// this also works when Start never ran or the asset never loaded.
	/// </summary>
	public override void Destroy() {
		if( targetIndicatorAssetRequest != null ) {
			targetIndicatorAssetRequest.Cancel();
			targetIndicatorAssetRequest = null;
		}
		
		if( TargetIndicator != null ) {
			UnityEngine.Object.Destroy( TargetIndicator.gameObject );
			TargetIndicator = null;
		}

		if( StatusUI != null ) {
			// The panel is unlinked from this character before its GameObject is destroyed.
			StatusUI.SetAssociatedCharacter( null, false );
			UnityEngine.Object.Destroy( StatusUI.gameObject );
			StatusUI = null;
		}

		base.Destroy();
	}

	/// <summary>
	/// Non-null only while the indicator request is pending or not yet cancelled.
	/// </summary>
	private EVVONEX.Unity.IAssetRequest		targetIndicatorAssetRequest;
	/// <summary>
	/// Holds one element, which is null, and serves as the default argument when scripts call
	/// IsIdling.
	/// </summary>
	static	       object[]		_ScriptMethod_IsIdling_default_params_ = new object[1];
	static MethodInfo _ScriptMethod_IsIdling_info_;
	ScriptFunction _ScriptMethod_IsIdling;
	private static MethodInfo _ScriptMethod_Front_info_;
	ScriptFunction _ScriptMethod_Front;
	private static MethodInfo _ScriptMethod_Back_info_;
	ScriptFunction _ScriptMethod_Back;
}
