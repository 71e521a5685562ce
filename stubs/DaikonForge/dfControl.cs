// Stands in for Daikon Forge GUI's control base (the game's modified form): a control tree on GameObjects, plain layout, clicks and held presses sent by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);
public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);
public delegate void FocusEventHandler(dfControl control, dfControlEventArgs args);

[Flags]
public enum dfAnchorStyle { None = 0, Top = 1, Bottom = 2, Left = 4, Right = 8, All = 15, CenterHorizontal = 64, CenterVertical = 128, Proportional = 256 }

public enum dfPivotPoint { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

/// <summary>Something controls can be added to: a control or the GUI manager.</summary>
public interface IDFControlHost
{
	void AddControl(dfControl child);
	T AddControl<T>() where T : dfControl;
	dfControl AddControl(Type controlType);
}

public class dfControlEventArgs
{
	public dfControlEventArgs(dfControl source) { Source = source; }
	public dfControl Source { get; set; }
	public bool Used { get; private set; }
	public void Use() { Used = true; }
}

public class dfMouseEventArgs : dfControlEventArgs
{
	public dfMouseEventArgs(dfControl source) : base(source) { }
	public Vector2 Position { get; set; }
}

[Serializable]
public abstract class dfControl : MonoBehaviour, IComparable<dfControl>, IDFControlHost
{
	[SerializeField] protected Vector3 relativePosition;
	[SerializeField] protected Vector2 size;
	[SerializeField] protected Color32 color = new Color32(255, 255, 255, 255);
	[SerializeField] protected Color32 disabledColor = new Color32(255, 255, 255, 255);
	[SerializeField] protected float opacity = 1f;
	[SerializeField] protected bool isVisible = true;
	[SerializeField] protected bool isEnabled = true;
	[SerializeField] protected bool isInteractive = true;
	[SerializeField] protected dfAnchorStyle anchorStyle = dfAnchorStyle.Top | dfAnchorStyle.Left;
	[SerializeField] protected string clickSound;

	/// <summary>Sort key among siblings; public in the game's form (its scroll panel sets it on items).</summary>
	[SerializeField] public int zindex = -1;

	protected bool isDisposing;
	int layoutSuspended;
	readonly List<dfControl> childList = new List<dfControl>();

	/// <summary>The script inspector cached on the control (the game's addition).</summary>
	[NonSerialized] public object BFInspector;

	/// <summary>Runs before a click is delivered here; returning false swallows the click (the game's addition).</summary>
	[NonSerialized] public Func<dfMouseEventArgs, bool> ClickOverride;

	public event MouseEventHandler Click;
	public event PropertyChangedEventHandler<Vector2> SizeChanged, PositionChanged;
	public event PropertyChangedEventHandler<bool> IsVisibleChanged, IsEnabledChanged;
	public event PropertyChangedEventHandler<float> OpacityChanged;
	public event PropertyChangedEventHandler<Color32> ColorChanged;
	public event PropertyChangedEventHandler<int> ZOrderChanged;

	#region Tree

	public dfControl Parent { get { return transform?.parent?.GetComponent<dfControl>(); } }

	/// <summary>The child controls, kept in step with the child transforms.</summary>
	public List<dfControl> Controls { get { return controls; } }

	protected List<dfControl> controls { get { return SyncChildren(); } }

	List<dfControl> SyncChildren()
	{
		var t = transform;
		if (t == null) return childList;
		childList.RemoveAll(c => c == null || c.transform.parent != t);
		bool added = false;
		foreach (Transform child in t)
		{
			var c = child.GetComponent<dfControl>();
			if (c != null && !childList.Contains(c)) { childList.Add(c); added = true; }
		}
		if (added) SortChildren();
		return childList;
	}

	void SortChildren()
	{
		var sorted = childList.OrderBy(c => c.zindex).ToList();
		childList.Clear();
		childList.AddRange(sorted);
	}

	public int CompareTo(dfControl other) { return other == null ? 1 : zindex.CompareTo(other.zindex); }

	public void AddControl(dfControl child)
	{
		if (child == null || child == this) return;
		if (child.zindex < 0)
			child.zindex = controls.Count == 0 ? 0 : controls.Max(c => c.zindex) + 1;
		if (child.transform.parent != transform) child.transform.SetParent(transform, false);
		SyncChildren();
		OnControlAdded(child);
	}

	public T AddControl<T>() where T : dfControl { return (T)AddControl(typeof(T)); }

	public dfControl AddControl(Type controlType)
	{
		var c = (dfControl)new GameObject(controlType.Name).AddComponent(controlType);
		AddControl(c);
		return c;
	}

	public void RemoveControl(dfControl child)
	{
		if (child == null || child.transform.parent != transform) return;
		child.transform.SetParent(null, false);
		OnControlRemoved(child);
	}

	/// <summary>Removes and destroys the child controls after the first keep of them (the game's addition).</summary>
	public void DestroyAllChildren(int keep = 0)
	{
		var children = controls.ToArray();
		for (int i = keep; i < children.Length; i++)
		{
			RemoveControl(children[i]);
			Destroy(children[i].gameObject);
		}
	}

	protected virtual void OnControlAdded(dfControl child) { ArrangeChildren(); }
	protected virtual void OnControlRemoved(dfControl child) { ArrangeChildren(); }

	public virtual void OnDestroy() { isDisposing = true; }

	#endregion

	#region Properties

	public Vector2 Size
	{
		get { return size; }
		set
		{
			value = Vector2.Max(Vector2.zero, value);
			if (value == size) return;
			size = value;
			SizeChanged?.Invoke(this, size);
			Parent?.ArrangeChildren();
		}
	}
	public float Width { get { return size.x; } set { Size = new Vector2(value, size.y); } }
	public float Height { get { return size.y; } set { Size = new Vector2(size.x, value); } }

	/// <summary>Top-left corner relative to the parent's, y growing downward.</summary>
	public Vector3 RelativePosition
	{
		get { return relativePosition; }
		set
		{
			if (value == relativePosition) return;
			relativePosition = value;
			PositionChanged?.Invoke(this, Position);
		}
	}

	/// <summary>The same corner with y growing upward.</summary>
	public Vector3 Position
	{
		get { return new Vector3(relativePosition.x, -relativePosition.y, relativePosition.z); }
		set { RelativePosition = new Vector3(value.x, -value.y, value.z); }
	}

	public float Opacity
	{
		get { return opacity; }
		set
		{
			value = Mathf.Clamp01(value);
			if (value == opacity) return;
			opacity = value;
			OpacityChanged?.Invoke(this, value);
		}
	}

	public Color32 Color
	{
		get { return color; }
		set
		{
			if (value.Equals(color)) return;
			color = value;
			ColorChanged?.Invoke(this, value);
		}
	}

	public Color32 DisabledColor { get { return disabledColor; } set { disabledColor = value; } }

	/// <summary>False when this control or any ancestor is hidden.</summary>
	public bool IsVisible
	{
		get { var p = Parent; return isVisible && (p == null || p.IsVisible); }
		set
		{
			if (value == isVisible) return;
			isVisible = value;
			IsVisibleChanged?.Invoke(this, value);
			Parent?.ArrangeChildren();
		}
	}

	/// <summary>False when this control or any ancestor is disabled.</summary>
	public bool IsEnabled
	{
		get { var p = Parent; return isEnabled && (p == null || p.IsEnabled); }
		set
		{
			if (value == isEnabled) return;
			isEnabled = value;
			IsEnabledChanged?.Invoke(this, value);
		}
	}

	public bool IsInteractive { get { return isInteractive; } set { isInteractive = value; } }

	public int ZOrder
	{
		get { return zindex; }
		set
		{
			if (value == zindex) return;
			zindex = value;
			var p = Parent;
			if (p != null) { p.SyncChildren(); p.SortChildren(); p.ArrangeChildren(); }
			ZOrderChanged?.Invoke(this, value);
		}
	}

	public dfAnchorStyle Anchor { get { return anchorStyle; } set { anchorStyle = value; } }
	public string ClickSound { get { return clickSound; } set { clickSound = value; } }

	public void Show() { IsVisible = true; }
	public void Hide() { IsVisible = false; }

	/// <summary>Nothing is drawn, so there is nothing to redraw.</summary>
	public void Invalidate() { }

	#endregion

	#region Layout

	protected bool IsLayoutSuspended { get { return layoutSuspended > 0; } }
	public void SuspendLayout() { layoutSuspended++; }
	public void ResumeLayout() { if (layoutSuspended > 0) layoutSuspended--; }

	/// <summary>Arranges the children: a flow layout on the GameObject, or the control's own layout.</summary>
	public void PerformLayout() { ArrangeChildren(); }

	public void ResetLayout(bool recursive = false, bool force = false)
	{
		if (recursive) foreach (var c in controls.ToArray()) c.ResetLayout(true, force);
		ArrangeChildren();
	}

	protected virtual void ArrangeChildren()
	{
		if (IsLayoutSuspended || isDisposing) return;
		var flow = GetComponent<dfPanelFlowLayout>();
		if (flow != null && flow.enabled) flow.PerformLayout();
	}

	/// <summary>Grows or shrinks to the visible children's extent plus the padding.</summary>
	public void FitToContents(int padX = 0, int padY = 0)
	{
		var max = Vector2.zero;
		foreach (var c in controls)
			if (c.isVisible && c.gameObject.activeSelf) max = Vector2.Max(max, (Vector2)c.RelativePosition + c.Size);
		Size = max + new Vector2(padX, padY);
	}

	/// <summary>Top-left corner in GUI units from the screen's top-left, y growing downward.</summary>
	public Vector3 GetAbsolutePosition()
	{
		var v = Vector3.zero;
		for (var c = this; c != null; c = c.Parent) v += c.relativePosition;
		return new Vector3(v.x, v.y, 0f);
	}

	public Rect GetScreenRect() { return new Rect(GetAbsolutePosition(), size); }

	/// <summary>The manager on an ancestor GameObject, else the first one found, else a new one.</summary>
	public dfGUIManager GetManager()
	{
		for (var t = transform; t != null; t = t.parent)
		{
			var m = t.GetComponent<dfGUIManager>();
			if (m != null) return m;
		}
		return dfGUIManager.Default;
	}

	public Camera GetCamera() { return GetManager().RenderCamera; }

	#endregion

	#region Input

	/// <summary>
	/// A tap on this control: OnMouseDown, OnMouseUp, then OnClick, each bubbling up the hierarchy.
	/// False when the control is hidden or inactive and so cannot be tapped.
	/// </summary>
	public bool DoClick()
	{
		if (!gameObject.activeInHierarchy || !IsVisible) return false;
		SendMouseEvent("OnMouseDown");
		SendMouseEvent("OnMouseUp");
		SendMouseEvent("OnClick");
		return true;
	}

	/// <summary>
	/// A finger put down and held on this control, as the library's input manager delivers it: OnMouseDown now, then
	/// OnMouseHover each frame while held, until Release. False when the control cannot be tapped.
	/// </summary>
	public bool Press()
	{
		if (!gameObject.activeInHierarchy || !IsVisible) return false;
		SendMouseEvent("OnMouseDown");
		(GetComponent<dfPress>() ?? gameObject.AddComponent<dfPress>()).enabled = true;
		return true;
	}

	/// <summary>The held finger lifted: OnMouseUp, then OnClick, as a tap ends, while the control still shows.</summary>
	public void Release()
	{
		var press = GetComponent<dfPress>();
		if (press != null) { press.enabled = false; Destroy(press); }
		SendMouseEvent("OnMouseUp");
		if (gameObject.activeInHierarchy && IsVisible) SendMouseEvent("OnClick");
	}

	/// <summary>
	/// Delivers one mouse message ("OnClick", "OnMouseDown", "OnMouseUp", "OnMouseHover") as the library does:
	/// at this control and then each ancestor, the Click event (for clicks) and then every enabled component's
	/// method of that name taking (dfControl, dfMouseEventArgs), until a handler calls args.Use().
	/// </summary>
	public dfMouseEventArgs SendMouseEvent(string message)
	{
		var args = new dfMouseEventArgs(this) { Position = GetScreenRect().center };
		for (var c = this; c != null && !args.Used; c = c.Parent)
		{
			if (message == "OnClick" && c.ClickOverride != null && !c.ClickOverride(args)) break;
			if (message == "OnClick") c.Click?.Invoke(c, args);
			if (!args.Used) c.Signal(message, args);
		}
		return args;
	}

	static readonly Dictionary<(Type, string), MethodInfo> handlers = new Dictionary<(Type, string), MethodInfo>();
	static readonly Type[] handlerParams = { typeof(dfControl), typeof(dfMouseEventArgs) };

	void Signal(string message, dfMouseEventArgs args)
	{
		foreach (var b in GetComponents<MonoBehaviour>())
		{
			if (args.Used) return;
			if (b == null || !b.enabled) continue;
			var type = b.GetType();
			if (!handlers.TryGetValue((type, message), out var m))
			{
				for (var t = type; m == null && t != null; t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, handlerParams, null);
				handlers[(type, message)] = m;
			}
			if (m == null) continue;
			try { m.Invoke(b, new object[] { this, args }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, b); }
		}
	}

	#endregion

	/// <summary>What the text screen shows after the name and kind.</summary>
	protected internal virtual string Describe() { return ""; }
}

/// <summary>A press held on its control (dfControl.Press): the control gets OnMouseHover every frame.</summary>
public sealed class dfPress : MonoBehaviour
{
	void Update() { GetComponent<dfControl>()?.SendMouseEvent("OnMouseHover"); }
}
