/*
 * Wraps a dfLabel so scripts can read and write its text styling through exposed values and string
 * keys. The constructor casts the wrapped object to dfLabel once. Each styling property then
 * builds its exposed value on first read and caches it in a matching field. Script lookups go
 * through Own, which turns a key such as "font_size" into a deferred getter for one of these
 * properties and hands it, with the key, to the base class's script methods. WorldPosition gives
 * scripts a point along the camera's view axis at the label's distance.
 */
using UnityEngine;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using BF.NGUI;

public class DFLabelInspector : DFControlInspector, IScriptInspectable
{
    public DFLabelInspector( object obj_ )
        : base( obj_ )
    {
        // A non-null object that is not a dfLabel makes this cast throw.
        _label = ( dfLabel ) obj_;
    }

    [DefaultParams( null )]
    [ScriptMethod( "world_pos" )]
    FVector3 WorldPosition( Camera camera_ )
    {
        // A null camera falls back to the UI manager's default camera.
        if ( camera_ == null )
            camera_ = BFUIManager.Instance.defaultCamera;

        // The result lies on the camera's forward axis, not at the label: it is placed along that
        // axis at the camera-to-label distance. With the camera at the origin facing +z and the
        // label at (3, 0, 4), the distance is 5 and the result is (0, 0, 5).
        Vector3 position = new Ray( camera_.transform.position, ( Screen.height >> 1 ) * camera_.transform.forward ).GetPoint(
            Vector3.Distance( camera_.transform.position, _label.transform.position ) );

        return position.ToFVector3();
    }

    #region DFLabel

    /// <summary>
    /// Text scale's value
    /// </summary>
    public IValue<float> TextScale
    {
        get
        {
            // Each styling property follows this pattern: the null-coalescing assignment builds
            // the getter/setter pair on the first read and returns the same cached instance on
            // every later read.
            return _textScale ?? ( _textScale = this.Expose( () => _label.TextScale, f => _label.TextScale = f ) );
        }
    }

    /// <summary>
    /// Text line space's value
    /// </summary>
    public IValue<float> LineSpacing
    {
        get
        {
            return _lineSpacing ?? ( _lineSpacing = this.Expose( () => _label.LineSpacing, i => _label.LineSpacing = i ) );
        }
    }

    /// <summary>
    /// Show gradient
    /// </summary>
    public IValue<bool> Gradient
    {
        get
        {
            return _gradient ?? ( _gradient = this.Expose( () => _label.ShowGradient, b => _label.ShowGradient = b ) );
        }
    }

    /// <summary>
    /// Show outline
    /// </summary>
    public IValue<bool> Outline
    {
        get
        {
            return _outline ?? ( _outline = this.Expose( () => _label.Outline, b => _label.Outline = b ) );
        }
    }

    /// <summary>
    /// Show shadow
    /// </summary>
    public IValue<bool> Shadow
    {
        get
        {
            return _shadow ?? ( _shadow = this.Expose( () => _label.Shadow, b => _label.Shadow = b ) );
        }
    }

    /// <summary>
    /// Size of char space
    /// </summary>
    public IValue<int> CharSpacing
    {
        get
        {
            return _charSpacing ?? ( _charSpacing = this.Expose( () => _label.CharacterSpacing, i => _label.CharacterSpacing = i ) );
        }
    }

    /// <summary>
    /// Size of outline
    /// </summary>
    public IValue<int> OutlineSize
    {
        get
        {
            return _outlineSize ?? ( _outlineSize = this.Expose( () => _label.OutlineSize, i => _label.OutlineSize = i ) );
        }
    }

    ///<summary>
    /// Font size of this label( not its scale )
    ///</summary>
    public IValue<int> FontSize
    {
        get
        {
            // Font size is derived, not stored. Reading gives the font's base size times the
            // scale, rounded up. Writing sets the scale so that the base size maps to the
            // requested size. With a base size of 16 and a scale of 1.1, reading gives 17.6,
            // rounded up to 18; writing 24 sets the scale to 1.5.
            return _fontSize ?? ( _fontSize = this.Expose( () => Mathf.CeilToInt( _label.Font.FontSize * _label.TextScale ), i => _label.TextScale = i / ( float ) _label.Font.FontSize ) );
        }
    }

    /// <summary>
    /// Color of text
    /// </summary>
    new public IValue<Color32> Color
    {
        get
        {
            // The third argument attaches a handler to the label's ColorChanged event, and writes
            // go through GuiHelper.SetColor rather than the label property. The other colors pass
            // only a getter and a setter.
            return _color ?? ( _color = ExposeColor( () => _label.Color, c => GuiHelper.SetColor( _label, c ), b => _label.ColorChanged += b ) );
        }
    }

    /// <summary>
    /// Color of background
    /// </summary>
    public IValue<Color32> BGColor
    {
        get
        {
            return _bgColor ?? ( _bgColor = ExposeColor( () => _label.BackgroundColor, c => _label.BackgroundColor = c ) );
        }
    }

    /// <summary>
    /// Color of text bottom
    /// </summary>
    public IValue<Color32> BottomColor
    {
        get
        {
            return _bottomColor ?? ( _bottomColor = ExposeColor( () => _label.BottomColor, c => _label.BottomColor = c ) );
        }
    }

    /// <summary>
    /// Color of outline
    /// </summary>
    public IValue<Color32> OutLineColor
    {
        get
        {
            return _outlineColor ?? ( _outlineColor = ExposeColor( () => _label.OutlineColor, c => _label.OutlineColor = c ) );
        }
    }

    /// <summary>
    /// Color of shadow
    /// </summary>
    public IValue<Color32> ShadowColor
    {
        get
        {
            return _shadowColor ?? ( _shadowColor = ExposeColor( () => _label.ShadowColor, c => _label.ShadowColor = c ) );
        }
    }

    /// <summary>
    /// Offset of shadow
    /// </summary>
    public IValue<Vector2> ShadowOffset
    {
        get
        {
            return _shadowOffset ?? ( _shadowOffset = ExposeV2( () => _label.ShadowOffset, v => _label.ShadowOffset = v ) );
        }
    }

    #endregion //DFLabel

    #region IScriptInspectable

    // The label's own keys (its members' names in the keys' form); any other key is the control's.
    private System.Func<object> Own( object key_ )
    {
        // A null key yields a null switch value, which matches no case and so reaches the null
        // return. Each case returns a lambda rather than the property's value, so matching a key
        // does not by itself create an exposed value.
        switch ( key_ != null ? key_.ToString() : null )
        {
            case "bgcolor": return () => BGColor;
            case "bottom_color": return () => BottomColor;
            case "char_spacing": return () => CharSpacing;
            case "color": return () => Color;
            case "font": return () => Font;
            case "font_size": return () => FontSize;
            case "gradient": return () => Gradient;
            case "line_spacing": return () => LineSpacing;
            case "outline": return () => Outline;
            case "outline_color": return () => OutLineColor;
            case "outline_size": return () => OutlineSize;
            case "shadow": return () => Shadow;
            case "shadow_color": return () => ShadowColor;
            case "shadow_offset": return () => ShadowOffset;
            case "text": return () => Text;
            case "text_scale": return () => TextScale;
        }
        return null;
    }

    /// <summary>
    /// Because the class lists IScriptInspectable again, calls made through that interface reach
    /// these hiding methods instead of the base ones. Each passes the label's getter, or null,
    /// along with the original key.
    /// </summary>
    public new object ScriptGet( object key_ ) { return ScriptGet( Own( key_ ), key_ ); }

    public new bool ScriptIsSet( object key_ ) { return ScriptIsSet( Own( key_ ), key_ ); }

    public new bool ScriptTryGet( object key_, out object result_ ) { return ScriptTryGet( Own( key_ ), key_, out result_ ); }

    #endregion

    public static IScriptInspectable Create( object object_ )
    {
        return CreateInspector<DFLabelInspector>( object_, o => new DFLabelInspector( o ) );
    }

    public string Text
    {
        get
        {
            // Text is read live from the label on every access, not cached like the styling
            // values.
            return _label.Text;
        }
    }

    private void TextChanged( PropertyChangedEventHandler<string> b )
    {
        _label.TextChanged += b;
    }

    public string Font
    {
        get
        {
            // Builds a path from a fixed folder prefix and the font asset's name, which is read
            // from the label on each access.
            return "UI/DFFonts/" + _label.Font.name;
        }
    }

    private dfLabel _label;

    private CheckedValue<string> _text;
    private CheckedValue<string> _font;
    private CheckedValue<float> _textScale;
    private CheckedValue<float> _lineSpacing;
    private CheckedValue<bool> _gradient;
    private CheckedValue<bool> _outline;
    private CheckedValue<bool> _shadow;
    private CheckedValue<int> _charSpacing;
    private CheckedValue<int> _outlineSize;
    private CheckedValue<int> _fontSize;

    private CheckedValue<Color32> _color;
    private CheckedValue<Color32> _bgColor;
    private CheckedValue<Color32> _bottomColor;
    private CheckedValue<Color32> _outlineColor;
    private CheckedValue<Color32> _shadowColor;
    private CheckedValue<Vector2> _shadowOffset;
}
