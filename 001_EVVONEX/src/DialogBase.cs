using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Unity;
using UnityEngine;

/// <summary>
/// A screen on the UIManager's stack: a component beside the dfControl at the root of its prefab. The manager
/// calls Setup, then PreShow, Show and PostShow; PopDialog calls Hide and Cleanup. A dialog named in the proto
/// data (its [ProtoName], or the Proto of a ScriptSetupState) also drives a UXDialog built from that proto.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class DialogBase : MonoBehaviour, IScriptInspectable
{
	/// <summary>The setup state of a dialog opened from script data.</summary>
	public class ScriptedSetupState : ScriptSetupState { }

	protected UXDialog _uxDialog;
	protected GetterSetter<bool> _scriptInputEnabled;
	protected BindableGetter<bool> _scriptFocused;
	protected BindableGetter<bool> _scriptShowing;
	public List<Component> ResourceWidgets = new List<Component>();
	public string LightSet;

	public event Action Focused;
	public event Action UnFocused;

	bool _inputEnabled = true;
	bool _focused;
	dfControl _control;
	readonly List<IAssetRequest> _requests = new List<IAssetRequest>();
	readonly List<Action> _onRequestsDone = new List<Action>();
	readonly List<IEventHandler> _subscriptions = new List<IEventHandler>();

	public DialogBase()
	{
		_scriptInputEnabled = new GetterSetter<bool>(() => InputEnabled, v => InputEnabled = v);
		_scriptFocused = new BindableGetter<bool>(() => _focused);
		_scriptShowing = new BindableGetter<bool>(() => IsShowing);
	}

	protected dfControl _dfControl { get { return _control != null ? _control : (_control = GetComponent<dfControl>()); } }

	public UXDialog UXDialog { get { return _uxDialog; } }

	public bool InputEnabled
	{
		get { return _inputEnabled; }
		set
		{
			if (value == _inputEnabled) return;
			_inputEnabled = value;
			_scriptInputEnabled.OnChange.Invoke();
		}
	}

	public bool ShownBefore { get; private set; }
	public bool IsShowing { get; private set; }
	public bool IsFocused { get { return _focused; } }
	public string Name { get { return _uxDialog != null ? _uxDialog.Name : gameObject.name; } }
	public int PendingAssetRequests { get { return _requests.Count; } }

	/// <summary>What script keys the dialog does not answer fall through to: its UXDialog, else its control.</summary>
	protected object ScriptDefault { get { return (object)_uxDialog ?? _dfControl; } }

	protected virtual bool checkForNewSessionRequested { get { return false; } }

	#region Lifecycle

	/// <summary>
	/// Builds the UXDialog when the dialog has a proto (the state's, else the one named by [ProtoName]), and calls
	/// the callback once its controls exist.
	/// </summary>
	public virtual void Setup(object state, Action callback = null)
	{
		var proto = (state as ScriptSetupState)?.Proto ?? FindProto(GetType());
		if (proto == null || UXManager.Current == null)
		{
			callback.SafeInvoke();
			return;
		}
		_uxDialog = new UXDialog(this, proto, state);
		_uxDialog.Setup(callback);
	}

	static ProtoDialog FindProto(Type type_)
	{
		var data = EVVONEX.PELMEVEL.RPG.RPGData.LoadedData;
		var dialogs = data != null ? data.Dialogs : null;
		if (dialogs == null) return null;
		foreach (ProtoNameAttribute a in type_.GetCustomAttributes(typeof(ProtoNameAttribute), true))
			foreach (var n in a.Names)
				if (dialogs.TryGetValue(n, out var proto)) return proto;
		return null;
	}

	public virtual void PreShow(Action callback)
	{
		callback.SafeInvoke();
	}

	public virtual void Show()
	{
		IsShowing = true;
		_dfControl.Show();
		_scriptShowing.OnChange.Invoke();
		if (_uxDialog != null) _uxDialog.Show();
	}

	protected virtual void PostShow()
	{
		ShownBefore = true;
	}

	/// <summary>Lets UIManager run the protected end of the show chain.</summary>
	internal void RunPostShow() { PostShow(); }

	public virtual void Hide()
	{
		IsShowing = false;
		_dfControl.Hide();
		_scriptShowing.OnChange.Invoke();
		if (_uxDialog != null) _uxDialog.Hide(null);
	}

	/// <summary>Drops what the dialog holds: asset requests, subscriptions, its UXDialog.</summary>
	public virtual void Cleanup()
	{
		foreach (var r in _requests.ToArray()) CancelDialogAssetRequest(r);
		foreach (var h in _subscriptions) UXManager.Current?.RemoveHandler(h);
		_subscriptions.Clear();
		if (_uxDialog != null) _uxDialog.Destroy();
		_uxDialog = null;
	}

	/// <summary>The dialog became the top of the stack again.</summary>
	public virtual void OnFocused()
	{
		_focused = true;
		InputEnabled = true;
		if (checkForNewSessionRequested) EVVONEX.Hammer.Hammer.StartNewSession();
		_scriptFocused.OnChange.Invoke();
		Focused?.Invoke();
		if (_uxDialog != null) _uxDialog.OnFocused();
	}

	/// <summary>Another dialog was pushed over this one.</summary>
	public virtual void OnUnfocused()
	{
		_focused = false;
		_scriptFocused.OnChange.Invoke();
		UnFocused?.Invoke();
		if (_uxDialog != null) _uxDialog.OnUnfocused();
	}

	/// <summary>The back button: the proto's back script if it has one, else the dialog closes. True when handled.</summary>
	public virtual bool OnHardwareBackButtonClicked()
	{
		if (_uxDialog != null && _uxDialog.OnHardwareBackButtonClicked()) return true;
		UIManager.Instance.PopDialog(this);
		return true;
	}

	protected virtual void Start() { }

	protected virtual void Update()
	{
		if (_uxDialog != null) _uxDialog.Update();
	}

	public void OnClick(dfControl control, dfMouseEventArgs args) { }

	#endregion

	#region Assets

	/// <summary>An asset loaded for this dialog; counted in PendingAssetRequests until it arrives.</summary>
	public IAssetRequest<T> DialogAssetRequest<T>(string path_, Action<IAssetRequest<T>> callback_) where T : class
	{
		IAssetRequest<T> request = null;
		bool done = false;
		request = AssetManager.RequestAsset<T>(path_, r => {
			done = true;
			if (request != null) _requests.Remove(request);
			callback_.SafeInvoke(r);
			CheckRequestsDone();
		});
		if (!done) _requests.Add(request);
		return request;
	}

	public void CancelDialogAssetRequest(IAssetRequest request_)
	{
		if (request_ == null || !_requests.Remove(request_)) return;
		AssetManager.CancelAssetRequest(request_);
		CheckRequestsDone();
	}

	/// <summary>Runs the callback once no asset request of the dialog is pending.</summary>
	public void WaitForAssetRequests(Action callback_)
	{
		_onRequestsDone.Add(callback_);
		CheckRequestsDone();
	}

	void CheckRequestsDone()
	{
		if (_requests.Count > 0) return;
		var done = _onRequestsDone.ToArray();
		_onRequestsDone.Clear();
		foreach (var a in done) a.SafeInvoke();
	}

	#endregion

	#region Events

	class Subscription : IEventHandler
	{
		public Action<Event> Callback;
		public void OnEvent(IEventScope[] scopes_, Event event_) { Callback(event_); }
	}

	/// <summary>Runs the callback on each UX event of that name until the dialog is cleaned up.</summary>
	public void Subscribe(string name_, Action callback_, IEventScope scope_ = null)
	{
		Subscribe(name_, e => callback_.SafeInvoke(), scope_);
	}

	void Subscribe(string name_, Action<Event> callback_, IEventScope scope_)
	{
		var handler = new Subscription { Callback = callback_ };
		_subscriptions.Add(handler);
		UXManager.Current?.AddSubscriber(name_, handler, scope_);
	}

	/// <summary>Script form: subscribe(name, expression), the expression evaluated with "event" set on each event.</summary>
	public IBindable Subscribe(IScriptInspectable context_, Expression[] args_)
	{
		var name = args_[0].EvaluateAs<string>(context_, null);
		var body = args_[1];
		Subscribe(name, e => {
			var ctx = new Context(context_);
			ctx.Set("event", e);
			body.Evaluate(ctx);
		}, null);
		return null;
	}

	public void PublishShowDialogEvent(string transition_)
	{
		UXManager.Current?.Publish(new NamedEvent("show_dialog", new Dictionary<string, object> { { "dialog", this }, { "transition", transition_ } }));
	}

	public void PublishHideDialogEvent(string transition_)
	{
		UXManager.Current?.Publish(new NamedEvent("hide_dialog", new Dictionary<string, object> { { "dialog", this }, { "transition", transition_ } }));
	}

	#endregion

	#region IScriptInspectable

	public object ScriptGet(object key_)
	{
		object result;
		return ScriptTryGet(key_, out result) ? result : null;
	}

	public bool ScriptIsSet(object key_)
	{
		object result;
		return ScriptTryGet(key_, out result);
	}

	public bool ScriptTryGet(object key_, out object result_)
	{
		switch (key_?.ToString())
		{
			case "input_enabled": result_ = _scriptInputEnabled; return true;
			case "is_focused": result_ = _scriptFocused; return true;
			case "is_showing": result_ = _scriptShowing; return true;
			case "name": result_ = Name; return true;
			case "pending_asset_requests": result_ = PendingAssetRequests; return true;
			case "shown_before": result_ = ShownBefore; return true;
			case "ux_dialog": result_ = UXDialog; return true;
		}
		var fallback = ScriptDefault.AsScriptInspectable();
		if (fallback != null) return fallback.ScriptTryGet(key_, out result_);
		result_ = null;
		return false;
	}

	#endregion
}
