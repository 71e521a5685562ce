/*
 * Shows a long data list in a scrollable panel while keeping only enough child controls to fill
 * the visible area plus ShiftPadding. Init stores either an item prefab or a proto control and
 * builds the item initializer; CreateControls then adds items at the end until the last one leaves
 * the view. Each scroll runs ConditionallyShift, which either rebinds one row or column of
 * controls at the far end to the next data items and corrects ScrollPosition by that row's span,
 * or instantiates new items. The shown window starts at _dataIndex, and _shifting stops nested
 * shifting and arranging while controls move. Script keys expose data and scroll state, and every
 * other key goes to a DFControlInspector.
 */
#region HELPER<><><><><><><><>
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL;
using ProtoData = EVVONEX.PELMEVEL.ProtoData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
#endregion

[Serializable]
[dfCategory("Basic Controls")]
[dfTooltip("Implements a scrollable control container")]
[dfHelp("http://www.daikonforge.com/docs/df-gui/classdf_scroll_panel.html")]
[ExecuteInEditMode]
[AddComponentMenu("Daikon Forge/User Interface/Containers/Scrollable Panel (Smart)")]
public class BFScrollPanel : dfScrollPanel, IScriptInspectable
{
    #region GENERAL<><><><><><><><>
    /// <summary>
    /// Created lazily by Data_GetterSetter and handed to scripts for the "data" key.
    /// </summary>
    private GetterSetter<IList> _Data_GetterSetter;


    public BFScrollPanel()
    {
        // Hidden items, used for indices outside the data, still take part in layout.
        layoutInactiveControls = true;

        // A resize forces a full arrange, even during a shift, and then fills any new space with
        // items.
        SizeChanged += (dfControl c, Vector2 s) =>
        {
            AutoArrange(true);
            CreateControls();
        };
    }


    /// <summary>
    /// Answers the panel's own script keys and passes every other key, null included, to the lazily
    /// built control inspector.
    /// </summary>
    public object ScriptGet(object key_)
    {
        switch (key_?.ToString())
        {
            case "data":
                return Data_GetterSetter;
            case "data_index":
                return _dataIndex;
            case "scroll_dir":
                return _scrollDir;
            case "scroll_pos":
                return _scrollPos;
            case "shift_count":
                return _shiftCount;
        }

        return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
    }

    public bool ScriptIsSet(object key_)
    {
        switch (key_?.ToString())
        {
            case "data":
                return true;
            case "data_index":
                return true;
            case "scroll_dir":
                return true;
            case "scroll_pos":
                return true;
            case "shift_count":
                return true;
        }

        return
            ScriptDefault != null &&
            ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
    }

    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_?.ToString())
        {
            case "data":
                result_ = Data_GetterSetter;
                return true;
            case "data_index":
                result_ = _dataIndex;
                return true;
            case "scroll_dir":
                result_ = _scrollDir;
                return true;
            case "scroll_pos":
                result_ = _scrollPos;
                return true;
            case "shift_count":
                result_ = _shiftCount;
                return true;
        }

        // Unknown keys go to the control inspector; the null branch leaves result_ null and
        // returns false.
        var inspectable = ScriptDefault.AsScriptInspectable();
        if (inspectable != null)
            return inspectable.ScriptTryGet(key_, out result_);

        result_ = null;
        return false;
    }

	private GetterSetter<IList> Data_GetterSetter
	{
		get
		{
			// Built once; its setter goes through the Data property, so a script assignment also
			// fills or refreshes the controls.
			return _Data_GetterSetter ?? (_Data_GetterSetter = 
                new GetterSetter<IList>(
                    () => Data,
                    (IList v) => { Data = v.CastToType<IList>() ; },
                    "UX", 
                    true));

		}
	}
	
    #region SCRIPT>><><><><><><><>
    public IList Data
    {
        get { return _data; }
        set
        {
            // Without controls the view is filled from the start; otherwise the existing controls
            // are rebound to the new list at the current _dataIndex, which Refresh clamps.
            _data = value;
            if (this.Controls.Count == 0)
            {
                CreateControls();
            }
            else
            {
                Refresh();
            }
        }
    }
    #endregion

    #endregion

    #region SHIFTING<><><><><><><><>

    /// <summary>
    /// When true, scrolling rebinds controls that left the view instead of instantiating more; when
    /// false the panel only grows.
    /// </summary>
    public bool ReuseControls = true;

    /// <summary>
    /// Margin that InView uses together with the clip rect when deciding whether an item counts as
    /// visible.
    /// </summary>
    [SerializeField]
    private RectOffset _shiftPadding = new RectOffset();
    public RectOffset ShiftPadding
    {
        get
        {
            // Replaces a null value left by serialization with an empty offset.
            return
                (_shiftPadding = _shiftPadding ?? new RectOffset());
        }
        set
        {
            // Only a changed, constrained value triggers a Reset, and only when AutoReset or
            // AutoLayout is on.
            value = value.ConstrainPadding();
            if (!object.Equals(value, _shiftPadding))
            {
                _shiftPadding = value;
                if (AutoReset || AutoLayout)
                {
                    Reset();
                }
            }
        }
    }

    /// <summary>
    /// Raised after the init callback for each control bound to an in-range data item; null
    /// handlers are ignored.
    /// </summary>
    public event Action<GameObject, object> OnInitItem
    {
        add { if (value != null) _onInitItem += value; }
        remove { if (value != null) _onInitItem -= value; }
    }

    GameObject _itemPrefab;
    ProtoData.ProtoControl _itemControl;
    Action<dfControl, int> _initControl;
    IList _data;
    /// <summary>
    /// Data index bound to the first control; control i shows item _dataIndex + i.
    /// </summary>
    int _dataIndex;
    /// <summary>
    /// Panel-local rectangle from the origin to Size, set by CreateControls and tested by InView.
    /// </summary>
    Rect _clipRect;
    enum ScrollDirection { Forward, Backward }
    /// <summary>
    /// Number of controls in one row or column of a wrap layout, recomputed by AutoArrange; 1
    /// without wrapping.
    /// </summary>
    int _shiftCount = 1;
    Action<GameObject, object> _onInitItem;
    object _scriptDefault;
    /// <summary>
    /// Set while controls are moved or destroyed so that scroll and layout callbacks do not start
    /// another shift.
    /// </summary>
    bool _shifting;
    ScrollDirection _scrollDir;
    /// <summary>
    /// Scroll position seen at the end of the last ConditionallyShift, used to tell the scroll
    /// direction.
    /// </summary>
    Vector2 _scrollPos;
    #endregion

    #region LAYOUT<><><><><><><><>
    /// <summary>
    /// Triggers the sorting of Controls
    /// </summary>
    public override void RebuildControlOrder()
    {
        // Sorting alone decides the order; the item initializer sets each control's zindex to its
        // data index.
        controls.Sort();
    }

    protected override void OnScrollPositionChanged()
    {
        // Skipped while shifting, because ConditionallyShift itself changes ScrollPosition and
        // would otherwise recurse.
        if (!_shifting)
        {
            ConditionallyShift();
        }
        base.OnScrollPositionChanged();
    }

    protected override void AutoArrange()
    {
        // The base layout pass is ignored during a shift; only the forced overload runs then.
        AutoArrange(false);
    }

    void AutoArrange(bool force_)
    {
        if (force_ || !_shifting)
        {
            base.AutoArrange();
            // Counts the leading controls that share the first control's x (vertical flow) or y
            // (horizontal flow), stopping at the first that differs. Example: a vertical wrap
            // layout with x positions 0, 0, 0, 50 gives _shiftCount 3.
            this._shiftCount = 1;
            if (this.wrapLayout && this.Controls.Count > 1)
            {
                var p = this.Controls[0];
                for (int i = 1; i < this.Controls.Count; i++)
                {
                    var c = controls[i];
                    bool same = this.flowDirection == LayoutDirection.Vertical ?
                        c.RelativePosition.x == p.RelativePosition.x :
                        c.RelativePosition.y == p.RelativePosition.y;
                    if (same)
                        _shiftCount++;
                    else
                        break;
                }
            }
        }
    }
    #endregion

    #region INIT<><><><><><><><>
    /// <summary>
    /// Returns the primary scripting data instance
    /// </summary>
    private object ScriptDefault
    {
        get
        {
            // Created once and kept; it serves every script key the panel does not handle.
            return _scriptDefault =
                _scriptDefault ??
                new DFControlInspector(this);
        }
    }

    /// <summary>
    /// Initialize with array-like data.
    /// </summary>
    public void Init<TData>(GameObject itemPrefab_, List<TData> data_, Action<GameObject, TData> init_)
    {
        if (itemPrefab_ == null)
            throw new System.ArgumentNullException("itemPrefab_");

        // Clear drops the old data, initializer and child controls before the new item source is
        // stored.
        this.Clear();
        this._itemPrefab = itemPrefab_;
        InitDefault(data_, init_);
    }

    /// <summary>
    /// Initialize with array-like data.
    /// </summary>
    public void Init<TData>(ProtoData.ProtoControl itemControl_, List<TData> data_, Action<GameObject, TData> init_)
    {
        if (itemControl_ == null)
            throw new System.ArgumentNullException("itemControl_");

        this.Clear();
        this._itemControl = itemControl_;
        InitDefault(data_, init_);
    }

    private void InitDefault<TData>(List<TData> data_, Action<GameObject, TData> init_)
    {
        if (data_ == null)
            throw new ArgumentNullException("data_");

        if (init_ == null)
            throw new ArgumentNullException("init_");

        // The list is kept by reference and read on each bind, so later changes to it show after a
        // Refresh.
        _data = data_;
        _dataIndex = 0;

        // Binds a control to a data index: sets zindex to that index, parents it to the panel,
        // then shows and initializes it when the index lies inside the data, or hides it
        // otherwise.
        _initControl = (control, dataIndex) =>
        {
            control.zindex = dataIndex;

            if (control.Parent != this)
            {
                AddControl(control);
            }

            if (dataIndex >= 0 && dataIndex < _data.Count)
            {
                control.SetVisible(true);
                // Items are cast to TData, so a list later assigned through Data must hold that
                // type or the cast throws.
                var data = (TData)_data[dataIndex];

                init_(control.gameObject, data);
                _onInitItem.SafeInvoke(control.gameObject, data);
            }
            else
            {
                control.SetVisible(false);
            }
        };

        CreateControls();
    }

    /// <summary>
    /// Fills the view: items are added at the end while data remains and the last one is inside the panel.
    /// </summary>
    protected override void CreateControls()
    {
        // The loop keeps adding while the last control still intersects the padded view, so it
        // ends at the first control found outside the view or at the last data item.
        _clipRect = new Rect(Vector2.zero, Size);
        while (_data != null && _dataIndex + Controls.Count < _data.Count && (Controls.Count == 0 || InView(Controls.Last())))
            AddItemToEnd();
    }

    private dfControl AddItemToEnd(int count_ = 1)
    {
        // New items take the dialog's UX context when one exists, otherwise a fresh context built
        // from the global UX context.
        var dialog = GuiHelper.GetDialog(this);
        dfControl item = null;
        for (int i = 0; i < count_; i++)
        {
            // Each new control is bound to the data index right after the current last one.
            int count = Controls.Count;
            if (_itemControl != null)
            {
                // The created control is handed back through the callback, which sets item.
                _itemControl.Instantiate(
                    this,
                    dialog != null && dialog.UXDialog != null ? dialog.UXDialog.Context : new Context(EVVONEX.Hammer.Hammer.UX.Context),
                    (control) => { item = control; });
            }
            else
            {
                item = GameObject.Instantiate(_itemPrefab).GetComponent<dfControl>();
            }
            item.SetActive(true);
            _initControl(item, _dataIndex + count);
        }
        return item;
    }

    private dfControl AddItemToBeginning(int count_ = 1)
    {
        var dialog = GuiHelper.GetDialog(this);
        dfControl item = null;
        for (int i = 0; i < count_; i++)
        {
            if (_itemControl != null)
            {
                _itemControl.Instantiate(
                    this, 
                    dialog != null && dialog.UXDialog != null ? dialog.UXDialog.Context : new Context(EVVONEX.Hammer.Hammer.UX.Context),
                    (control) => { item = control; });
            }
            else
            {
                item = GameObject.Instantiate(_itemPrefab).GetComponent<dfControl>();
            }
            item.SetActive(true);
            // Each added item moves the window start down by one and binds to that new index.
            _initControl(item, --_dataIndex);
        }

        // Adjust ScrollPosition to counter the negative offset.
        bool shifting = this._shifting;
        this._shifting = true;
        // Moves the scroll position by the distance from the first control to the control at index
        // count_, with _shifting held so this change starts no further shift; the earlier flag
        // value is restored afterwards.
        this.ScrollPosition +=
            Controls.Count > count_ ?
            CalculateControlRect(Controls[count_]).min - CalculateControlRect(Controls.First()).min :
            Vector2.zero;
        this._shifting = shifting;

        return item;
    }

    public void Refresh(int index_)
    {
        // Indices not currently bound to a control are ignored.
        if (index_ >= _dataIndex && index_ < _dataIndex + Controls.Count)
        {
            _initControl(Controls[index_ - _dataIndex], index_);
        }
    }

    public void Refresh()
    {
        if (_data != null && Controls.Count > 0)
        {
            // Caps the window start at the last start that still fills every control, rounded up
            // to a whole number of rows. Example: 11 items, 4 controls and _shiftCount 3 give 7,
            // rounded to 9.
            int max = Math.Max(0, _data.Count - Controls.Count);
            max = (max + _shiftCount - 1) / _shiftCount * _shiftCount;
            _dataIndex = Math.Min(_dataIndex, max);

            // Controls past the data count rounded up to full rows are destroyed. Example: 5 items
            // with _shiftCount 3 keep at most 6 controls.
            int fill = (_data.Count + _shiftCount - 1) / _shiftCount * _shiftCount;
            if (fill < Controls.Count)
            {
                bool shifting = this._shifting;
                this._shifting = true;
                this.DestroyAllChildren(fill);
                this._shifting = shifting;
            }
            AutoArrange(true);
            CreateControls();


            // Every remaining control is rebound, which hides those past the end of the data.
            for (int i = 0; i < Controls.Count; i++)
            {
                _initControl(Controls[i], _dataIndex + i);
            }
        }
    }

    public void Clear()
    {
        _data = null;
        _initControl = null;
        // The flag is held during destruction so removing children starts no shift.
        _shifting = true;
        DestroyAllChildren(0);
        _shifting = false;
        _dataIndex = 0;
        base.Reset();
    }
    #endregion

    #region SHIFT LOGIC<><><><><><><><>

    private bool InView(dfControl control_)
    {
        return InView(CalculateControlRect(control_));
    }

    private bool InView(Rect rect_)
    {
        return rect_.Intersects(_clipRect, ShiftPadding);
    }

    private bool AtEnd
    {
        // Reads _data.Count, so callers check _data for null first.
        get { return _dataIndex + Controls.Count >= _data.Count; }
    }

    private bool AtStart
    {
        get { return _dataIndex <= 0; }
    }

    private void ConditionallyShift()
    {
        // Nothing happens without controls or data, during a shift or disposal, or when the scroll
        // position is unchanged since the last call.
        if (Controls.Count == 0 || _shifting || this.isDisposing || _scrollPos == ScrollPosition || _data == null)
        {
            return;
        }

        // Both axes are summed and the sign picks the direction; a zero sum keeps the previous
        // direction. Example: moving from (0,40) to (0,70) gives +30, Forward.
        var diff = (ScrollPosition.x - _scrollPos.x) + (ScrollPosition.y - _scrollPos.y);

        var dir = _scrollDir =
            diff > 0 ? ScrollDirection.Forward : 
            diff < 0 ? ScrollDirection.Backward :
            _scrollDir;

        Vector2 delta = Vector2.zero;

        if (dir == ScrollDirection.Forward)
        {
            // More data exists past the window and the last control is in view.
            if (!AtEnd && InView(Controls.Last()))
            {
                // The first row is reused only once it is out of view; otherwise new items are
                // added instead.
                if (ReuseControls && !InView(Controls.First()))
                {
                    // Shift controls left to right
                    _shifting = true;
                    SuspendLayout();

                    // delta is minus one row's span, from the first control to the first control
                    // of the next row; applied after the reused controls move to the end, it keeps
                    // the visible items in place.
                    delta = CalculateControlRect(Controls.First()).min - CalculateControlRect(Controls[_shiftCount]).min;
                    for (int i = 0; i < _shiftCount; i++)
                    {
                        // The first _shiftCount controls take the items right after the window's
                        // last one.
                        _initControl(Controls[i], _dataIndex + Controls.Count + i);
                    }
                    _dataIndex += _shiftCount;
                }
                else
                {
                    for (int i = 0; i < _shiftCount; i++)
                        AddItemToEnd();
                }
            }
        }
        else
        {
            if (!AtStart && InView(Controls.First()))
            {
                if (ReuseControls && !InView(Controls.Last()))
                {
                    // Shift controls right to left
                    _shifting = true;
                    SuspendLayout();

                    // delta is the positive span from the end of the row before the last row to
                    // the end of the last control; each rebind below then subtracts any change in
                    // the rebound control's size.
                    delta = CalculateControlRect(Controls.Last()).max - CalculateControlRect(Controls[Controls.Count - _shiftCount - 1]).max;
                    for (int i = 0; i < _shiftCount; i++)
                    {
                        // The last _shiftCount controls take the items right before the window's
                        // first, the last control getting _dataIndex - 1.
                        var control = Controls[Controls.Count - i - 1];
                        // Adjusts for size changes after replacing.
                        var rectBefore = CalculateControlRect(control);
                        _initControl(control, _dataIndex - i - 1);
                        var rectAfter = CalculateControlRect(control);
                        var rectSizeDiff = rectBefore.size - rectAfter.size;
                        delta -= rectSizeDiff;
                    }

                    _dataIndex -= _shiftCount;
                }
                else
                {
                    for (int i = 0; i < _shiftCount; i++)
                        AddItemToBeginning();
                }
            }
        }

        // Only the reuse branches set _shifting: after re-sorting, the scroll correction is
        // applied, layout resumed and redrawn, and a normal arrange runs once the flag is cleared.
        if (_shifting)
        {
            controls.Sort();
            ScrollPosition += delta;
            ResumeLayout();
            Invalidate();
            _shifting = false;
            AutoArrange();
        }

        // Recorded even when nothing shifted, so the next call measures only new movement.
        _scrollPos = ScrollPosition;
    }
    #endregion

    #region SCROLL LOGIC<><><><><><><><>

    public void ScrollToBeginning()
    {
        // The window is reset and rebound only when it does not already start at item 0.
        if (_dataIndex > 0)
        {
            _dataIndex = 0;
            Refresh();
        }

        ScrollPosition = Vector2.zero;
    }

    public bool IsAtEnd()
    {
        // True with no data, or when the window reaches the end of the data and the last control
        // intersects the padded view; && binds before ||.
        return
            _data == null ||
            _dataIndex + Controls.Count >= _data.Count &&
            CalculateControlRect(Controls.Last()).Intersects(_clipRect, ShiftPadding);
    }

    public bool IsAtBeginning()
    {
        return _data == null || _dataIndex == 0;
    }

    public void OffsetDataIndex(int amount_)
    {
        // Clamps to 0 through Count, which allows a start past the last full window; no control is
        // rebound here.
        _dataIndex += amount_;
        _dataIndex = Mathf.Clamp(_dataIndex, 0, _data != null ? _data.Count : 0);
    }

	public void ScrollToEnd()
	{
		// Filling first makes Controls.Count reflect how many items the view holds.
		CreateControls();

		if (_data != null && _dataIndex < _data.Count - Controls.Count)
		{
            // Pre-shift
            _dataIndex = _data.Count - Controls.Count;
			Refresh();
			// Scrolls to the combined child size minus the panel size, used here as the end of
			// content.
			ScrollPosition = CalculateChildrenSize() - Size;
		}
	}

    /// <summary>
    /// Calculates combined size of the first count_ children (all when -1).
    /// </summary>
    Vector2 CalculateChildrenSize(int count_ = -1)
    {
        // Accumulate total size
        var size = Vector2.zero;
        // Adds both width and height of each child. Example: three children of 100x20 give
        // (300,60).
        if (Controls.Count > 0)
        {
            if (count_ == -1)
            {
                count_ = Controls.Count;
            }
            size = Controls[0].Size;

            for (int i = 1; i < count_; i++)
            {
                size += Controls[i].Size;
            }
        }
        return size;
    }

    public override void ScrollToTop()
    {
        ScrollToBeginning();
    }

    public override void ScrollToLeft()
    {
        ScrollToBeginning();
    }

    public override void ScrollToBottom()
    {
        ScrollToEnd();
    }

    public override void ScrollToRight()
    {
        ScrollToEnd();
    }

    public void CenterOn<TData>(TData data_)
    {
        if (_data == null)
            throw new System.InvalidOperationException("_data == null");

        // IndexOf yields -1 for a missing item, which CenterOnIndex turns into a scroll to the
        // beginning.
        CenterOnIndex(_data.IndexOf(data_));
    }

    public void CenterOnIndex(int index_)
    {
        if (_data == null)
            throw new System.InvalidOperationException("_data == null");

        if (index_ < 0)
        {
            ScrollToBeginning();
            return;
        }

        CreateControls();

        // When every item already has a control, the window does not need to move.
        if (Controls.Count >= _data.Count)
        {
            return;
        }

        // Special case for last item
        if (index_ == _data.Count - 1 || !CircularModeHorizontal && index_ > _data.Count - Controls.Count / 2)
        {
            ScrollToEnd();
            return;
        }

        int dataIndex = _dataIndex;

        // Controls.Count minus the out-of-view count is the in-view count, so the window starts
        // half of that before index_, clamped to the last full window. Example: index 40 with 6 of
        // 8 controls in view starts at 37.
        _dataIndex = Mathf.Clamp(
            index_ - (Controls.Count - CountOutOfViewControls()) / 2, 
            0, 
            _data.Count - Controls.Count);

        if (dataIndex != _dataIndex)
        {
            Refresh();
        }

        // Can only lower ScrollPosition, capping it at the end of content.
        ScrollPosition = Vector2.Min(ScrollPosition, CalculateChildrenSize() - Size);
	}

    /// <summary>
    /// Counts controls that InView reports as visible; CountOutOfViewControls counts the rest.
    /// </summary>
    int CountInViewControls()
    {
        var count = 0;
        for (int i = 0; i < controls.Count; i++)
        {
            if (InView(controls[i]))
                count++;
        }
        return count;
    }
    int CountOutOfViewControls()
    {
        var count = 0;
        for (int i = 0; i < controls.Count; i++)
        {
            if (!InView(controls[i]))
                count++;
        }
        return count;
    }

	#endregion

    public void ChangeDataSource(IList dataSource_)
    {
        // Unlike Data, this keeps the window where it can and jumps to the end only when the old
        // start lies past the new last full window.
        _data = dataSource_;

        // A null source gives max 0, and Refresh then does nothing.
        int max = _data != null ? _data.Count - Controls.Count : 0;
        if (_dataIndex > max)
        {
            _dataIndex = Math.Max(0, max);
            Refresh();
            if (_data != null)
            {
                ScrollPosition = CalculateChildrenSize() - Size;
            }
        }
        else
        {
            Refresh();
        }
    }

    public override void Reset()
    {
        // The base reset runs with shifting suppressed, then the controls are rebound to the
        // current data.
        _shifting = true;
        base.Reset();
        _shifting = false;
        Refresh();
    }
}
