/*
 * Wraps a dfProgressBar so scripts can read and write its range, value, fill fraction and color
 * through exposed values looked up by string key. Unlike the label inspector, this class builds
 * every exposed value once, in the constructor after the cast, and holds them in public fields.
 * Script lookups map keys to those fields through Own and pass them to the base class's script
 * methods.
 */
using UnityEngine;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using BF.NGUI;

public class DFProgressBarInspector : DFControlInspector, IScriptInspectable
{
    public DFProgressBarInspector( object obj_ )
        : base( obj_ )
    {
        _bar = ( dfProgressBar ) obj_;

        MinValue = this.Expose( () => _bar.MinValue, f => _bar.MinValue = f );
        MaxValue = this.Expose( () => _bar.MaxValue, f => _bar.MaxValue = f );
        Value = this.Expose( () => _bar.Value, f => GuiHelper.SetValue( _bar, f ) );
        Color = ExposeColor( () => _bar.ProgressColor, c => _bar.ProgressColor = c );
        // Percent is exposed over the computed _percent property, so it stays consistent with
        // Value, MinValue and MaxValue instead of holding its own state.
        Percent = this.Expose( () => _percent, f => _percent = f );
    }

    public IValue<float> MinValue;
    public IValue<float> MaxValue;
    public IValue<float> Value;
    public IValue<float> Percent;
    public IValue<Color32> Color;

    private float _percent
    {
        get
        {
            // Gives the value's position within the range as a fraction: with min 0, max 200 and
            // value 50, it returns 0.25. Setting 0.5 stores 100 through the same
            // GuiHelper.SetValue path that the Value setter uses.
            return ( _bar.Value - _bar.MinValue ) / ( _bar.MaxValue - _bar.MinValue );
        }
        set
        {
            GuiHelper.SetValue( _bar, _bar.MinValue + value * ( _bar.MaxValue - _bar.MinValue ) );
        }
    }

    [DefaultParams( null )]
    [ScriptMethod( "world_pos" )]
    FVector3 WorldPosition( Camera camera_ )
    {
        if ( camera_ == null )
            camera_ = BFUIManager.Instance.defaultCamera;

        // Same construction as the label's: a point on the camera's forward axis at the
        // camera-to-bar distance.
        Vector3 position = new Ray( camera_.transform.position, ( Screen.height >> 1 ) * camera_.transform.forward ).GetPoint(
            Vector3.Distance( camera_.transform.position, _bar.transform.position ) );

        return position.ToFVector3();
    }

    // The bar's own keys (its members' names in the keys' form); any other key is the control's.
    private System.Func<object> Own( object key_ )
    {
        switch ( key_ != null ? key_.ToString() : null )
        {
            case "color": return () => Color;
            case "max_value": return () => MaxValue;
            case "min_value": return () => MinValue;
            case "percent": return () => Percent;
            case "value": return () => Value;
        }
        return null;
    }

    public new object ScriptGet( object key_ ) { return ScriptGet( Own( key_ ), key_ ); }

    public new bool ScriptIsSet( object key_ ) { return ScriptIsSet( Own( key_ ), key_ ); }

    public new bool ScriptTryGet( object key_, out object result_ ) { return ScriptTryGet( Own( key_ ), key_, out result_ ); }

    public static IScriptInspectable Create( object object_ )
    {
        return CreateInspector<DFProgressBarInspector>( object_, o => new DFProgressBarInspector( o ) );
    }

    private dfProgressBar _bar;
}
