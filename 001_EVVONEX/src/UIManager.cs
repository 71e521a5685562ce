using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Tasks;
using UnityEngine;

/// <summary>
/// The stack of dialogs. A pushed dialog is made from its prefab (Resources "UI/DFDialogs/" + the class name),
/// set up, shown and focused; the one below loses focus. The hardware back button (Escape) goes to the top one.
/// Also the connecting pop-up and the short-lived "flashy" notice.
/// </summary>
public class UIManager : MonoBehaviour
{
	public const string PREFAB_PATH = "UI/DFDialogs/";

	static UIManager _instance;

	public static UIManager Instance
	{
		get
		{
			if (_instance == null) _instance = FindObjectOfType<UIManager>() ?? new GameObject("UIManager").AddComponent<UIManager>();
			return _instance;
		}
	}

	readonly List<DialogBase> _stack = new List<DialogBase>();
	int _nextZ = 1;
	dfLabel _connecting, _flashy;
	float _connectingAt = -1f, _timeoutAt = -1f, _flashyUntil = -1f;
	Action _onTimeout;

	public DialogBase TopDialog { get { return _stack.Count > 0 ? _stack[_stack.Count - 1] : null; } }

	#region Stack

	public T PushDialog<T>(object state = null, Action callback = null) where T : DialogBase
	{
		return (T)PushDialog(typeof(T), state, callback);
	}

	/// <summary>The dialog of that class, made and put on top; the callback runs once it is shown.</summary>
	public DialogBase PushDialog(Type type_, object state_, Action callback_ = null)
	{
		var go = (GameObject)Instantiate(Resources.Load<GameObject>(PREFAB_PATH + type_.Name));
		go.name = type_.Name;
		var dialog = (DialogBase)go.GetComponent(type_);
		var control = go.GetComponent<dfControl>();
		var manager = dfGUIManager.Default;
		manager.AddControl(control);
		control.Size = manager.GetScreenSize();
		control.ZOrder = _nextZ++;
		control.IsVisible = false;

		var below = TopDialog;
		if (below != null) below.OnUnfocused();
		_stack.Add(dialog);
		// The show chain waits a frame, as the engine runs the new dialog's Start before its first frame.
		dialog.Setup(state_, () => StartCoroutine(NextFrame(() => dialog.PreShow(() => {
			if (dialog == null || !_stack.Contains(dialog)) return;
			dialog.Show();
			dialog.RunPostShow();
			if (dialog == TopDialog) dialog.OnFocused();
			callback_.SafeInvoke();
		}))));
		return dialog;
	}

	static System.Collections.IEnumerator NextFrame(Action action_)
	{
		yield return null;
		action_();
	}

	/// <summary>Hides (if still showing), cleans up and destroys the dialog; the one below regains focus.</summary>
	public void PopDialog(DialogBase dialog_)
	{
		if (dialog_ != null && dialog_.IsShowing && _stack.Contains(dialog_)) dialog_.Hide();
		ReleaseDialog(dialog_);
	}

	/// <summary>Pops the uppermost dialog of that class and every dialog above it, so that none of them is returned to.</summary>
	public void PopDialog<T>() where T : DialogBase
	{
		var dialog = GetTopDialog<T>();
		if (dialog == null) return;
		int index = _stack.IndexOf(dialog);
		foreach (var popped in _stack.GetRange(index, _stack.Count - index)) PopDialog(popped);
	}

	/// <summary>
	/// Takes the dialog off the stack without hiding it first; it is cleaned up and destroyed once the UX work it
	/// has queued (its hide script) is done.
	/// </summary>
	public void ReleaseDialog(DialogBase dialog_)
	{
		if (dialog_ == null || !_stack.Contains(dialog_)) return;
		bool wasTop = dialog_ == TopDialog;
		_stack.Remove(dialog_);
		Action release = () => { dialog_.Cleanup(); Destroy(dialog_.gameObject); };
		var tasks = dialog_.UXDialog != null ? dialog_.UXDialog.Context.ScriptGetAs<ITaskManager>("task_manager", null) : null;
		if (tasks != null && tasks.Count > 0)
		{
			var last = WaitTask.Get(this);
			last.OnComplete = release;
			tasks.Add(last);
		}
		else release();
		if (wasTop && TopDialog != null) TopDialog.OnFocused();
	}

	/// <summary>The uppermost dialog of that class on the stack, or null.</summary>
	public T GetTopDialog<T>() where T : DialogBase
	{
		for (int i = _stack.Count - 1; i >= 0; i--)
			if (_stack[i] is T found) return found;
		return null;
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && TopDialog != null) TopDialog.OnHardwareBackButtonClicked();
		if (_connectingAt >= 0f && Time.time >= _connectingAt)
		{
			_connecting.IsVisible = true;
			_connectingAt = -1f;
		}
		if (_flashyUntil >= 0f && Time.time >= _flashyUntil)
		{
			_flashy.IsVisible = false;
			_flashyUntil = -1f;
		}
		if (_timeoutAt >= 0f && Time.time >= _timeoutAt)
		{
			HideConnectingPopUp();
			_onTimeout.SafeInvoke();
		}
	}

	#endregion

	#region Message boxes and pop-ups

	public MessageBox ShowMessageBox(MessageBox.SetupState state_)
	{
		return PushDialog<MessageBox>(state_);
	}

	public MessageBox ShowMessageBox(MessageBox.ButtonState buttons_, string title_, string message_, Action okCallback_ = null, Action cancelCallback_ = null)
	{
		return ShowMessageBox(new MessageBox.SetupState(true) { btnState = buttons_, title = title_, message = message_, okCb = okCallback_, cancelCb = cancelCallback_ });
	}

	public MessageBox ShowMessageBox(MessageBox.ButtonState buttons_, string title_, string message_, string okText_, Action okCallback_, Action cancelCallback_)
	{
		return ShowMessageBox(new MessageBox.SetupState(true) { btnState = buttons_, title = title_, message = message_, okText = okText_, okCb = okCallback_, cancelCb = cancelCallback_ });
	}

	/// <summary>
	/// A "connecting" notice over everything, shown after the delay (seconds) until HideConnectingPopUp; with a
	/// timeout (seconds after showing) it then goes by itself and onTimeout_ runs.
	/// </summary>
	public void ShowConnectingPopUp(string title_, string message_, float delay_ = 0f, float timeout_ = 0f, Action onTimeout_ = null)
	{
		_connecting = _connecting != null ? _connecting : MakeNotice("ConnectingPopUp", int.MaxValue - 1);
		_connecting.Text = string.IsNullOrEmpty(title_) ? message_ : title_ + "\n" + message_;
		_connectingAt = Time.time + Mathf.Max(0f, delay_);
		if (delay_ <= 0f) { _connecting.IsVisible = true; _connectingAt = -1f; }
		_timeoutAt = timeout_ > 0f ? Time.time + Mathf.Max(0f, delay_) + timeout_ : -1f;
		_onTimeout = onTimeout_;
	}

	public void HideConnectingPopUp()
	{
		_connectingAt = _timeoutAt = -1f;
		if (_connecting != null) _connecting.IsVisible = false;
	}

	/// <summary>A notice shown for two seconds.</summary>
	public void ShowFlashyPopup(string text_)
	{
		_flashy = _flashy != null ? _flashy : MakeNotice("FlashyPopup", int.MaxValue);
		_flashy.Text = text_;
		_flashy.IsVisible = true;
		_flashyUntil = Time.time + 2f;
	}

	static dfLabel MakeNotice(string name_, int z_)
	{
		var label = new GameObject(name_).AddComponent<dfLabel>();
		dfGUIManager.Default.AddControl(label);
		label.ZOrder = z_;
		return label;
	}

	#endregion

	#region Screens

	public void ShowTitleDialog(bool tapToPlay_)
	{
		var title = GetTopDialog<TitleDialog>();
		if (title == null) PushDialog<TitleDialog>(tapToPlay_);
		else title.SetTapToPlay(tapToPlay_);
	}

	public void HideAndUnloadTitleDialog()
	{
		PopDialog<TitleDialog>();
		Resources.UnloadUnusedAssets();
	}

	public void PushShopDialog(object setupState_) { PushNamed("ShopDialog", setupState_); }

	public void PushCharacterCollectionDialog() { PushNamed("RPGCharacterCollection", null); }

	/// <summary>The tower, when the player has one or may start one.</summary>
	public void AttemptPushTowerDialog()
	{
		var player = EVVONEX.Hammer.Hammer.Sim.Player;
		if (player.ScriptGetAs<EVVONEX.PELMEVEL.Sim.SimObject>("tower", null) != null || player.EvaluateRequirement("can_start_tower")) PushNamed("TowerDialog", null);
	}

	/// <summary>The player's own dungeon.</summary>
	public void GoToMyDungeon() { PushNamed("RPGDungeonRoomView", EVVONEX.Hammer.Hammer.Sim.RPGDungeon); }

	public void ShowLeaderboard(object data_) { PushNamed("RankingsDialog", data_); }

	/// <summary>Dialogs of the screens' area, found by class name so this file needs none of them.</summary>
	void PushNamed(string typeName_, object state_)
	{
		var type = typeof(UIManager).Assembly.GetType(typeName_);
		if (type == null) throw new InvalidOperationException("No dialog class " + typeName_);
		PushDialog(type, state_);
	}

	#endregion

	#region Clicks

	/// <summary>A tap on the control, as the player would make it.</summary>
	public void Click(dfControl control_)
	{
		if (control_ != null) control_.DoClick();
	}

	/// <summary>Tells UX subscribers ("click") that a control was clicked.</summary>
	public static void PublishClickEvent(dfControl control_, dfMouseEventArgs args_)
	{
		UXManager.Current?.Publish(new NamedEvent("click", new Dictionary<string, object> { { "control", control_ }, { "args", args_ } }));
	}

	public static void LocalizeButton(dfButton button_, string text_)
	{
		GuiHelper.SetText(button_, text_);
	}

	#endregion
}
