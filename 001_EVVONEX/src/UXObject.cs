/*
 * Builds and runs the presentation-side counterpart of a simulation object, or of a standalone UX
 * proto, inside a tree of such objects owned by a UXManager. Construction registers the object
 * with the manager, inherits a script context from the parent or manager, then either binds a sim
 * object through SetSimObject or goes straight to the proto-driven Initialize(params). The
 * sim-bound path copies sim values into UX values that follow the sim side through the manager's
 * SequenceAction queue, creates child UX objects for components and abilities, and subscribes to
 * ability and action events. Destroy reverses this, cascading to children and optional task
 * schedulers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.Core.Tasks;
using EVVONEX.Core.Values;
using EVVONEX.Core.Weak;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.Sim;
using Action = System.Action;

/// <summary>
/// Implementing the remove and sound effect handler interfaces lets effects target this object
/// directly for teardown and audio.
/// </summary>
public class UXObject : IScriptInspectable, IEventHandler, IEventScope, RemoveEffect.Handler, SoundEffect.Handler
{
	private UXManager _manager;
	private UXObject _parent;
	private SimObject _simObject;
	private ProtoUX _proto;
	private ValueCollection _values;
	private Dictionary<string, object> _params;
	protected EVVONEX.PELMEVEL.RPG.EventHandler _eventHandler;
	/// <summary>
	/// Lazily created; holds the UX made for an ability while it is pending, until ability_added
	/// moves it into _abilities or ability_add_cancelled destroys it.
	/// </summary>
	private Dictionary<Ability, UXObject> _pendingAbilities;
	/// <summary>
	/// One subscription per pending ability, to its cancelled and added events; each is
	/// unsubscribed when either fires, and all are unsubscribed in Destroy.
	/// </summary>
	private Dictionary<Ability, EventAction> _abilityEvents;
	private Action _onDestroy;
	/// <summary>
	/// The three fields below are set only when the manage_tasks param is true, and _taskIndex only
	/// when index_tasks is true; otherwise they stay null.
	/// </summary>
	protected ITaskManager _asyncTasks;
	protected ITaskManager _serialTasks;
	protected ITimeProvider _time;
	protected TaskCollection _taskIndex;

	private BindableList<UXObject> _children = new BindableList<UXObject>();
	private Context _context = new Context();
	private SoundEffectHandler _soundHandler = new SoundEffectHandler();
	private BindableList<UXObject> _abilities = new BindableList<UXObject>();

	/// <summary>
	/// Multiplies every pitch passed to PlaySound.
	/// </summary>
	public VarValue<FixedPointNumber> AudioPitch = Value.Create<FixedPointNumber>(FixedPointNumber.One, "UX");

	#region IScriptable

	/// <summary>
	/// Fixed keys map to members; any other key, including a null key, falls through to the script
	/// view of Values.
	/// </summary>
	public object ScriptGet(object key_)
	{
		var key = key_ != null ? key_.ToString() : null;
		switch (key)
		{
			case "abilities":
				return Abilities;
			case "async_tasks":
				return _asyncTasks;
			case "audio_pitch":
				return AudioPitch;
			case "children":
				return Children;
			case "context":
				return Context;
			case "destroyed":
				return Destroyed;
			case "id":
				return InstanceID;
			case "manager":
				return Manager;
			case "params":
				return Params;
			case "parent":
				return Parent;
			case "proto":
				return Proto;
			case "serial_tasks":
				return _serialTasks;
			case "sim_object":
				return SimObject;
			case "task_index":
				return _taskIndex;
			case "time":
				return _time;
			case "values":
				return Values;
			default:
				return Values.AsScriptInspectable()?.ScriptGet(key_);
		}
	}

	/// <summary>
	/// Fixed keys report true even when the member behind them is null, such as async_tasks on an
	/// object that does not manage tasks.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		var key = key_ != null ? key_.ToString() : null;
		switch (key)
		{
			case "abilities":
				return true;
			case "async_tasks":
				return true;
			case "audio_pitch":
				return true;
			case "children":
				return true;
			case "context":
				return true;
			case "destroyed":
				return true;
			case "id":
				return true;
			case "manager":
				return true;
			case "params":
				return true;
			case "parent":
				return true;
			case "proto":
				return true;
			case "serial_tasks":
				return true;
			case "sim_object":
				return true;
			case "task_index":
				return true;
			case "time":
				return true;
			case "values":
				return true;
			default:
				return Values != null && Values.AsScriptInspectable().ScriptIsSet(key_);
		}
	}

	/// <summary>
	/// Like ScriptGet, but an unknown key with no inspectable Values yields null and false.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_)
	{
		var key = key_ != null ? key_.ToString() : null;
		switch (key)
		{
			case "abilities":
				result_ = Abilities;
				return true;
			case "async_tasks":
				result_ = _asyncTasks;
				return true;
			case "audio_pitch":
				result_ = AudioPitch;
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
			case "id":
				result_ = InstanceID;
				return true;
			case "manager":
				result_ = Manager;
				return true;
			case "params":
				result_ = Params;
				return true;
			case "parent":
				result_ = Parent;
				return true;
			case "proto":
				result_ = Proto;
				return true;
			case "serial_tasks":
				result_ = _serialTasks;
				return true;
			case "sim_object":
				result_ = SimObject;
				return true;
			case "task_index":
				result_ = _taskIndex;
				return true;
			case "time":
				result_ = _time;
				return true;
			case "values":
				result_ = Values;
				return true;
			default:
				var scriptInspectable = Values.AsScriptInspectable();
				if (scriptInspectable != null)
				{
					return scriptInspectable.ScriptTryGet(key_, out result_);
				}
				result_ = null;
				return false;
		}
	}

	#endregion

	/// <summary>
	/// Assigned by the manager in Initialize; zero marks an object not yet initialized, which
	/// Initialize checks to refuse a second run.
	/// </summary>
	public int InstanceID { get; private set; }

	public UXObject Parent
	{
		get { return _parent; }
	}

	public UXManager Manager
	{
		get { return _manager; }
	}

	public SimObject SimObject
	{
		get { return _simObject; }
	}

	public ValueCollection Values
	{
		get { return _values; }
	}

	public Dictionary<string, object> Params
	{
		get { return _params; }
	}

	public Context Context
	{
		get { return _context; }
	}

	public ProtoUX Proto
	{
		// An explicit proto wins, else the UX section of the sim object's proto; SetSimObject
		// clears _proto, so sim-bound objects read from their sim proto.
		get { return _proto ?? (_simObject != null ? _simObject.Proto.UX : null); }
	}

	public BindableList<UXObject> Abilities
	{
		get { return _abilities; }
	}

	public BindableList<UXObject> Children
	{
		get { return _children; }
	}

	public SoundEffectHandler SoundHandler
	{
		get { return _soundHandler; }
	}

	/// <summary>
	/// A handler added after Destroy runs at once instead of being stored, so late subscribers
	/// still see the teardown; null handlers are ignored.
	/// </summary>
	public event Action OnDestroy
	{
		add
		{
			if (value != null)
			{
				if (!Destroyed)
				{
					_onDestroy += value;
				}
				else
				{
					value();
				}
			}
		}
		remove { _onDestroy -= value; }
	}

	public static BFLinkedList<WeakReference> All = null;

	/// <summary>
	/// Parent-taking constructors require a parent and take its manager; a null manager from the
	/// other constructors is caught in Initialize.
	/// </summary>
	public UXObject(UXObject parent_, SimObject simObject_, Dictionary<string, object> params_ = null) : this()
	{
		if (parent_ == null)
		{
			throw new ArgumentNullException("parent_");
		}
		if (simObject_ == null)
		{
			throw new ArgumentNullException("simObject_");
		}

		_parent = parent_;
		_manager = _parent.Manager;
		Initialize(simObject_, params_);
	}

	public UXObject(UXManager manager_, SimObject simObject_, Dictionary<string, object> params_ = null) : this()
	{
		if (simObject_ == null)
		{
			throw new ArgumentNullException("simObject_");
		}

		_manager = manager_;
		Initialize(simObject_, params_);
	}

	/// <summary>
	/// A null proto is allowed: Proto then resolves to null and Initialize only stores the params.
	/// </summary>
	public UXObject(UXObject parent_, ProtoUX proto_, Dictionary<string, object> params_ = null) : this()
	{
		if (parent_ == null)
		{
			throw new ArgumentNullException("parent_");
		}

		_parent = parent_;
		_manager = _parent.Manager;
		_proto = proto_;
		Initialize(null, params_);
	}

	public UXObject(UXManager manager_, ProtoUX proto_, Dictionary<string, object> params_ = null) : this()
	{
		_manager = manager_;
		_proto = proto_;
		Initialize(null, params_);
	}

	private UXObject()
	{
	}

	/// <summary>
	/// Registration comes first so the ID exists for ToString and context_name; the context is
	/// inherited before "this" is set so this object shadows its parent's entry. The parent sees
	/// the child only after it is fully built, and CreateEffect runs last against the complete
	/// context.
	/// </summary>
	protected virtual void Initialize(SimObject simObject_, Dictionary<string, object> params_)
	{
		if (_manager == null)
		{
			throw new InvalidOperationException("_manager == null");
		}

		if (InstanceID != 0)
		{
			throw new InvalidOperationException("Initializing a UXObject that is already initialized!");
		}

		InstanceID = _manager.AddUXObject(this);

		if (_parent != null)
		{
			_context.Import(_parent.Context);
		}
		else
		{
			_context.Import(_manager.Context);
		}
		_context.Set("this", this);

		if (simObject_ != null)
		{
			// Stored before SetSimObject because that method rebuilds from _params rather than
			// from an argument.
			_params = params_;
			SetSimObject(simObject_);
		}
		else
		{
			Initialize(params_);
		}

		if (_parent != null)
		{
			_parent.AddChild(this);
		}

		var proto = Proto;
		if (proto != null && proto.CreateEffect != null)
		{
			proto.CreateEffect.Execute(Context);
		}
	}

	/// <summary>
	/// Rebinds to a new sim object or null: drops proto, values and subscriptions, destroys child
	/// UX built for the old components, clears the old context names and manager mapping, then maps
	/// the new one and rebuilds. With ScriptName "hero", the context gains "ux_hero" for this and
	/// "hero" for the sim object.
	/// </summary>
	protected virtual void SetSimObject(SimObject simObject_)
	{
		_proto = null;
		_values = null;

		if (_eventHandler != null)
		{
			_eventHandler.Unsubscribe();
		}

		_manager.RemoveHandler(this);

		if (_simObject != null)
		{
			var components = _simObject.Components;
			if (components != null)
			{
				for (var i = 0; i < components.Count; ++i)
				{
					var uxObject = Manager.GetUXForSim(components[i]);
					// Only UX objects in this object's own children are destroyed; the manager's
					// mapping alone is not enough.
					if (uxObject != null && _children.Contains(uxObject))
					{
						uxObject.Destroy();
					}
				}
			}

			_context.Clear("ux_" + _simObject.ScriptName);
			_context.Clear(_simObject.ScriptName);
			_context.Clear("named_effects");
			_manager.SetUXForSim(_simObject, null);
		}

		_simObject = simObject_;
		if (_simObject != null)
		{
			_manager.SetUXForSim(_simObject, this);
			_context.Set("ux_" + _simObject.ScriptName, this);
			_context.Set(_simObject.ScriptName, _simObject);

			var components = _simObject.Components;
			if (components != null)
			{
				for (var i = 0; i < components.Count; ++i)
				{
					var component = _simObject.Components[i];
					if (component.Proto.UX != null)
					{
						// The result is not kept because the constructor adds the new object to
						// this object's children through AddChild.
						new UXObject(this, component);
					}
				}
			}
		}

		Initialize(_params);
	}

	/// <summary>
	/// Builds state from the proto: named effects merge into the context, supplied params combine
	/// with the proto's params, and a fresh ValueCollection is created from the proto's values;
	/// without a proto only the params are stored.
	/// </summary>
	private void Initialize(Dictionary<string, object> params_)
	{
		var proto = Proto;
		if (proto != null)
		{
			CustomEffectHelpers.MergeNamedEffects(_context, proto.Effects);
			_params = params_.Merged(proto.Params, Context, "params");
			_values = new ValueCollection();
			_values.Initialize(proto.Values, _context, null, null, "UX");

			if (_simObject != null)
			{
				var simValues = _simObject.Proto.Values;
				if (simValues != null && simValues.Values != null)
				{
					// Each sim value that is a BaseValue, whose proto is not a modified value and
					// which is not a Regen, gets a proto that creates a UX-side copy following the
					// sim value through the manager's SequenceAction queue.
					var mirrorValues = new Dictionary<string, IProtoValue>(_simObject.Values.Count);
					foreach (var kvpEntry in _simObject.Values.AllValues)
					{
						var protoValue = kvpEntry.Value as BaseValue;
						if (protoValue != null && !(protoValue.Proto is ProtoModifiedValue) && !(protoValue is Regen))
						{
							mirrorValues.Add(kvpEntry.Key, new ProtoMirroredValue(Manager.SequenceAction, protoValue));
						}
					}

					if (mirrorValues.Any())
					{
						// Mirrored protos are evaluated in a context shaped like the sim object's
						// own: its context imported, with "this" and its ScriptName bound to a
						// context wrapping this object that also exposes the sim object's members,
						// proto and params, so sim-side expressions still resolve.
						var mirrorContext = new Context();
						mirrorContext.Import(_simObject.Context);

						var mirrorThis = new Context(new object[] { this });
						mirrorThis.Import(_simObject);
						mirrorThis.Set("proto", _simObject.Proto);
						mirrorThis.Set("params", _simObject.Params);

						mirrorContext.Set("this", mirrorThis);
						mirrorContext.Set(_simObject.ScriptName, mirrorThis);
						mirrorContext.Set("value_scope", "UX");
						mirrorContext.Set("context_name", "MirrorContext: " + this);

						_values.Merge(mirrorValues, mirrorContext, null, null, "Mirrored");
					}

					// Keys not already present are filled in: modified values become
					// Mirrored-scope snapshots that SyncMirroredValues refreshes, and a Regen is
					// exposed through a getter returning that same instance.
					foreach (var kvpEntry in _simObject.Values.AllValues)
					{
						if (kvpEntry.Value is IModifiedValue && !_values.ContainsKey(kvpEntry.Key))
						{
							_values.Add(kvpEntry.Key, VarValue.Create(kvpEntry.Value.Get(), "Mirrored"));
						}
						else if (kvpEntry.Value is Regen && !_values.ContainsKey(kvpEntry.Key))
						{
							var regen = (Regen) kvpEntry.Value;
							_values.Add(kvpEntry.Key, new Getter<Regen>(() => regen));
						}
					}
				}

				// Ability lifecycle and begin_action are scoped to the sim object;
				// ability_ux_removed is scoped to this object.
				_manager.AddSubscriber("ability_add_pending", this, SimObject);
				_manager.AddSubscriber("ability_removed", this, SimObject);
				_manager.AddSubscriber("ability_ux_removed", this, this);
				_manager.AddSubscriber("begin_action", this, SimObject);

				// Abilities the sim object already has get a UX child each, listed in _abilities
				// without going through the pending path.
				if (_simObject.NumAbilities > 0)
				{
					for (var i = 0; i < _simObject.NumAbilities; i++)
					{
						var ability = _simObject.GetAbility(i);
						_abilities.Add(new UXObject(this, ability));
					}
				}
			}

			// Set once every value, mirrored or copied, has been added to the collection.
			_values.SetOnChangeContext(_context);

			var protoEventHandlers = proto.EventHandlers;
			if (protoEventHandlers != null)
			{
				// Event handlers are scoped to the sim object when there is one, else to this
				// object.
				_eventHandler = new EVVONEX.PELMEVEL.RPG.EventHandler(protoEventHandlers, _context, _manager, _simObject ?? (IEventScope)this);
			}
		}
		else
		{
			_params = params_;
		}

		_context.Set("context_name", ToString());

		// index_tasks defaults to manage_tasks: {manage_tasks: true} gives schedulers and an
		// index, while adding index_tasks: false gives schedulers only.
		var manageTasks = _params.GetOrDefaultAs<bool>("manage_tasks");
		var indexTasks = _params.GetOrDefaultAs<bool>("index_tasks", manageTasks);
		InitializeTaskManagement(manageTasks, indexTasks);
	}

	/// <summary>
	/// The scaled time provider wraps the inherited one and replaces it in this context, so
	/// children built afterwards import the scaled clock; both schedulers are driven by the
	/// manager's OnUpdate until Destroy detaches them.
	/// </summary>
	protected virtual void InitializeTaskManagement(bool manage_, bool index_)
	{
		if (manage_)
		{
			_time = new ScaledTimeProvider(_context.ScriptGetAs<ITimeProvider>("time_provider"));
			_context.Set("time_provider", _time);

			_context.Set("async_task_manager", _asyncTasks = new ParallelTaskScheduler(_time));
			_context.Set("task_manager", _serialTasks = new SerialTaskScheduler(_time));

			_manager.OnUpdate += _asyncTasks.Update;
			_manager.OnUpdate += _serialTasks.Update;
		}

		if (index_)
		{
			_context.Set("task_index", _taskIndex = new TaskCollection());
		}
	}

	/// <summary>
	/// Copies the current sim value into each UX value that is settable and scoped "Mirrored"; keys
	/// missing from _values yield null and are skipped, and MirroredValue wrappers are not
	/// settable, so this leaves them alone.
	/// </summary>
	public void SyncMirroredValues()
	{
		if (_values != null && _simObject != null && _simObject.Values != null)
		{
			foreach (var kvpEntry in _simObject.Values.AllValues)
			{
				var protoValue = _values.GetOrDefault(kvpEntry.Key) as ISettable;
				if (protoValue is IScopedValue)
				{
					var scopedValue = (IScopedValue) protoValue;
					if (scopedValue.Scope == "Mirrored")
					{
						var simValue = kvpEntry.Value;
						if (simValue != null)
						{
							protoValue.Set(simValue.Get());
						}
					}
				}
			}
		}
	}

	protected virtual void AddChild(UXObject child_)
	{
		_children.Add(child_);
	}

	/// <summary>
	/// Only detaches; the removed child is not destroyed here.
	/// </summary>
	protected virtual void RemoveChild(UXObject child_)
	{
		_children.Remove(child_);
	}

	/// <summary>
	/// Only immediate removal is handled; any specific time or delay throws.
	/// </summary>
	void RemoveEffect.Handler.Remove(IScriptInspectable context, DateTime? maybeSpecificTime, TimeSpan? maybeDelay)
	{
		if (maybeSpecificTime.HasValue || maybeDelay.HasValue)
		{
			throw new NotImplementedException("Delayed UXObject removal is not supported");
		}

		Destroy();
	}

	public bool Destroyed
	{
		get;
		private set;
	}

	/// <summary>
	/// Destroyed is set first so re-entrant calls from children or events return at once. Order:
	/// sounds stop, mappings and subscriptions go, the parent drops this object, children are
	/// destroyed, OnDestroy fires, task schedulers are cancelled and detached, and DestroyEffect
	/// runs last.
	/// </summary>
	public virtual void Destroy()
	{
		if (!Destroyed)
		{
			Destroyed = true;

			_soundHandler.StopSound(null);

			if (_simObject != null)
			{
				_manager.SetUXForSim(_simObject, null);
			}

			if (_eventHandler != null)
			{
				_eventHandler.Unsubscribe();
			}

			_manager.RemoveUXObject(this);
			_manager.RemoveHandler(this);

			if (_parent != null)
			{
				_parent.RemoveChild(this);
			}

			if (_abilityEvents != null)
			{
				foreach (var ability in _abilityEvents)
				{
					ability.Value.Unsubscribe();
				}

				_abilityEvents = null;
			}

			// Iterates a copy because each child's Destroy calls RemoveChild on this object,
			// changing _children during the loop.
			foreach (var child in new List<UXObject>(_children))
			{
				child.Destroy();
			}

			_onDestroy.SafeInvoke();
			_onDestroy = null;

			if (_asyncTasks != null)
			{
				_manager.OnUpdate -= _asyncTasks.Update;
				_asyncTasks.CancelAll();
				_asyncTasks.Discard();
				_asyncTasks = null;
			}

			if (_serialTasks != null)
			{
				_manager.OnUpdate -= _serialTasks.Update;
				_serialTasks.CancelAll();
				_serialTasks.Discard();
				_serialTasks = null;
			}

			if (_taskIndex != null)
			{
				_taskIndex.Cancel();
				_taskIndex = null;
			}

			// Points the context back at the manager's schedulers so scripts run by DestroyEffect
			// do not reach the discarded ones.
			Context.Set("task_manager", Manager.Context.ScriptGetAs<ITaskManager>("task_manager"));
			Context.Set("async_task_manager", Manager.Context.ScriptGetAs<ITaskManager>("async_task_manager"));
			Context.Set("task_index", null);

			var proto = Proto;
			if (proto != null && proto.DestroyEffect != null)
			{
				proto.DestroyEffect.Execute(Context);
			}
		}
	}

	/// <summary>
	/// Dispatches on the event's names; branches are tried in order, so an event carrying several
	/// names runs only the first match.
	/// </summary>
	public virtual void OnEvent(IEventScope[] scopes_, Event event_)
	{
		var abilityEvent = event_ as Ability.EventAbility;
		if (event_.Names.Contains("begin_action"))
		{
			// An action this object's sim object performs plays on a twin of its own.
			var action = event_.ScriptGetAs<EVVONEX.PELMEVEL.RPG.Action>("action");
			if (action != null && action.Parent == SimObject) new ActionUX(this, action).Begin(event_, scopes_);
		}
		else if (event_.Names.Contains("ability_add_pending"))
		{
			// A new UX is created as a child and parked as pending, with OnEvent subscribed to
			// that ability's cancel and added events; an existing UX must already be in _abilities
			// or this throws.
			var ability = event_.ScriptGetAs<Ability>("ability");
			var uiComponent = Manager.GetUXForSim(ability);
			if (uiComponent == null)
			{
				uiComponent = new UXObject(this, ability);
				_pendingAbilities = _pendingAbilities ?? new Dictionary<Ability, UXObject>();
				_abilityEvents = _abilityEvents ?? new Dictionary<Ability, EventAction>();
				_pendingAbilities.Add(ability, uiComponent);
				var eventAction = new EventAction(Manager, OnEvent);
				_abilityEvents.Add(ability, eventAction);
				eventAction.Subscribe("ability_add_cancelled", ability);
				eventAction.Subscribe("ability_added", ability);
			}
			else if (!_abilities.Contains(uiComponent))
			{
				throw new InvalidOperationException("ability not in ability list");
			}
		}
		else if (event_.Names.Contains("ability_add_cancelled"))
		{
			// Expects the ability to be pending, since the dictionary indexers throw otherwise;
			// the parked UX is destroyed, which also detaches it from this object.
			var ability = event_.ScriptGetAs<Ability>("ability");
			var unsubscribeEvent = _abilityEvents[ability];
			unsubscribeEvent.Unsubscribe();
			_abilityEvents.Remove(ability);
			_pendingAbilities[ability].Destroy();
			_pendingAbilities.Remove(ability);
		}
		else if (event_.Names.Contains("ability_added"))
		{
			// The pending UX joins _abilities and an ability_ux_changed/ability_ux_added event is
			// published scoped to this object and its sim object.
			var ability = event_.ScriptGetAs<Ability>("ability");
			var unsubscribeEvent = _abilityEvents[ability];
			unsubscribeEvent.Unsubscribe();
			_abilityEvents.Remove(ability);
			var uxTracker = _pendingAbilities.GetOrDefault(ability, null);
			if (uxTracker != null)
			{
				_pendingAbilities.Remove(ability);
				_abilities = _abilities ?? new BindableList<UXObject>();
				_abilities.Add(uxTracker);
				Manager.Publish(new NamedEvent(new[] { "ability_ux_changed", "ability_ux_added" }, new Dictionary<string, object> { { "ability_ux", uxTracker } }), this, SimObject);
			}
		}
		else if (event_.Names.Contains("ability_removed"))
		{
			// The matching UX is detached and unlisted but not destroyed here; destruction happens
			// in the ability_ux_removed branch when that published event reaches this object.
			if (_abilities != null)
			{
				var uiComponent = _abilities.FirstWhere(ux => ux.SimObject == abilityEvent.ability);
				if (uiComponent != null)
				{
					RemoveChild(uiComponent);
					_abilities.Remove(uiComponent);
					Manager.Publish(new NamedEvent(new[] { "ability_ux_changed", "ability_ux_removed" }, new Dictionary<string, object> { { "ability_ux", uiComponent } }), this, SimObject);
				}
			}
		}
		else if (event_.Names.Contains("ability_ux_removed"))
		{
			var abilityUx = event_.ScriptGetAs<UXObject>("ability_ux");
			if (abilityUx != null)
			{
				abilityUx.Destroy();
			}
		}
	}

	/// <summary>
	/// The sound name passes through the proto's Sounds table, falling back to itself; pitch 1.5
	/// with AudioPitch 0.5 plays at 0.75.
	/// </summary>
	public virtual void PlaySound(string id_, string name_, FixedPointNumber volume_, FixedPointNumber pitch_, CallbackToken token_, Action callback_)
	{
		var soundName = Proto.Sounds.GetOrDefault(name_, name_);
		_soundHandler.PlaySound(id_, soundName, volume_, pitch_ * AudioPitch, token_, callback_);
	}

	public virtual void StopSound(string id_)
	{
		_soundHandler.StopSound(id_);
	}

	/// <summary>
	/// Reads the map merged into the context during Initialize; an unknown name gives null.
	/// </summary>
	public ProtoEffect GetNamedEffect(string name_)
	{
		var effectMap = Context.ScriptGetOrDefault<Dictionary<string, ProtoEffect>>("named_effects", null);
		return effectMap.GetOrDefault(name_, null);
	}

	/// <summary>
	/// An unknown effect name does nothing rather than failing.
	/// </summary>
	public virtual void Execute(string name_, params object[] params_)
	{
		var effect = GetNamedEffect(name_);
		if (effect != null)
		{
			effect.Execute(Context, params_);
		}
	}

	/// <summary>
	/// With InstanceID 7, no sim object and a proto named "Panel", this gives "(UX:7)Panel",
	/// prefixed "Destroyed " after Destroy.
	/// </summary>
	public override string ToString()
	{
		return (Destroyed ? "Destroyed " : string.Empty) + "(UX:" + InstanceID + ")" + (SimObject != null ? SimObject.ToString() : _proto != null && !_proto.Name.IsNullOrEmpty() ? _proto.Name : GetType().ToString());
	}

	/// <summary>
	/// Wraps a UX-side value fed one way from a sim value; reads, script access and change
	/// notifications all go to the UX value, while sim changes reach it through the queue.
	/// </summary>
	private class MirroredValue : IScriptInspectable, IBindable, IGettable
	{
		public const string Scope = "Mirrored";
		private Action<Action> _queue;
		private IBindableValue _simValue;
		private IBindableValue _uxValue;
		private List<Action> _binds;

		public MirroredValue(Action<Action> queue_, IBindableValue simValue_, IBindableValue uxValue_, CallbackToken token_)
		{
			_queue = queue_;
			_simValue = simValue_;
			_uxValue = uxValue_;

			var simClamped = _simValue as Clamped;
			var uxClamped = _uxValue as Clamped;

			// When both sides are clamped, non-bindable UX bounds become Mirrored VarValue
			// snapshots so QueuedBind below can write the sim bounds into them.
			if (simClamped != null && uxClamped != null)
			{
				var uxClampedMinBindable = uxClamped.Min as IBindableValue;
				if (uxClampedMinBindable == null && uxClamped.Min != null)
				{
					uxClamped.Min = new VarValue<FixedPointNumber>(uxClamped.Min.Get(), Scope);
				}
				var uxClampedMaxBindable = uxClamped.Max as IBindableValue;
				if (uxClampedMaxBindable == null && uxClamped.Max != null)
				{
					uxClamped.Max = new VarValue<FixedPointNumber>(uxClamped.Max.Get(), Scope);
				}
			}

			QueuedBind(_simValue, _uxValue, token_);
		}

		#region IScriptable

		public object ScriptGet(object key_)
		{
			return _uxValue.AsScriptInspectable()?.ScriptGet(key_);
		}

		public bool ScriptIsSet(object key_)
		{
			return _uxValue.AsScriptInspectable().ScriptIsSet(key_);
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			return _uxValue.AsScriptInspectable().ScriptTryGet(key_, out result_);
		}

		#endregion

		public WeakEvent OnChange
		{
			get { return _uxValue.OnChange; }
			set { _uxValue.OnChange = value; }
		}

		/// <summary>
		/// Forwards the dependency's change notifications to this value's listeners.
		/// </summary>
		public void AddDependency(IBindable value_)
		{
			if (value_ != null)
			{
				value_.OnChange += OnChange;
			}
		}

		public void RemoveDependency(IBindable value_)
		{
			if (value_ != null)
			{
				value_.OnChange -= OnChange;
			}
		}

		public object Get()
		{
			return _uxValue.Get();
		}

		/// <summary>
		/// Does nothing unless the source is gettable and bindable and the target settable. The
		/// handler reads the source when it changes and queues only the write, so the queued set
		/// uses the value at change time.
		/// </summary>
		private void QueuedBind(object from_, object to_, CallbackToken init_)
		{
			var fromBindable = from_ as IBindable;
			var fromGettable = from_ as IGettable;
			var toSettable = to_ as ISettable;

			if (fromGettable != null && fromBindable != null && toSettable != null)
			{
				Action handler = delegate
				{
					var value = fromGettable.Get();
					_queue(delegate { toSettable.Set(value); });
				};

				_binds = _binds ?? new List<Action>();
				// _binds holds a strong reference to each handler for as long as this wrapper
				// lives, besides the one in the source's OnChange.
				_binds.Add(handler);

				fromBindable.OnChange += handler;

				var simClamped = fromBindable as Clamped;
				var uxClamped = toSettable as Clamped;
				// Clamped pairs also bind their Min and Max, so sim bound changes reach the UX
				// bounds through the same queue.
				if (simClamped != null && uxClamped != null)
				{
					QueuedBind(simClamped.Min, uxClamped.Min, init_);
					QueuedBind(simClamped.Max, uxClamped.Max, init_);
				}

				// The initial copy runs when the token is invoked and writes directly, bypassing
				// the queue.
				if (init_ != null)
				{
					init_.OnInvoke(delegate { toSettable.Set(fromGettable.Get()); }, null);
				}
			}
		}
	}

	/// <summary>
	/// A proto the UX ValueCollection instantiates like any other, taking its name, dependencies
	/// and instance creation from the sim value's proto; it is lazy, not serializable, and its
	/// instances are wrapped by InitValue.
	/// </summary>
	private class ProtoMirroredValue : IProtoValue
	{
		private Action<Action> _queue;
		private BaseValue _simValue;

		public ProtoMirroredValue(Action<Action> queue_, BaseValue simValue_)
		{
			_queue = queue_;
			_simValue = simValue_;
		}

		string IProtoValue.Name
		{
			get { return _simValue.Proto.Name; }
		}

		bool IProtoValue.Lazy
		{
			get { return true; }
		}

		bool IProtoValue.Serializable
		{
			get { return false; }
		}

		IGettable IProtoValue.CreateValueInstance(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_)
		{
			return InitValue(_simValue.Proto.CreateValueInstance(context_, simulation_, dependencyToken_), dependencyToken_);
		}

		IGettable IProtoValue.CreateValueInstance<T>(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_)
		{
			return InitValue(_simValue.Proto.CreateValueInstance<T>(context_, simulation_, dependencyToken_), dependencyToken_);
		}

		/// <summary>
		/// Only a bindable pair is wrapped in MirroredValue; otherwise the plain, unbound instance
		/// is returned.
		/// </summary>
		private IGettable InitValue(IGettable value_, CallbackToken dependencyToken_)
		{
			var simBindable = _simValue as IBindableValue;
			var uxBindable = value_ as IBindableValue;

			if (uxBindable != null && simBindable != null)
			{
				value_ = new MirroredValue(_queue, simBindable, uxBindable, dependencyToken_);
			}

			return value_;
		}

		bool IProtoValue.CanEvaluateDependencies(IScriptInspectable context_)
		{
			return _simValue.Proto.CanEvaluateDependencies(context_);
		}

		Expression[] IProtoValue.GetDependencies()
		{
			return _simValue.Proto.GetDependencies();
		}
	}
}
