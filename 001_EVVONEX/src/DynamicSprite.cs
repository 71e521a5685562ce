/*
 * Shows a sprite key in one of three ways: as an atlas sprite, as a control built from a
 * definition in the loaded data, or as a texture loaded by the key. InitFromProtoControl reads the
 * element arrays and the key from the widget initializer. SetSprite then picks the display path
 * and toggles the companion element groups. Script access goes through three lookup methods that
 * hand out cached getter/setter wrappers and forward unknown keys to ScriptDefault. The
 * instantiate and texture-load callbacks compare Sprite with the key they were started for, so
 * results for a key that has since been replaced are dropped.
 */
using System.Collections.Generic;

using UnityEngine;

using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;

using EVVONEX.Core.Values;

public class DynamicSprite : BFWidget, IScriptInspectable
{
    /// <summary>
    /// The wrapper is built on first access and cached in the backing field below. Its setter
    /// replaces the whole working list rather than the configured array.
    /// </summary>
    private GetterSetter<List<dfControl>> _atlasElements_GetterSetter => __atlasElements_GetterSetter ?? (__atlasElements_GetterSetter = new GetterSetter<List<dfControl>>(() => {
        return _atlasElements;
    }, (List<dfControl> v) => {
        _atlasElements = v.CastToType<List<dfControl>>();
    }, "UX", true));
    private GetterSetter<List<dfControl>> __atlasElements_GetterSetter;
	private GetterSetter<List<dfControl>> _protoElements_GetterSetter => __protoElements_GetterSetter ?? (__protoElements_GetterSetter = new GetterSetter<List<dfControl>>(() => {
        return _protoElements;
    }, (List<dfControl> v) => {
        _protoElements = v.CastToType<List<dfControl>>();
    }, "UX", true));
    private GetterSetter<List<dfControl>> __protoElements_GetterSetter;
	/// <summary>
	/// The setter goes through SetSprite, so a script assignment redraws the widget instead of only
	/// storing the string.
	/// </summary>
	private GetterSetter<string> ScriptSprite_GetterSetter => _ScriptSprite_GetterSetter ?? (_ScriptSprite_GetterSetter = new GetterSetter<string>(() => ScriptSprite, (string v) => {
        ScriptSprite = v.CastToType<string>();
    }, "UX", true));
    private GetterSetter<string> _ScriptSprite_GetterSetter;
	private GetterSetter<List<dfControl>> _textureElements_GetterSetter => __textureElements_GetterSetter ?? (__textureElements_GetterSetter = new GetterSetter<List<dfControl>>(() => {
        return _textureElements;
    }, (List<dfControl> v) => {
        _textureElements = v.CastToType<List<dfControl>>();
    }, "UX", true));
    private GetterSetter<List<dfControl>> __textureElements_GetterSetter;
	public dfSprite AtlasSprite = null;
    public dfTextureSprite TextureSprite = null;
    public dfControl[] AtlasElements = null;
    public dfControl[] TextureElements = null;
    public dfControl[] ProtoElements = null;
    public dfControl ProtoControlParent = null;
    /// <summary>
    /// Holds the control instantiated for the current key, if any. SetSprite destroys it before
    /// showing a different key.
    /// </summary>
    private dfControl        _protoControl;
    public string            Sprite;
    /// <summary>
    /// These stay null until the first SetSprite call copies the configured arrays into them. Later
    /// changes to the arrays are not picked up.
    /// </summary>
    private List<dfControl>  _atlasElements;
    private List<dfControl>  _textureElements;
    private List<dfControl>  _protoElements;

	private dfControl        _control;
	private dfControl        Control => _control ?? (_control = gameObject.GetComponent<dfControl>());

	public object ScriptGet(object key_)
    {
        // Keys are matched by their ToString text. A null key falls through to the default branch.
        switch (key_?.ToString())
        {
			case "atlas_elements": return _atlasElements_GetterSetter;
			case "game_object": return ScriptDefault;
			case "proto_elements": return _protoElements_GetterSetter;
			case "sprite": return ScriptSprite_GetterSetter;
			case "texture_elements": return _textureElements_GetterSetter;
			case "ux": return UX;
			default: return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
        }
    }

    public bool ScriptIsSet(object key_)
    {
        switch (key_?.ToString())
        {
			case "atlas_elements": return true;
			case "game_object": return true;
			case "proto_elements": return true;
			case "sprite": return true;
			case "texture_elements": return true;
			case "ux": return true;
			// The six known keys always report true. Any other key needs a non-null ScriptDefault.
			default: return ScriptDefault != null && ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
        }
    }

    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_?.ToString())
        {
			case "atlas_elements": result_ = _atlasElements_GetterSetter; return true;
			case "game_object": result_ = ScriptDefault; return true;
			case "proto_elements": result_ = _protoElements_GetterSetter; return true;
			case "sprite": result_ = ScriptSprite_GetterSetter; return true;
			case "texture_elements": result_ = _textureElements_GetterSetter; return true;
			case "ux": result_ = UX; return true;
			// Gives null and false when ScriptDefault yields no inspectable.
			default: var scriptInspectable = ScriptDefault.AsScriptInspectable(); if (scriptInspectable != null) { return scriptInspectable.ScriptTryGet(key_, out result_); } else { result_ = null; return false; }
        }
    }

    public override void InitFromProtoControl(ProtoControl proto_, IScriptInspectable context_)
    {
        base.InitFromProtoControl(proto_, context_);

        // Only ProtoWidget definitions carry an initializer. For other definitions the arrays and
        // the sprite keep their current values. A missing parameter gives an empty array or a null
        // sprite.
        var protoWidget = proto_ as ProtoWidget;
        if (protoWidget != null)
        {
            var initializer = protoWidget.GetInitializer(context_);
            AtlasElements  = initializer.Param<dfControl[]>("atlas_elements", new dfControl[] { });
            TextureElements= initializer.Param<dfControl[]>("texture_elements", new dfControl[] { });
            ProtoElements  = initializer.Param<dfControl[]>("proto_elements", new dfControl[] { });
            SetSprite(initializer.Param<string>("sprite", null));
        }
    }

    private string ScriptSprite
    {
        get { return Sprite; }
        set { SetSprite(value); }
    }

    public void SetSprite(string sprite_, bool force_ = false)
    {
        // An unchanged key is skipped unless force_ is set. Start needs force_ because it passes
        // the value Sprite already holds.
        if (force_ || Sprite != sprite_)
        {
            Sprite = sprite_;
            _atlasElements = _atlasElements ?? new List<dfControl>(AtlasElements);
            _textureElements = _textureElements ?? new List<dfControl>(TextureElements);
            _protoElements = _protoElements ?? new List<dfControl>(ProtoElements);

            var protoControl = RPGData.LoadedData.Controls.GetOrDefault(sprite_, (ProtoControl)null);
            // The atlas path needs a non-empty key with no slash that matches no loaded control. A
            // matching control takes the proto path. Everything else, including an empty key or a
            // path with slashes, goes to the texture branch.
            bool fromAtlas = (protoControl == null && !sprite_.IsNullOrEmpty() && !sprite_.Contains("/"));

            GuiHelper.SetVisible(AtlasSprite, fromAtlas);
            _atlasElements.ForEach(e => {
                GuiHelper.SetVisible(e, fromAtlas);
            });
            // Texture and proto groups are hidden up front. They are shown again only inside their
            // callbacks, once the content is ready.
            GuiHelper.SetVisible(TextureSprite, false);
            _textureElements.ForEach(e => {
                GuiHelper.SetVisible(e, false);
            });
            if (_protoControl != null && _protoControl.Parent != null)
            {
                _protoControl.Parent.RemoveControl(_protoControl);
                GameObject.Destroy(_protoControl.gameObject);
                _protoControl = null;
            }
            _protoElements.ForEach(e => {
                GuiHelper.SetVisible(e, false);
            });
            if (fromAtlas)
            {
                GuiHelper.SetSprite(AtlasSprite, sprite_);
            }
            else if (protoControl != null)
            {
                // When no parent is configured, the widget's own dfControl is used and then kept
                // in the field.
                ProtoControlParent = ProtoControlParent ?? GetComponent<dfControl>();
                if (ProtoControlParent != null)
                {
                    protoControl.Instantiate(ProtoControlParent, EVVONEX.Hammer.Hammer.UX.Context, (dfControl c) => {
                        // The key changed while this control was being built, so the new control
                        // is discarded instead of replacing the current one.
                        if (Sprite != sprite_)
                        {
                            if (c.Parent != null)
                            {
                                c.Parent.RemoveControl(c);
                            }
                            GameObject.Destroy(c.gameObject);
                            return;
                        }
                        // A control from an earlier request for the same key may already be in
                        // place. It is removed so only one instance stays attached.
                        if (_protoControl != null)
                        {
                            _protoControl.Parent.RemoveControl(_protoControl);
                            GameObject.Destroy(_protoControl.gameObject);
                        }
                        _protoControl = c;
                        // The scale fits the control inside the parent while keeping its aspect
                        // ratio. Example: a 100x50 parent and a 200x200 control give sx 0.5 and sy
                        // 0.25. The smaller value, s 0.25, wins, so the control displays at 50x50.
                        var sx = ProtoControlParent.Size.x / _protoControl.Size.x;
                        var sy = ProtoControlParent.Size.y / _protoControl.Size.y;
                        var s  = Mathf.Min(sx, sy);
                        _protoControl.transform.localScale = new Vector3(s, s, 1);
                        // Centering uses the widget's own dfControl, which may differ from
                        // ProtoControlParent.
                        GuiHelper.AlignTo(_protoControl, GetComponent<dfControl>(), dfPivotPoint.MiddleCenter, 0f);
                        _protoElements.ForEach(e => {
                            GuiHelper.SetVisible(e, true);
                        });
                    });
                }
            }
            else
            {
                // After the load, the texture sprite is sized to the parent, or to the widget
                // itself, and its elements are shown, unless the key has changed meanwhile.
                GuiHelper.LoadTexture(TextureSprite, sprite_, (Texture2D t) => {
                    if (Sprite != sprite_)
                        return;
                    TextureSprite.Size = (ProtoControlParent ?? Control).Size;
                    _textureElements.ForEach(e => {
                        GuiHelper.SetVisible(e, true);
                    });
                });
            }
        }
    }

    public void SetColor(Color32 color_)
    {
        // Only the atlas and texture sprites are tinted. An instantiated proto control keeps its
        // own colors.
        GuiHelper.SetColor(TextureSprite, color_);
        GuiHelper.SetColor(AtlasSprite, color_);
    }

    public void SetVisible(bool visible_)
    {
        GuiHelper.SetVisible(Control, visible_);
    }

    protected override void Start()
    {
        base.Start();
        // A key already stored before Start, for example from InitFromProtoControl, is applied
        // again with force_ set.
        if (!Sprite.IsNullOrEmpty())
        {
            SetSprite(Sprite, true);
        }
    }

}
