/*
 * A debug row that shows the summed integer value of one or more bindable resources and queues
 * commands to change them. A resource is set through SetResource, either from a proto initializer,
 * a script setter or a parent row. SetResource subscribes to each binding's OnChange so the label
 * stays current. It also collects the distinct resource names that the plus and minus buttons send
 * in a "debug_modify_resources" command. Containers can expand to build child rows from the same
 * prefab, one per binding, and those rows inherit the owner id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Server;
using EVVONEX.Hammer;


public class DebugResourceWidget : MonoBehaviour, IScriptInspectable, IInitFromProtoControl
{
    #region BFScript

    private GetterSetter<IBindable[]> _Resource_GetterSetter;
    private GetterSetter<IBindable[]> Resource_GetterSetter
    {
        // Created lazily on first access; the setter casts incoming values to IBindable[] and
        // routes them through SetResource, so script writes get the same rebinding as code.
        get { return _Resource_GetterSetter ?? (_Resource_GetterSetter = new GetterSetter<IBindable[]>( () => Resource, v => Resource = v.CastToType<IBindable[]>(), "UX", true )); }
    }


    public object ScriptGet(object key_)
    {
        switch( key_?.ToString() )
        {
            case "resource": return Resource_GetterSetter;
            // Unknown or null keys throw, with "<null>" as the message for a null key;
            // ScriptTryGet is the non-throwing path.
            default: throw new ArgumentException( key_?.ToString() ?? "<null>" );
        }
    }


    public bool ScriptIsSet(object key_)
    {
        switch( key_?.ToString() )
        {
            case "resource": return true;
            default: return false;
        }
    }


    public bool ScriptTryGet(object key_, out object result_)
    {
        switch( key_?.ToString() )
        {
            case "resource":
                result_ = Resource_GetterSetter;
                return true;

            default:
                result_ = null;
                return false;
        }
    }

    #endregion BFScript


    // Public properties
    public IBindable[] Resource { get { return _resource; } set { SetResource( value ); } }


    // Public vars
    [Header( "Panels" )]
    public dfPanel RootPanel;
    public dfPanel PrimaryPanel;
    public BFScrollPanel ScrollPanel;

    [Header("Buttons")]
    public dfSprite SubAllButton;
    public dfSprite SubOneButton;
    public dfSprite AddOneButton;
    public dfSprite AddAllButton;
    public dfSprite DropdownButton;

    [Space(20f)]
    public dfLabel ValueLabel;
    public dfProgressBar ProgressBar;
    public DynamicSprite Icon;

    [Header( "Prefabs" )]
    public GameObject DebugResourceWidgetPrefab;


    // Private vars
    private DialogBase _dialog;
    /// <summary>
    /// Flipped by ToggleDropdown; SetResource forces it to true and toggles once, so every new
    /// resource starts collapsed.
    /// </summary>
    private bool _expanded;
    private bool _isContainer;
    private bool _subValuesLoaded;
    private IBindable[] _resource;
    private string[] _resourceNames;
    /// <summary>
    /// Step used by the "all" buttons; it comes from the proto's "debug_delta" param and defaults
    /// to 0.
    /// </summary>
    private int _delta;
    /// <summary>
    /// Null unless supplied; it is passed into the modify command and copied into child rows.
    /// </summary>
    private int? _ownerID;


    /// <summary>
    /// Throws if RootPanel or its dialog is missing, because OnClick depends on the dialog. A
    /// resource set before Start is applied again so the layout can use the panel sizes set here.
    /// </summary>
    private void Start()
    {
        if( RootPanel == null ) throw new InvalidOperationException( "RootPanel is null" );
        _dialog = GuiHelper.GetDialog( RootPanel );
        if( _dialog == null ) throw new InvalidOperationException( "_dialog is null" );

        if( RootPanel.Parent != null ) RootPanel.Width = RootPanel.Parent.Width;
        if( _resource != null ) SetResource( _resource );

        GuiHelper.SetVisible( (dfControl) ProgressBar, false );
    }


    private void Awake()
    {
        // Runs before any resource is set, so the label shows "???" until SetResource runs.
        UpdateValue();
    }


    void IInitFromProtoControl.InitFromProtoControl(ProtoControl protoControl_, IScriptInspectable context_)
    {
        var protoWidget = protoControl_ as ProtoWidget;
        if( protoWidget != null )
        {
            var init = protoWidget.GetInitializer( context_ );

            // "container" and "owner_id" are read before SetResource, so they take part in the
            // container check and the owner id there.
            _isContainer = init.Param<bool>("container", false);
            _ownerID = init.Param<int?>("owner_id", null);

            SetResource( init.Param<object>( "resource", null ) );

            int delta = init.Param<int>("delta", 0);
            if( delta != 0 ) SetDelta( delta );

            string icon = init.Param<string>( "icon", null );
            if( icon != null ) SetIcon( icon );

            string widgetName = init.Param<string>( "widget_name", null );
            string title = init.Param<string>( "tooltip_title", null );
            string description = init.Param<string>( "tooltip_desc", null );
            if( title != null )
            {
                SetTooltip( title, description );
                // The name is set only when a tooltip title exists; "widget_name" wins over the
                // title, and the result is lower-cased.
                SetName( (widgetName ?? title).ToLower() );
            }
        }
    }


    public void SetResource(object resource_, int? ownerID_ = null)
    {
        // Old bindings are unsubscribed first so they stop refreshing this row after it is
        // rebound.
        if( _resource != null )
        {
            foreach( var binding in _resource )
            {
                binding.OnChange -= UpdateValue;
            }
        }

        if( resource_ == null ) Destroy( gameObject );
        // A null ownerID_ keeps the current owner id, so a null argument never clears it.
        _ownerID = ownerID_ != null ? ownerID_ : _ownerID;

        var collection = resource_.CastOrDefault<ValueCollection>();
        if( collection != null )
        {
            _isContainer = true;

            // The collection's values become this row's bindings through a recursive call; the
            // proto fields applied afterwards override anything that call set.
            SetResource( collection.Keys.Select(k => collection.GetOrDefault(k)).ToList() );
            SetDelta( collection.Proto.Params.ScriptGetAs<int>("debug_delta", 0) );
            SetIcon( collection.Proto.Icon );
            SetTooltip( collection.Proto.Name.UCFirst() );
            SetName( collection.Proto.Name );
        }
        else if( resource_.TryCastAsArray( out _resource ) && _resource.Length > 0 )
        {
            // A single binding counts as a leaf unless the "container" param forced container
            // mode; two or more bindings always make a container.
            _isContainer = _isContainer || _resource.Length > 1;
            if( !_isContainer )
            {
                var first = _resource[0].ScriptGetAs<ProtoValue>("proto");
                if( first != null )
                {
                    SetDelta( first.Params.ScriptGetAs<int>("debug_delta", 0) );
                    SetIcon( first.Icon );
                    SetTooltip( (string) first.FriendlyName, (string) first.FriendlyDescription );
                    SetName( first.Name );
                }
            }
            foreach( var binding in _resource ) binding.OnChange += UpdateValue;

            UpdateValue();
            GuiHelper.SetActive( DropdownButton.Parent, _isContainer );
            // Containers leave 160 units of the parent width for the dropdown and buttons, leaves
            // 128; with a 400-wide parent that gives 240 or 272.
            if( ValueLabel != null && ValueLabel.Parent != null ) ValueLabel.Width = ValueLabel.Parent.Width - (_isContainer ? 160 : 128);
        }

        // Any previous child rows are dropped and _subValuesLoaded is reset, so the list is
        // rebuilt from the new resource on the next expand.
        ScrollPanel.Clear();
        _subValuesLoaded = false;
        GuiHelper.SetEnabled(ScrollPanel, false);
        _expanded = true;
        ToggleDropdown();

        // Duplicates are removed here, because nested collections can report the same name more
        // than once.
        _resourceNames = GetResourceNames( resource_ ).Distinct().ToArray();
    }


    private void SetIcon(string icon)
    {
        Icon.SetSprite( icon ?? "QuestionIcon" );
    }


    private void SetTooltip(string title, string description = null)
    {
        if( title == null && description == null )
        {
            var tip = Icon.GetComponent<ToolTip>();
            if( tip != null ) Destroy( tip );

            return;
        }

        if( description == null )
        {
            // The delta is appended in red, so SetDelta must run before SetTooltip for the tooltip
            // to show the current value.
            description = string.Format( "[color bf_red]Delta: {0}[/color]", _delta );
        }
        else
        {
            description = string.Format( "{0}\n[color bf_red]Delta: {1}[/color]", description, _delta );
        }

        Icon.AddTooltip( title, description, ToolTip.Align.Right );
    }


    private void SetDelta(int delta)
    {
        _delta = delta;
    }


    private void SetName(string name)
    {
        gameObject.name = string.Format( "debug_{0}_widget", name ?? "resource" );
    }


    private void SetSubResources()
    {
        // Child rows are built at most once per resource; SetResource clears the flag so a rebind
        // rebuilds them.
        if( _subValuesLoaded || _resource == null || ScrollPanel == null || DebugResourceWidgetPrefab == null ) return;

        // Null bindings are skipped, and each child row gets one binding plus this row's owner id.
        ScrollPanel.Init( DebugResourceWidgetPrefab, _resource.Where(b => b != null).ToList(), (item, value) =>
        {
            item.GetComponent<DebugResourceWidget>().SetResource( value, _ownerID );
        } );

        _subValuesLoaded = true;
    }


    private void UpdateValue()
    {
        if( _resource != null )
        {
            // Each binding is read as an int, defaulting to 0, and then summed; bindings of 3 and
            // 4 in a container show "7 (total)".
            GuiHelper.SetText(ValueLabel, string.Format( !_isContainer ? "{0}" : "{0} (total)", HelperExtensions.Sum( _resource, v => (object) v.CastOrDefault<int>( 0 ) ) ) );
        }
        else
        {
            GuiHelper.SetText(ValueLabel, "???");
        }
    }


    private void ToggleDropdown()
    {
        if( RootPanel == null ) return;

        var primaryHeight = PrimaryPanel != null ? PrimaryPanel.Height : 50f;
        if( _expanded )
        {
            // Collapsing shrinks the row to just the primary panel height, 50 when PrimaryPanel is
            // unset.
            RootPanel.Height = primaryHeight;
        }
        else
        {
            if( !_subValuesLoaded ) SetSubResources();
            // Expanding makes room for up to five child rows: with 8 bindings and a 50 height, 50
            // × (1 + 5) = 300.
            if( _resource != null && _resource.Length > 0 ) RootPanel.Height = primaryHeight * (1 + Math.Min(5, _resource.Length) );
        }
        _expanded = !_expanded;

        GuiHelper.SetEnabled(ScrollPanel, _expanded);

        DropdownButton.Flip = _expanded ? dfSpriteFlip.FlipVertical : dfSpriteFlip.None;
    }


    /// <summary>
    /// Walks the bindings recursively, so collection members add their own names and every other
    /// binding adds its proto's name; callers can pass names_ to build one list.
    /// </summary>
    private List<string> GetResourceNames(object resource_, List<string> names_ = null)
    {
        names_ = names_ ?? new List<string>();

        IBindable[] bindings;
        if( resource_.TryCastAsArray( out bindings ) )
        {
            foreach( var binding in bindings )
            {
                var collection = binding.CastOrDefault<ValueCollection>();
                if( collection != null )
                {
                    GetResourceNames(collection.AllValues.Values.ToList(), names_);
                }
                else
                {
                    var proto = binding.ScriptGetAs<ProtoValue>("proto");
                    if( proto != null ) names_.Add( proto.Name );
                }
            }
        }

        return names_;
    }


    private void ModifyResource(int amount)
    {
        // Only the command is queued here; the label updates later through the bindings' OnChange
        // events.
        Hammer.UX.QueueUserCommand(new NamedCommand("debug_modify_resources", "resources", _resourceNames, "amount", amount, "owner_id", _ownerID ) );
    }


    // dfGUI Events
    public void OnClick(dfControl control, dfMouseEventArgs args)
    {
        if( _dialog == null ) throw new InvalidOperationException( "_dialog is null" );
        // Clicks are ignored while the dialog blocks input.
        if( !_dialog.InputEnabled || args.Source == null ) return;

        if( args.Source == SubAllButton )
        {
            // The "all" buttons move the resource by the debug delta; with the default delta of 0
            // they queue an amount of 0.
            ModifyResource( -_delta );
        }
        else if( args.Source == SubOneButton )
        {
            ModifyResource( -1 );
        }
        else if( args.Source == AddOneButton )
        {
            ModifyResource( 1 );
        }
        else if( args.Source == AddAllButton )
        {
            ModifyResource( _delta );
        }
        else if( args.Source == DropdownButton )
        {
            ToggleDropdown();
        }
    }


    private void OnDestroy()
    {
        // Handlers are removed so the bindings stop referencing a destroyed row.
        if( _resource != null && _resource.Length > 0 )
        {
            foreach( var binding in _resource )
            {
                binding.OnChange -= UpdateValue;
            }
        }
        _resource = null;
    }
}
