/*
 * Drives a dialog's script side. The constructor puts serial and parallel task managers, a bind
 * token and a bind registry into Context. Setup instantiates the proto's controls and then runs
 * the proto's Setup script. Show, Hide, focus and back events queue the matching proto scripts
 * with that same Context. Update must be called to tick both task managers, and Queue and
 * BlockUntil add WaitTasks to the serial one. Scripts read the dialog through ScriptGet,
 * ScriptTryGet and ScriptIsSet, which answer a fixed key set before falling back to Values, and
 * Destroy releases what the constructor registered before calling the base.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using UnityEngine;
using EVVONEX.Core.Tasks;
using EVVONEX.Unity;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

public class UXDialog : UXObject, IScriptInspectable
{
    private object _setupState;
    private ProtoDialog _protoDialog;
    private DialogBase _dialog;
    /// <summary>
    /// Starts empty and no method of this class adds to it, so it is filled only by whoever reads
    /// it through the "scenes" key.
    /// </summary>
    private Dictionary<string, GameObject> _scenes;
    private ITaskManager _taskManager;
    private ITaskManager _asyncTaskManager;
    public IValue<bool> ScriptInputEnabled;
    /// <summary>
    /// Backs ScriptFocused, which reads it through a closure rather than holding a copy.
    /// </summary>
    private bool _focused;

    public BindableGetter<bool> ScriptFocused;

    private CallbackToken _bindToken;
    private CallbackToken.Registry _bindRegistry;
    /// <summary>
    /// Set when control instantiation in Setup finishes; Show blocks the serial task manager on it.
    /// </summary>
    private bool _initComplete;
    private CallbackToken _token;

    /// <summary>
    /// The UX side of a dialog built from its proto: scripts see the dialog's input and focus, its setup
    /// state, serial and parallel task managers, and a bind token and registry released on Destroy.
    /// </summary>
    public UXDialog(DialogBase dialog_, ProtoDialog proto_, object setupState_)
        : base(UXManager.Current, proto_, (setupState_ as ScriptSetupState)?.Params) {
        _dialog = dialog_;
        _protoDialog = proto_;
        _setupState = setupState_;
        _scenes = new Dictionary<string, GameObject>();
        // Input enablement comes from the dialog's own "input_enabled" script value.
        ScriptInputEnabled = dialog_.ScriptGetAs<IValue<bool>>("input_enabled");
        ScriptFocused = new BindableGetter<bool>(() => _focused);
        // Each manager is kept in a field for Update and Destroy and also published in Context for
        // scripts run with that Context; Destroy clears both places.
        Context.Set("task_manager", _taskManager = new SerialTaskScheduler(Manager));
        Context.Set("async_task_manager", _asyncTaskManager = new ParallelTaskScheduler(Manager));
        Context.Set("bind_token", _bindToken = new CallbackToken());
        // held lives only in this closure, so the registry delegate is the only way to add to it
        // or drain it.
        var held = new List<CallbackToken>();
        // A non-null token is kept; a null argument invokes every held token in order and empties
        // the list. Example: after registering A and B, a null call invokes A then B, and a second
        // null call finds nothing to invoke.
        Context.Set("bind_registry", _bindRegistry = token_ => {
            if (token_ != null) { held.Add(token_); return; }
            foreach (var t in held) t.Invoke();
            held.Clear();
        });
    }

    public object ScriptGet(object key_) {
        // Built-in keys are matched first, so an entry in Values with the same name, such as
        // "time", is never reached; a null key has no string and falls to the default branch.
        switch (key_?.ToString()) {
            case "abilities":  return Abilities;
            case "async_tasks":  return _asyncTasks;
            case "audio_pitch":  return AudioPitch;
            case "children":  return Children;
            case "context":  return Context;
            case "destroyed":  return Destroyed;
            case "focused":  return ScriptFocused;
            case "game_object":  return GameObject;
            case "id":  return InstanceID;
            case "input_enabled":  return ScriptInputEnabled;
            case "manager":  return Manager;
            case "params":  return Params;
            case "parent":  return Parent;
            case "proto":  return Proto;
            case "scenes":  return _scenes;
            case "serial_tasks":  return _serialTasks;
			case "setup_state":  return _setupState;
            case "sim_object":  return SimObject;
            case "task_index":  return _taskIndex;
            case "time":  return _time;
			case "values":  return Values;
			// As in ScriptTryGet, null values give null.
			default:  return Values.AsScriptInspectable()?.ScriptGet(key_);
        }
    }
	
	public bool ScriptIsSet(object key_) {
		switch (key_?.ToString()) {
			// Each built-in key reports set even when the member it names is null.
			case "abilities":  return true;
			case "async_tasks":  return true;
			case "audio_pitch":  return true;
			case "children":  return true;
			case "context":  return true;
			case "destroyed":  return true;
			case "focused":  return true;
			case "game_object":  return true;
			case "id":  return true;
			case "input_enabled":  return true;
			case "manager":  return true;
			case "params":  return true;
			case "parent":  return true;
			case "proto":  return true;
			case "scenes":  return true;
			case "serial_tasks":  return true;
			case "setup_state":  return true;
			case "sim_object":  return true;
			case "task_index":  return true;
			case "time":  return true;
            case "values":  return true;
        }
        return Values != null && Values.AsScriptInspectable().ScriptIsSet(key_);
	}

    public bool ScriptTryGet(object key_, out object result_) {
        switch (key_?.ToString()) {
            case "abilities":  result_ = Abilities;  return true;
            case "async_tasks":  result_ = _asyncTasks;  return true;
            case "audio_pitch":  result_ = AudioPitch;  return true;
            case "children":  result_ = Children;  return true;
            case "context":  result_ = Context;  return true;
            case "destroyed":  result_ = Destroyed;  return true;
            case "focused":  result_ = ScriptFocused;  return true;
            case "game_object":  result_ = GameObject;  return true;
            case "id":  result_ = InstanceID;  return true;
            case "input_enabled":  result_ = ScriptInputEnabled;  return true;
            case "manager":  result_ = Manager;  return true;
            case "params":  result_ = Params;  return true;
            case "parent":  result_ = Parent;  return true;
            case "proto":  result_ = Proto;  return true;
            case "scenes":  result_ = _scenes;  return true;
            case "serial_tasks":  result_ = _serialTasks;  return true;
			case "setup_state":  result_ = _setupState;  return true;
            case "sim_object":  result_ = SimObject;  return true;
            case "task_index":  result_ = _taskIndex;  return true;
            case "time":  result_ = _time;  return true;
            case "values":  result_ = Values;  return true;
            // Unknown keys go to Values; when that yields no inspectable, the lookup fails with a
            // null result instead of throwing.
            default:
                IScriptInspectable values = Values.AsScriptInspectable();
                if (values == null) {
                    result_ = null;
                    return false;
                }
                return values.ScriptTryGet(key_, out result_);
        }
    }

    public GameObject GameObject { get { return _dialog.gameObject; }}
    public string Name { get { return Proto.Name; } }
    public DialogBase Dialog { get { return _dialog; } }

    protected void Queue(Action action_, TimeSpan? delay_ = null) {
        // The action runs at once only when the serial task manager is empty and no delay is
        // given; otherwise it becomes the OnComplete of a WaitTask on that manager. Example: Count
        // 0 with no delay runs now; Count 2, or any delay, queues it.
        if (_taskManager.Count > 0 || delay_ != null) {
            var task_ = WaitTask.Get(this);
            if (delay_ != null) {
                task_.Duration = delay_.Value;
            }
            task_.OnComplete = action_;
            _taskManager.Add(task_);
        }
        else {
            action_.SafeInvoke();
        }
    }

    protected void BlockUntil(Func<bool> until_) {
        // When the condition already holds nothing is added; otherwise a WaitTask checks it
        // through Until on the serial task manager.
        if (!until_()) {
            var task_ = WaitTask.Get(this);
            task_.Until = until_;
            _taskManager.Add(task_);
        }
    }

    public void Setup(Action callback_) {
        // Controls are built under the dialog's dfControl with this Context. Only when that
        // completes do three steps run, in this order: the dialog is marked initialized, the
        // callback runs, and the proto's Setup script executes once the dialog's asset requests
        // finish.
        _protoDialog.Controls.Instantiate(_dialog.GetComponent<dfControl>(), Context, () => {
            _initComplete = true;
			callback_.SafeInvoke();
			if (_protoDialog.Setup != null) {
                _dialog.WaitForAssetRequests(() => {
                    _protoDialog.Setup.Execute(Context);
                });
			}
        });
    }

    public void Update() {
        // The null checks cover calls after Destroy, which nulls both managers.
        if (_taskManager != null) {
            _taskManager.Update();
        }
        if (_asyncTaskManager != null) {
            _asyncTaskManager.Update();
        }
    }

    public void Show(Dictionary<string, object> params_ = null) {
        if (_protoDialog.Show != null) {
            // The wait is added before the Show script is queued, so calling Show before Setup
            // completes leaves a WaitTask on _initComplete in the serial manager.
            BlockUntil(() => _initComplete);
            _protoDialog.Show.Queue(Context, params_);
        }
    }

    public void Hide(Action callback_, Dictionary<string, object> params_ = null) {
        // The callback is wrapped in a WaitTask added after the Hide script is queued; with no
        // Hide script, or once Destroy has nulled the task manager, it runs at once instead.
        if (_protoDialog.Hide != null && _taskManager != null) {
            _protoDialog.Hide.Queue(Context, params_);
            var task_ = WaitTask.Get(this);
            task_.OnComplete = () => {
                if (this != null) {
                    callback_.SafeInvoke();
                }
            };
            _taskManager.Add(task_);
        }
        else {
            callback_.SafeInvoke();
        }
    }

    public void OnFocused(Dictionary<string, object> params_ = null) {
        // The flag is set before OnChange fires so listeners reading ScriptFocused see the new
        // value.
        _focused = true;
        ScriptFocused.OnChange.Invoke();
        if (_protoDialog.Focus != null) {
            _protoDialog.Focus.Queue(Context, params_);
        }
    }

    public void OnUnfocused(Dictionary<string, object> params_ = null) {
        _focused = false;
        ScriptFocused.OnChange.Invoke();
        if (_protoDialog.Unfocus != null) {
            _protoDialog.Unfocus.Queue(Context, params_);
        }
    }

    public bool OnHardwareBackButtonClicked(Dictionary<string, object> params_ = null) {
        // Returns whether a Back script was queued; the result is false when the proto has none.
        if (_protoDialog.Back != null) {
            _protoDialog.Back.Queue(Context, params_);
            return true;
        }
        return false;
	}

	public override void Destroy() {
        // Each resource is released, nulled and removed from Context under its own null check, so
        // a second Destroy skips what is already gone. The bind token and registry go first, then
        // the task managers and task index are cancelled, and the base runs last.
        if (_bindToken != null) {
            _bindToken.Invoke();
            _bindToken = null;
            Context.Clear("bind_token");
        }
        if (_bindRegistry != null) {
            // Passing null drains the registry, invoking every token that scripts registered
            // through it.
            _bindRegistry(null);
            _bindRegistry = null;
            Context.Clear("bind_registry");
        }
        if (_taskManager != null) {
            _taskManager.CancelAll();
            _taskManager = null;
            Context.Clear("task_manager");
        }
        if (_asyncTaskManager != null) {
            _asyncTaskManager.CancelAll();
            _asyncTaskManager = null;
            Context.Clear("async_task_manager");
        }
        if (_taskIndex != null) {
            _taskIndex.Cancel();
            _taskIndex = null;
            Context.Clear("task_index");
        }
        if (_token != null) {
            _token.Invoke();
            _token = null;
        }
        base.Destroy();
    }

}
