/*
 * Renders one rune as an icon tile built from dfGUI sprites and labels, and animates it with
 * iTween. A caller sets it up either with a State object through Setup or Init(GeneratedRune),
 * which fills level, stars, border and icon from the rune, or with Init(ProtoRune) or SetupEmpty
 * for a prototype or an empty slot. Once a rune is shown, the box subscribes to the "rune_changed"
 * event and redraws itself when an event carries a rune with the same Id. Clicks that land on this
 * object are forwarded to the State's OnClick callback. Pop, Jump, Droop and the equip slam-in are
 * one-shot tweens that work on the current transform or the parent of Border.
 */
using UnityEngine;
using System;
using EVVONEX.Core;
using EVVONEX.Core.Events;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Hammer;

public class RuneIconBox : MonoBehaviour, IEventHandler
{
    [Header("Rune Icon Box Info")]
    public dfPanel Panel;

    public dfLabel Level;
    public dfLabel Stars;
    public dfLabel EquippedLabel;
    public dfSprite Border;
    public dfSprite GenericBorder;
    public dfSprite SelectedArrow;
    public dfSprite ElementSprite;
    public dfSlicedSprite Shadow;
    public dfTextureSprite RuneTexture;
    public dfSprite SimpleRuneSprite;
    public dfControl LevelBackground;

    public GameObject SuckInFX;
    public GameObject ImpactFX;
    public GameObject RerollFX;

    public PopIn PopIn;

    /// <summary>
    /// One-shot flag: when true, the next SetSelected call clears it and does nothing else.
    /// </summary>
    public bool CancelSelect = false;
    /// <summary>
    /// True from the start of SlamIn until its scale tween completes, so callers can tell an equip
    /// animation is still running.
    /// </summary>
    public bool Equipping = false;

    // state
    State _state;

    /// <summary>
    /// Returns null when no State has been given, not only when the State holds no rune.
    /// </summary>
    public GeneratedRune Rune
    {
        get { return _state != null ? _state.Rune : null; }
    }

    // old rune setup
    public void Setup(State state_)
    {
        // The state is stored before anything else because SetupRuneInfo and the later steps read
        // it from the field.
        _state = state_;
        
        if (_state.Rune != null)
        {
            SetupRuneInfo();

            if (Hammer.UX != null)
            {
                // The handler is removed before subscribing, so calling Setup again on the same
                // box does not register it a second time.
                Hammer.UX.Manager.RemoveHandler(this);
                Hammer.UX.Manager.AddSubscriber("rune_changed", this);
            }

            if (_state.SlamIn)
            {
                SlamIn();
            }

            // Interactivity is applied only when a rune is present; the empty branch leaves the
            // panel's current setting as it is.
            Panel.IsInteractive = _state.Interactive;
        }
        else 
        {
            ShowEmpty();
        }
    }

    public void Init(ProtoRune proto_)
    {
        // Nothing is changed when the prototype or its UX data is missing, so the box keeps
        // whatever it showed before.
        if (proto_ == null || proto_.UX == null)
        {
            return;
        }

        // color info
        GuiHelper.SetVisible(LevelBackground, false);
        GuiHelper.SetText(Level, string.Empty);
        GuiHelper.SetText(Stars, string.Empty);
        ShowEmpty();
        // This reads proto_.Slot without a null check, so this overload expects every prototype
        // passed in to have a slot.
        GuiHelper.SetColor(GenericBorder, proto_.Slot.Color.ToColor32());

        GuiHelper.SetVisible(EquippedLabel, false);
        
        // icon
        if (_state != null && _state.ShowSimple == true) {
            GuiHelper.SetSprite(SimpleRuneSprite, proto_.Slot.Name + "_rune");

            GuiHelper.SetVisible(RuneTexture, false);
            GuiHelper.SetVisible(SimpleRuneSprite, true);
        }
        else {
            // for now we are only displaying the artifacts, so load the cached texture
            GuiHelper.LoadCachedRuneTexture(proto_.UX.Icon, RuneTexture, null);

            GuiHelper.SetVisible(RuneTexture, true);
            GuiHelper.SetVisible(SimpleRuneSprite, false);
        }
    }

    /// <summary>
    /// Wraps the rune and callback in a fresh State with default flags (Interactive true, no
    /// slam-in, level shown) and runs the normal Setup path.
    /// </summary>
    public void Init(GeneratedRune Rune, Action<RuneIconBox> OnClick = null)
    {
        State s = new State();
        s.OnClick = OnClick;
        s.Rune = Rune;
        Setup(s);
    }

    public void SetupEmpty(RuneSlot runeSlot)
    {
        ShowEmpty();
        // The element sprite name is "embossed_" followed by the slot name, and the generic border
        // takes the slot's color.
        GuiHelper.SetSprite(ElementSprite, "embossed_" + runeSlot.Name);
        GuiHelper.SetColor(GenericBorder, runeSlot.Color.ToColor32());
    }

    /// <summary>
    /// Shows the element sprite and generic border and hides the rarity border, level background
    /// and simple sprite; labels and the texture are left untouched.
    /// </summary>
    public void ShowEmpty() 
    {
        GuiHelper.SetVisible(SimpleRuneSprite, false);
        GuiHelper.SetVisible(ElementSprite, true);
        GuiHelper.SetVisible(GenericBorder, true);
        GuiHelper.SetVisible(Border, false);
        GuiHelper.SetVisible(LevelBackground, false);
    }

    public void SetSelected(bool selected)
    {
        if (this.CancelSelect)
        {
            this.CancelSelect = false; // the goal here is this should always be set to false unless the condition is hit
            return;
        }
        if (selected)
            GuiHelper.SlideAndFadeFrom(SelectedArrow, 0, -15, 1f, 0, true);
        else
        {
            // Any running iTween named "fadein" on the arrow is stopped first, so it cannot bring
            // the arrow back after it is set fully transparent.
            iTween.StopByName(SelectedArrow.gameObject, "fadein");
            GuiHelper.SetOpacity(SelectedArrow, 0);
        }

        // The shadow color is set even when only the arrow animation changes: yellow when
        // selected, black otherwise.
        GuiHelper.SetColor(Shadow, selected ? Color.yellow : Color.black);
    }

    public void SetupRuneInfo()
    {
        if(_state == null || _state.Rune == null || _state.Rune.Proto == null) {
            return;
        }
        // Equipped state is derived from whether the player has a character holding this rune, not
        // from a stored flag.
        SetupRuneInfo(_state.Rune.Proto, _state.Rune.Rarity, _state.Rune.Stars, _state.Rune.Level, Hammer.Sim.Player.GetRpgCharacterFromRune(_state.Rune) != null, _state.LevelLocString);
    }

    /// <summary>
    /// Callers must ensure _state is non-null, because HideLevel and ShowSimple are read from it;
    /// the public overload checks this before calling.
    /// </summary>
    void SetupRuneInfo(ProtoRune proto_, RuneRarity rarity_, int stars_, int level_, bool isEquipped_ = false, string levelLocString_ = null)
    {
        // A level of 0 or below hides both the level background and the label; for example level 0
        // shows neither, while level 3 shows both unless HideLevel is set.
        bool hasLevel = level_ > 0;
        
        GuiHelper.SetVisible(LevelBackground, hasLevel);

        GuiHelper.SetVisible(Level, hasLevel && !_state.HideLevel);
        // Max level means level_ is at least the rarity's LevelMax; with LevelMax 20, level 20 or
        // 25 turns the label green and level 19 leaves it white.
        bool maxLevel = (rarity_ != null && level_ >= rarity_.LevelMax);
        
        // support for localization
        if (levelLocString_ != null)
        {
            // When a format string is given, it is filled with the level number; otherwise the raw
            // number is shown.
            GuiHelper.SetText(Level, RPGData.LocStringFormat(levelLocString_, level_));
        }
        else
        {
            GuiHelper.SetText(Level, level_);
        }

        GuiHelper.SetColor(Level, maxLevel ? Color.green : Color.white);

        GuiHelper.SetText(Stars, RPGUIHelpers.BuildStarsText(stars_));

        // A rarity frame takes priority over the slot-colored generic border. If neither a rarity
        // nor a slot exists, both borders keep their earlier visibility.
        if (rarity_ != null)
        {
            GuiHelper.SetSprite(Border, rarity_.FrameIcon);
            GuiHelper.SetVisible(Border, true);
            GuiHelper.SetVisible(GenericBorder, false);
        }
        else if (proto_.Slot != null)
        {
            GuiHelper.SetColor(GenericBorder, proto_.Slot.Color.ToColor32());
            GuiHelper.SetVisible(GenericBorder, true);
            GuiHelper.SetVisible(Border, false);
        }

        GuiHelper.SetVisible(EquippedLabel, isEquipped_);

        if (_state != null && _state.ShowSimple == true && proto_.Slot != null) {
            GuiHelper.SetSprite(SimpleRuneSprite, proto_.Slot.Name + "_rune");

            GuiHelper.SetVisible(RuneTexture, false);
            GuiHelper.SetVisible(SimpleRuneSprite, true);
        }
        else if (RuneTexture != null) {
            GuiHelper.SetVisible(SimpleRuneSprite, false);

            // for now we are only displaying the artifacts, so load the cached texture
            GuiHelper.SetVisible(RuneTexture, true);

            // The texture is loaded from proto_.UX.Icon, so this path expects the prototype's UX
            // data to be present.
            GuiHelper.LoadCachedRuneTexture(proto_.UX.Icon, RuneTexture, null);
        }
    }

    public void SetVisible(bool visible = true)
    {
        GuiHelper.SetVisible(Panel, visible);
    }

    public void FadeShadowColor(Color to)
    {
        // Tweens the shadow color over one second, always starting from black whatever its current
        // color is.
        iTween.ValueTo(this.gameObject, iTween.Hash(  "from", Color.black,
                                                      "to", to,
                                                      "time", 1f,
                                                      "onupdate", (Action<Color>)((c) => { GuiHelper.SetColor(Shadow, c); })
                                                          ));
    }

    // alternative to Slide / Fade In method because this one has no dependencies on anything
    void SlamIn()
    {
        // Set first so Equipping reads true during the whole 1.5 second delay and the tweens that
        // follow.
        Equipping = true;
        Vector3 from = new Vector3(2f, 2f, 2f);
        Vector3 to = Vector3.one;

        // set color based on rune's element
        foreach (var particleSystem in SuckInFX.GetComponentsInChildren<ParticleSystem>())
        {
            var main = particleSystem.main;
            // Every particle system under both effects gets its start color from the rune's slot
            // color, so this needs Rune, its Proto and its Slot to be non-null.
            main.startColor = (Color)GuiHelper.ToColor32(this.Rune.Proto.Slot.Color);
            
            particleSystem.GetComponent<ScaleParticleSizeByCameraSize>();
        }

        foreach (var particleSystem in ImpactFX.GetComponentsInChildren<ParticleSystem>())
        {
            var main = particleSystem.main;
            main.startColor = (Color)GuiHelper.ToColor32(this.Rune.Proto.Slot.Color);
            
            particleSystem.GetComponent<ScaleParticleSizeByCameraSize>();
        }
        SuckInFX.GetComponent<ScaleParticleSizeByCameraSize>();
        ImpactFX.GetComponent<ScaleParticleSizeByCameraSize>();

        // start particles and sounds
        SuckInFX.SetActive(true);
        // The animation works on the border's parent control, which is made fully transparent
        // right away so it stays hidden during the delay.
        dfControl me = Border.Parent;
        GuiHelper.SetOpacity(me, 0);

        BFAudioManager.PlaySound("ui_runes_equip");

        // set up animation
        iTween.ValueTo(me.gameObject, iTween.Hash(  "name", "slidein",
                                                    "from", from,
                                                    "to", to,
                                                    "delay", 1.5f,
                                                    "time", 1f,
                                                    "easetype", iTween.EaseType.easeOutElastic,
                                                    "onupdate", (Action<Vector3>)((val) => { me.transform.localScale = val; }),
                                                    "oncomplete", (Action)(() => { SetSelected(true); SuckInFX.SetActive(false); ImpactFX.SetActive(false); Equipping = false; })
                                                  ));

        // fade in
        iTween.ValueTo(me.gameObject, iTween.Hash(  "name", "fadein",
                                                    "from", 0,
                                                    "to", 1,
                                                    "delay", 1.5f,
                                                    "time", 0.1f,
                                                    "easetype", iTween.EaseType.easeOutQuart,
                                                    "onupdate", (Action<float>)((val) => { GuiHelper.SetOpacity(me, val); }),
                                                    "oncomplete", (Action)(() => { ImpactFX.SetActive(true); })
                                                  ));
    }

    public void Pop()
    {
        // The scale is read when Pop is called, so a second Pop during a running one returns to
        // the already enlarged size. From 1,1,1 it grows to 1.2,1.2,1 over 0.2 s, then eases back
        // elastically over 0.6 s.
        Vector3 curScale = this.transform.localScale;
        Vector3 newScale = curScale + new Vector3(0.2f, 0.2f, 0);
        iTween.ValueTo(this.gameObject, iTween.Hash("from", curScale,
                                                            "to", newScale,
                                                            "time", 0.2f,
                                                            "onupdate", (Action<Vector3>)((s) => { this.transform.localScale = s; }),
                                                            "oncomplete", (Action)(() => { iTween.ValueTo( this.gameObject, iTween.Hash(  
                                                                                    "from", newScale,
                                                                                    "to", curScale,
                                                                                    "time", 0.6f,
                                                                                    "easetype", iTween.EaseType.easeOutElastic, 
                                                                                    "onupdate", (Action<Vector3>)((s) => { this.transform.localScale = s; })
                                                                                )
                                                                        ); 
                                                                }
                                                        )
                                                   ));
    }
    
    public void Jump()
    {
        Vector3 curPos = Border.Parent.RelativePosition;
        // The target keeps x, moves y by 22 and, because a two-argument Vector3 is used, has z set
        // to 0. The control then bounces back to the captured position over 0.6 s.
        Vector3 newPos = new Vector3(curPos.x, curPos.y-22);

        iTween.ValueTo(this.gameObject, iTween.Hash("from", curPos,
                                                        "to", newPos,
                                                        "time", 0.3f,
                                                        "easetype", iTween.EaseType.easeOutQuart,
                                                        "onupdate", (Action<Vector3>)((p) => { Border.Parent.RelativePosition = p; }),
                                                        "oncomplete", (Action)(() => { iTween.ValueTo( this.gameObject, iTween.Hash(  "from", newPos,
                                                                                                                                    "to", curPos,
                                                                                                                                    "time", 0.6f,
                                                                                                                                    "easetype", iTween.EaseType.easeOutBounce, 
                                                                                                                                    "onupdate", (Action<Vector3>)((p) => { Border.Parent.RelativePosition = p; })
                                                                                                                                    )
                                                                                            ); 
                                                                        }
                                                        ) 
                                                                    ));
    }

    public void Droop()
    {
        Vector3 curScale = this.transform.localScale;
        // Shrinks x and y by 0.25 over 0.4 s, for example from 1 to 0.75, and tilts Border to 9
        // degrees about z. No tween restores either change here.
        Vector3 newScale = curScale - new Vector3(0.25f, 0.25f);
        iTween.ValueTo(this.gameObject, iTween.Hash("from", curScale,
                                                            "to", newScale,
                                                            "time", 0.4f,
                                                            "easetype", iTween.EaseType.easeOutQuart,
                                                            "onupdate", (Action<Vector3>)((s) => { this.transform.localScale = s; })
                                                        ));

        iTween.RotateTo(Border.gameObject, iTween.Hash( "rotation", new Vector3(0f, 0f, 9f),
                                                            "time", 0.4f,
                                                            "easetype", iTween.EaseType.easeOutQuart
                                                     ));
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        if (_state == null) return; // No point in OnClicking if it doesn't do anything!

        // Only clicks whose source is this box's own GameObject invoke the callback; events coming
        // from child controls are ignored.
        if (args_.Source != null && args_.Source.gameObject == this.gameObject)
        {
            if (_state.OnClick != null)
            {
                _state.OnClick.Invoke(this);
            }
        }
    }

    public void OnEvent(IEventScope[] scopes_, EVVONEX.Core.Events.Event event_)
    {
        var ne = event_ as NamedEvent;
        if (ne != null && ne.Names.Contains("rune_changed"))
        {
            // A refresh happens only when the event carries a rune whose Id matches the displayed
            // rune, and it redraws with the box's current State settings.
            var rune = ne.Params.GetOrDefaultAs<GeneratedRune>("rune");
            
            // update our info if we are up
            if (rune != null && _state != null && _state.Rune != null && rune.Id == _state.Rune.Id)
            {
                this.SetupRuneInfo();
            }
        }
    }

    // class for neatly storing state information
    public class State
    {
        public Action<RuneIconBox> OnClick;
        public Transform ParticleScaleControl;
        public bool HideLevel;
        public GeneratedRune Rune;
        public bool SlamIn;
        public bool ShowSimple; // show simple sprite for rune instead of it's icon
        public string LevelLocString;
        /// <summary>
        /// Copied to Panel.IsInteractive only when Setup runs with a non-null rune.
        /// </summary>
        public bool Interactive = true; // default it to true
    }

}
