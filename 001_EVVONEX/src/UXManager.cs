using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.Sim;
using UnityEngine;

/// <summary>
/// The presentation side's hub: the UX objects by id, by sim object and by GameObject, the UX events and their
/// subscribers, the queue of UX work run in order, and the UX clock.
/// </summary>
public class UXManager : ITimeProvider, IEventDispatcher
{
	/// <summary>The manager made last: the one the UI is running on.</summary>
	public static UXManager Current { get; private set; }

	readonly ITimeProvider _time;
	readonly EventDispatcher _events = new EventDispatcher();
	readonly Dictionary<int, UXObject> _objects = new Dictionary<int, UXObject>();
	readonly Dictionary<SimObject, UXObject> _bySim = new Dictionary<SimObject, UXObject>();
	readonly Dictionary<GameObject, ScriptableUXObject> _byGameObject = new Dictionary<GameObject, ScriptableUXObject>();
	readonly SerialTaskScheduler _queue;
	int _nextID;

	public Context Context { get; private set; }

	/// <summary>Run each UX frame, before the queued work.</summary>
	public event Action OnUpdate;

	public UXManager(ITimeProvider time_, IScriptInspectable context_ = null)
	{
		_time = time_;
		_queue = new SerialTaskScheduler(this);
		Context = new Context(context_);
		Context.Set("ux_manager", this);
		Current = this;
	}

	public DateTime Now { get { return _time.Now; } }
	public DateTime RealTime { get { return _time.RealTime; } }

	public void Update()
	{
		OnUpdate?.Invoke();
		_queue.Update();
	}

	#region Objects

	public int AddUXObject(UXObject ux_)
	{
		_objects[++_nextID] = ux_;
		return _nextID;
	}

	public void RemoveUXObject(UXObject ux_)
	{
		_objects.Remove(ux_.InstanceID);
	}

	public UXObject GetUXForSim(SimObject sim_)
	{
		UXObject ux;
		return sim_ != null && _bySim.TryGetValue(sim_, out ux) ? ux : null;
	}

	/// <summary>Null unlinks the sim object.</summary>
	public void SetUXForSim(SimObject sim_, UXObject ux_)
	{
		if (ux_ == null) _bySim.Remove(sim_);
		else _bySim[sim_] = ux_;
	}

	public void RegisterGameObject(GameObject go_, ScriptableUXObject ux_) { _byGameObject[go_] = ux_; }

	public void UnregisterGameObject(GameObject go_) { if (go_ != null) _byGameObject.Remove(go_); }

	/// <summary>The UX object whose GameObject is this one or an ancestor of it.</summary>
	public ScriptableUXObject ScriptableUXObjectFromGameObject(GameObject go_)
	{
		for (var t = go_ != null ? go_.transform : null; t != null; t = t.parent)
		{
			ScriptableUXObject ux;
			if (_byGameObject.TryGetValue(t.gameObject, out ux)) return ux;
		}
		return null;
	}

	#endregion

	#region Events

	public void AddSubscriber(string name_, IEventHandler handler_, IEventScope scope_ = null)
	{
		_events.AddSubscription(handler_, new EventSubscription(name_, scope_));
	}

	public void AddSubscription(IEventHandler handler_, IEventSubscription subscription_) { _events.AddSubscription(handler_, subscription_); }

	public void RemoveHandler(IEventHandler handler_) { _events.RemoveHandler(handler_); }

	public bool Publish(Event event_, params IEventScope[] scopes_) { return _events.Publish(event_, scopes_); }

	/// <summary>Publishes the event once the UX work queued before it is done.</summary>
	public void Queue(Event event_, params IEventScope[] scopes_) { QueueAction(() => Publish(event_, scopes_)); }

	/// <summary>Runs the action once the UX work queued before it is done.</summary>
	public void QueueAction(Action action_)
	{
		var task = WaitTask.Get(this);
		task.OnComplete = action_;
		_queue.Add(task);
	}

	/// <summary>Runs the action in order with the queued UX work: at once when nothing waits.</summary>
	public void SequenceAction(Action action_)
	{
		if (_queue.Count == 0) action_.SafeInvoke();
		else QueueAction(action_);
	}

	#endregion
}
