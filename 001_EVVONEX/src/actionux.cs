/*
 * Ties an Action to a UX object so scripts can react to its start and finish. Both constructors
 * record the action and subscribe this object to "end_action" with the action as scope. Begin runs
 * the incoming event through OnEvent and any attached handler, then publishes a "begin" event. A
 * later "end_action" makes OnEvent detach from the manager and queue the matching "end" event.
 * Script lookups expose a fixed set of keys and pass any other key on to Values.
 */
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.ProtoData;

public class ActionUX : UXObject, IScriptInspectable
{
	/// <summary>
	/// Set only by the constructors; it supplies the names and parent chain used for event names
	/// and scopes.
	/// </summary>
	public Action Action { get; private set; }

	public ActionUX(UXObject owner_, Action action_) : base(owner_, action_)
	{
		this.Action = action_;
		// Registers this object for "end_action" with the action as scope; OnEvent is where that
		// event is handled.
		this.Manager.AddSubscriber("end_action", this, action_);
	}
	
	public ActionUX(UXManager manager_, Action action_) : base(manager_, action_)
	{
		this.Action = action_;
		this.Manager.AddSubscriber("end_action", this, action_);
	}

	public object ScriptGet(object key_)
	{
		// Keys are matched by their string form, so a null key falls to the default case, where
		// unknown keys are looked up in Values.
		switch (key_?.ToString())
		{
			case "abilities"				: return this.Abilities;
			case "action"						: return this.Action;
			case "async_tasks"			: return this._asyncTasks;
			case "audio_pitch"			: return this.AudioPitch;
			case "children"					: return this.Children;
			case "context"					: return this.Context;
			case "destroyed"				: return this.Destroyed;
			case "id"								: return this.InstanceID;
			case "manager"					: return this.Manager;
			case "params"						: return this.Params;
			case "parent"						: return this.Parent;
			case "proto"						: return this.Proto;
			case "serial_tasks"			: return this._serialTasks;
			case "sim_object"				: return this.SimObject;
			case "task_index"				: return this._taskIndex;
			case "time"							: return this._time;
			case "values"						: return this.Values;
			default									: return this.Values.AsScriptInspectable()?.ScriptGet(key_);
		}
	}

	public bool ScriptIsSet(object key_)
	{
		switch (key_?.ToString())
		{
			case "abilities"				: return true;
			case "action"						: return true;
			case "async_tasks"			: return true;
			case "audio_pitch"			: return true;
			case "children"					: return true;
			case "context"					: return true;
			case "destroyed"				: return true;
			case "id"								: return true;
			case "manager"					: return true;
			case "params"						: return true;
			case "parent"						: return true;
			case "proto"						: return true;
			case "serial_tasks"			: return true;
			case "sim_object"				: return true;
			case "task_index"				: return true;
			case "time"							: return true;
			case "values"						: return true;
			// Unlike ScriptGet, the default case checks Values for null first, so with no Values
			// every key outside the fixed list reports unset.
			default									: return this.Values != null && this.Values.AsScriptInspectable().ScriptIsSet(key_);
		}
	}

	public bool ScriptTryGet(object key_,out object result_)
	{
		switch (key_?.ToString())
		{
			case "abilities"				: result_ = this.Abilities; return true;
			case "action"						: result_ = this.Action; return true;
			case "async_tasks"			: result_ = this._asyncTasks; return true;
			case "audio_pitch"			: result_ = this.AudioPitch; return true;
			case "children"					: result_ = this.Children; return true;
			case "context"					: result_ = this.Context; return true;
			case "destroyed"				: result_ = this.Destroyed; return true;
			case "id"								: result_ = this.InstanceID; return true;
			case "manager"					: result_ = this.Manager; return true;
			case "params"						: result_ = this.Params; return true;
			case "parent"						: result_ = this.Parent; return true;
			case "proto"						: result_ = this.Proto; return true;
			case "serial_tasks"			: result_ = this._serialTasks; return true;
			case "sim_object"				: result_ = this.SimObject; return true;
			case "task_index"				: result_ = this._taskIndex; return true;
			case "time"							: result_ = this._time; return true;
			case "values"						: result_ = this.Values; return true;
			default									:
			{
				// Unknown keys go to Values when it yields an inspectable; otherwise the lookup
				// fails with a null result.
				IScriptInspectable inspectable = this.Values.AsScriptInspectable();
				if (inspectable != null)
				{
					return inspectable.ScriptTryGet(key_,out result_);
				}
				result_ = null;
				return false;
			}
		}
	}

	/// <summary>
	/// Because the starting event goes through OnEvent first, an event that already names
	/// "end_action" queues the end event before the begin event below is published.
	/// </summary>
	public void Begin(Event event_, IEventScope[] scopes_)
	{
		this.OnEvent(scopes_, event_);
		if (this._eventHandler != null)
			this._eventHandler.Dispatch(scopes_, event_);
		// Scopes run from widest to narrowest: the ability's owner (only when the action's parent
		// is an Ability, else null), the parent, the action, then this UX object.
		this.Manager.Publish
		(
			this.ActionUXEvent("begin"),
			new IEventScope[]
			{
				this.Action.Parent is Ability ? this.Action.Parent.Parent : null,
				this.Action.Parent,
				this.Action,
				this
			}
		);
	}
	
	public override void OnEvent(IEventScope[] scopes_, Event event_)
	{
		if (event_.Names.Contains("end_action"))
		{
			// remove the handler from the original manager before it gets copies/handed off
			this.Manager.RemoveHandler(this);
			
			// The end event uses the same four scopes as Begin but is queued rather than
			// published.
			this.Manager.Queue
			(
				this.ActionUXEvent("end"),
				new IEventScope[]
				{
					this.Action.Parent is Ability ? this.Action.Parent.Parent : null,
					this.Action.Parent,
					this.Action,
					this
				}
			);
		}
	}
	
	/// <summary>
	/// Builds names from general to specific, e.g. name "begin", action "strike" and parent proto
	/// "sword" give begin_action_ux, begin_strike_ux, begin_sword_ux and begin_sword_strike_ux;
	/// without a parent proto only the first two are made.
	/// </summary>
	private Event ActionUXEvent(string name_)
	{
		List<string> names = new List<string>(4);

		names.Add(name_ + "_action_ux");
		names.Add(name_ + "_" + this.Action.Name + "_ux");
		if (this.Action.Parent != null && this.Action.Parent.Proto != null)
		{
			names.Add(name_ + "_" + this.Action.Parent.Proto.Name + "_ux");
			names.Add(name_ + "_" + this.Action.Parent.Proto.Name + "_" + this.Action.Name + "_ux");
		}

		// The payload holds this UX object under "action", not the Action itself, plus the
		// action's trigger.
		return new NamedEvent
		(
			names.ToArray(),
			new Dictionary<string,object>()
			{
				{ "action"	, this },
				{ "trigger"	, this.Action.Trigger }
			}
		);
	}
}
