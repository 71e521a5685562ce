/*
 * Drives a tutorial dialog box from a SetupState: Setup stores the state, Show lays out and
 * positions the box, then slides, fades, zooms or pops it in while the dim backdrop fades to its
 * opacity. Closing can come from a timeout in Update, a click, or any received event, and each
 * goes through Hide. Hide plays the matching out-transition, whose completion runs OnDoneTweenOut
 * to pop the dialog and call OnClose. The static AllPopUps list tracks popups currently shown, so
 * a new Show can first hide earlier auto-hiding ones. Quest steps are logged once on show and once
 * on hide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Hammer;
using EVVONEX.Stats;

public class TutorialPopUp : DialogBase, IEventHandler
{
    public enum BoxSize
    {
        Small,
        Medium,
        Large,
    }

    public enum Align
    {
        Top_Left,
        Top,
        Top_Right,
        Left,
        Center,
        Right,
        Bottom_Left,
        Bottom,
        Bottom_Right,
    }

    public enum Transition
    {
        Left,
        Right,
        Top,
        Bottom,
        Fade,
        Pop,
        Zoom,
    }

    /// <summary>
    /// Per-showing options. Null transition, duration and ease fields fall back to Top, 0.25
    /// seconds and quadratic ease-out. An empty Pose hides the character art and orb, and Duration
    /// of zero disables the timed close.
    /// </summary>
    public class SetupState
    {
        public Align Align = Align.Center;
        public string Title = null;
        public string Text = null;
        public bool Dim = true;
        public bool OK = true;
        public bool AutoHide = true;
        public string Pose = "default";
        public Transition? TransitionIn = null;
        public Transition? TransitionOut = null;
        public TimeSpan? DurationIn = null;
        public TimeSpan? DurationOut = null;
        public Func<double, double> EaseIn = null;
        public Func<double, double> EaseOut = null;
        public Action OnClose = null;
        public float? Opacity = null;
        public TimeSpan Duration = TimeSpan.Zero;
        public bool ClickToClose = false;
        public string ID = null;
        public Quest Quest = null;
        public int QuestStep = 0;
        public bool ShowAccountButton = false;
    }

    public dfPanel Layout;
    public dfLabel Title;
    public dfLabel Text;
    public dfControl Box;
    public dfSprite Background;
    public dfPanel ClickPanel;
    public dfTiledSprite OKButton;
    public dfButton Button;
    public dfLabel ExistingAccountDescription;
    public dfTiledSprite AccountButtonSprite;
    public dfButton AccountButton; 
    public dfControl Portrait;
    public dfControl CharacterBehind;
    public dfControl CharacterFront;
    public dfTextureSprite Orb;
    public GameObject OrbEffect;
    public dfSprite Dim;
    
    /// <summary>
    /// Popups currently on screen: Show appends the popup after hiding earlier AutoHide entries,
    /// and Hide and OnDestroy remove it.
    /// </summary>
    public static BFLinkedList<TutorialPopUp> AllPopUps = new BFLinkedList<TutorialPopUp>();

    /// <summary>
    /// Set by Setup and read by nearly every member, so Setup must run before Show.
    /// </summary>
    protected SetupState _state;
    /// <summary>
    /// Time of the last Show, used by Update to measure Duration.
    /// </summary>
    DateTime mShowTime;

    public string ID
    {
        get { return _state.ID; }
    }

    // To indicate that player needs to click in order for popup to close
    public bool IsClickToCloseEnabled
    {
        get { return _state != null && _state.ClickToClose; }
    }

    /// <summary>
    /// The `as` cast turns any object that is not a SetupState into a null state.
    /// </summary>
    public override void Setup(object state, Action callback)
    {
        Setup(state as SetupState, callback);
    }

    private void Setup(SetupState state, Action callback)
    {
        _state = state;

        // Options stay in _state; the base only receives the callback.
        base.Setup(null, callback);
    }
    
    /// <summary>
    /// Sizes the box to the text and then positions it, so the box height must be set before the
    /// alignment code reads Box.Size. Example with a title and Text.Height 100: box height 350 and
    /// text at y 100; without a title it is 310 with text at y 70, or 250 for TutorialMiniPopUp,
    /// whose text position is left unchanged.
    /// </summary>
    private void ApplyValues()
    {
        GuiHelper.SetText(Title, _state.Title);
        GuiHelper.SetText(Text, _state.Text);

        bool no_title = _state.Title.IsNullOrEmpty();
        
        if (no_title)
        {
            if (this is TutorialMiniPopUp)
            {
                Box.Size = new Vector2(Box.Size.x, Text.Height + 150f);
            }
            else
            {
                Box.Size = new Vector2(Box.Size.x, Text.Height + 210f);

                if (no_title)
                {
                    Text.RelativePosition = new Vector2(Text.RelativePosition.x, 70f);
                }
            }
        }
        else
        {
            Box.Size = new Vector2(Box.Size.x, Text.Height + 250f);

            Text.RelativePosition = new Vector2(Text.RelativePosition.x, 100f);
        }

        float x;

        // Left alignments start at x 0, shifted right by the portrait width when a pose is shown.
        // Centre example: Layout width 1000 and box width 400 give x = 300. Right alignments put
        // the box's right edge at the layout's right edge.
        switch (_state.Align)
        {
            case Align.Top_Left:
            case Align.Left:
            case Align.Bottom_Left:
                x = 0f;
                if ((!_state.Pose.IsNullOrEmpty()) && (Portrait != null))
                {
                    x += Portrait.Width;
                }
                break;
            default:
                x = Layout.Width / 2f - Box.Size.x / 2f;
                break;
            case Align.Top_Right:
            case Align.Right:
            case Align.Bottom_Right:
                x = Layout.Width - Box.Size.x;
                break;
        }

        float y;

        // Same scheme vertically: top alignments leave room for CharacterBehind's height when a
        // pose is shown, and bottom alignments use Layout.Height minus the box height.
        switch (_state.Align)
        {
            case Align.Top_Left:
            case Align.Top:
            case Align.Top_Right:
                y = 0f;
                if ((!_state.Pose.IsNullOrEmpty()) && (CharacterBehind != null))
                {
                    y += CharacterBehind.Height;
                }
                break;
            default:
                y = Layout.Height / 2f - Box.Size.y / 2f;
                break;
            case Align.Bottom_Left:
            case Align.Bottom:
            case Align.Bottom_Right:
                y = Layout.Height - Box.Size.y;
                break;
        }

        Box.RelativePosition = new Vector3(x, y, 0f);

        GuiHelper.SetVisible(Orb, !_state.Pose.IsNullOrEmpty());

        // Popups with a Portrait show only it; otherwise both character layers follow the pose.
        if (Portrait != null)
        {
            GuiHelper.SetVisible(Portrait, !_state.Pose.IsNullOrEmpty());
        }
        else
        {
            GuiHelper.SetVisible(CharacterBehind, !_state.Pose.IsNullOrEmpty());
            GuiHelper.SetVisible(CharacterFront, !_state.Pose.IsNullOrEmpty());
        }

        GuiHelper.SetVisible(ExistingAccountDescription, _state.ShowAccountButton);
        GuiHelper.SetText(ExistingAccountDescription, RPGData.LocString("tutorial_popup_existing_account_message"));

        GuiHelper.SetVisible(AccountButtonSprite, _state.ShowAccountButton);
        GuiHelper.SetText(AccountButton, RPGData.LocString("tutorial_popup_existing_account_button"));
    }

    protected override void Update()
    {
        base.Update();

        // Duration is reset to zero before Hide so the timed close fires only once per showing.
        if (_state.Duration > TimeSpan.Zero)
        {
            if (DateTime.Now - mShowTime >= _state.Duration)
            {
                _state.Duration = TimeSpan.Zero;
                Hide();
            }
        }
    }

    public void OnClick(dfControl control, dfMouseEventArgs args)
    {
        // use button to close
        if (_state.ShowAccountButton && (args.Source == AccountButton))
        {
            Hammer.ShowRave();
        }
        else if (_state.OK && args.Source == Button || _state.ClickToClose)
        {
            Hide();
        }
    }

    public void OnEvent(IEventScope[] scopes_, EVVONEX.Core.Events.Event event_)
    {
        Hide(); // force hide, especially when quest event is received
    }

    public override void Show()
    {
        base.Show();
        // Cleared here so a popup that was hidden before can run its close sequence again.
        _hiding = false;

        // hide previous one
        AllPopUps.ForEach(p =>
        {
            if (p._state.AutoHide)
            {
                p.Hide();
            }
        });
        
        if (_state.ClickToClose)
        {
            var ux = Hammer.UX;
            // Hide and OnDestroy remove this subscriber again.
            ux.Manager.AddSubscriber("click", this);
        }

        ApplyValues();

        mShowTime = DateTime.Now;

        AllPopUps.AddLast(this);

        if (Button != null)
        {
            UIManager.LocalizeButton(Button, RPGData.LocString("button_ok").ToString());
        }

        if (ClickPanel != null)
        {
            ClickPanel.enabled = ClickPanel.IsInteractive = _state.OK;
        }

        if (OKButton != null)
        {
            OKButton.enabled = _state.OK;
        }

        // Orb FX
        if (Orb != null)
        {
            // A new OrbFX component is added on each Show.
            var orb_fx = Orb.gameObject.AddComponent<OrbFX>();
            orb_fx.setFX(OrbEffect);
            orb_fx.OnlyBob();
        }

        // start event
        if (_state.Quest != null)
        {
            // Logged with true here and with false in Hide, bracketing the showing.
            StatsTracking.LogQuestStep(_state.Quest, _state.QuestStep, true);
        }

        TransitionIn();
    }

    private void TransitionIn()
    {
        // Fade and Pop ignore the ease function; Pop forces duration to zero, so ShowOpacity sets
        // the dim instantly.
        var transition = _state.TransitionIn ?? Transition.Top;
        var duration = _state.DurationIn ?? TimeSpan.FromSeconds(0.25);
        var ease = _state.EaseIn ?? (Func<double, double>)EVVONEX.Core.Math.Easing.Ease.Quadratic.Out;

        // Stops any out-transition still running on the box before starting the new one.
        iTween.Stop(Box.gameObject);
        
        switch (transition)
        {
            case Transition.Fade:
            {
                PublishShowDialogEvent("FadeIn");

                GuiHelper.SetOpacity(Box, 0f);

                iTween.ValueTo(Box.gameObject, iTween.Hash(
                    "from", 0f,
                    "to", 1f,
                    "time", (float)duration.TotalSeconds,
                    "onupdate", new Action<float>((t) => { GuiHelper.SetOpacity(Box, t); })
                ));
                break;
            }

            case Transition.Zoom:
            {
                PublishShowDialogEvent("ZoomIn");

                Box.gameObject.transform.localScale = new Vector3(0, 0, 1);

                iTween.ValueTo(Box.gameObject, iTween.Hash(
                    "from", 0f,
                    "to", 1f,
                    "time", (float)duration.TotalSeconds,
                    "onupdate", new Action<float>((t) => 
                    {
                        t = (float)ease(t);
                        Box.gameObject.transform.localScale = new Vector3(t, t, 1);
                    })
                ));

                break;
            }

            case Transition.Pop:
            {
                PublishShowDialogEvent("PopIn");

                duration = TimeSpan.Zero;
                break;
            }

            default:
            {
                PublishShowDialogEvent("SlideIn");
            
                // Start position moves the box so its far edge sits 10 units past the chosen
                // screen edge. Example for Left: box at absolute x 300 and width 400 gives an
                // offset of -710, leaving its right edge at -10. For Right with a 1920-wide
                // screen, the offset is 1630, putting its left edge at 1930.
                Vector3 end_pos = Box.RelativePosition;
                Vector3 start_pos = end_pos;
                Vector3 box_pos = Box.GetAbsolutePosition();
                Vector2 screen = Box.GetManager().GetScreenSize();

                switch (transition)
                {
                    case Transition.Left:
                        start_pos += new Vector3(-box_pos.x - Box.Width - 10f, 0f, 0f);
                        break;
                    case Transition.Top:
                        start_pos += new Vector3(0f, -box_pos.y - Box.Height - 10f, 0f);
                        break;
                    case Transition.Right:
                        start_pos += new Vector3(-box_pos.x + screen.x + 10f, 0f, 0f);
                        break;
                    case Transition.Bottom:
                        start_pos += new Vector3(0f, -box_pos.y + screen.y + 10f, 0f);
                        break;
                }

                Box.RelativePosition = start_pos;

                iTween.ValueTo(Box.gameObject, iTween.Hash(
                    "from", 0f,
                    "to", 1f,
                    "time", (float)duration.TotalSeconds,
                    "onupdate", new Action<float>((t) => { Box.RelativePosition = start_pos + (float)ease(t) * (end_pos - start_pos); })
                ));
                break;
            }
        }

        ShowOpacity((float)duration.TotalSeconds);
    }

    /// <summary>
    /// Removing the handler here covers a popup destroyed while still showing; once Hide has run it
    /// has already been removed. Stopping both tweens ends their update callbacks for this popup's
    /// controls.
    /// </summary>
    void OnDestroy()
    {
        AllPopUps.Remove(this);
        if (!_hiding && _state != null && _state.ClickToClose)
        {
            Hammer.UX.Manager.RemoveHandler(this);
        }
        iTween.Stop(Dim.gameObject);
        iTween.Stop(Box.gameObject);
    }

    protected virtual void ShowOpacity(float duration_)
    {
        iTween.Stop(Dim.gameObject);

        if (_state.Dim)
        {
            if (duration_ > 0f)
            {
                // Target opacity is the state's Opacity or else the Dim's current opacity, read
                // before it is reset to 0.
                var opacity = _state.Opacity ?? Dim.Opacity;

                GuiHelper.SetOpacity(Dim, 0f);

                iTween.ValueTo(Dim.gameObject, iTween.Hash(
                    "from", 0f,
                    "to", opacity,
                    "time", duration_,
                    "onupdate", new Action<float>((t) => { GuiHelper.SetOpacity(Dim, t); })
                ));
            }
            else
            {
                GuiHelper.SetOpacity(Dim, _state.Opacity ?? Dim.Opacity);
            }
        }
        else
        {
            GuiHelper.SetOpacity(Dim, 0f);
        }
    }

    /// <summary>
    /// When Dim is off there is nothing to fade, as ShowOpacity already set it to 0.
    /// </summary>
    protected virtual void HideOpacity(float duration_)
    {
        iTween.Stop(Dim.gameObject);

        if (_state.Dim)
        {
            if (duration_ > 0f)
            {
                iTween.ValueTo(Dim.gameObject, iTween.Hash(
                    "from", Dim.Opacity,
                    "to", 0f,
                    "time", duration_,
                    "onupdate", new Action<float>((t) => { GuiHelper.SetOpacity(Dim, t); })
                ));
            }
            else
            {
                GuiHelper.SetOpacity(Dim, 0f);
            }
        }
    }

    private void OnDoneTweenOut()
    {
        // Read before Release and base.Hide, and invoked after Release.
        var fn = _state.OnClose;

        // Zoom out leaves the box scaled near zero; this restores full size for a later Show.
        Box.gameObject.transform.localScale = new Vector3(1, 1, 1);

        Release();

        if (fn != null)
        {
            fn();
        }

        base.Hide();

        Hammer.BlockAndDownloadContent();
    }

    protected virtual void Release()
    {
        UIManager.Instance.PopDialog(this);
    }

    bool _hiding;
    /// <summary>
    /// Removes the click subscription and the registry entry at once, while the box keeps animating
    /// out; OnDoneTweenOut finishes the close.
    /// </summary>
    public override void Hide()
    {
        // Timeout, click and event can each call Hide. This flag is cleared on Show, so each
        // showing runs the close sequence once.
        if (_hiding) return;
        _hiding = true;
        
        if (_state.ClickToClose)
        {
            var ux = Hammer.UX;
            ux.Manager.RemoveHandler(this);
        }
        
        AllPopUps.Remove(this);
        
        // end event
        if (_state.Quest != null)
        {
            StatsTracking.LogQuestStep(_state.Quest, _state.QuestStep, false);
        }

        TransitionOut();
    }

    private void TransitionOut()
    {
        var transition = _state.TransitionOut ?? Transition.Top;
        var duration = _state.DurationOut ?? TimeSpan.FromSeconds(0.25);
        var ease = _state.EaseOut ?? (Func<double, double>)EVVONEX.Core.Math.Easing.Ease.Quadratic.Out;

        iTween.Stop(Box.gameObject);

        switch (transition)
        {
            case Transition.Fade:
            {
                PublishHideDialogEvent("FadeOut");

                // Tweens 0..1 and maps it through the ease to opacity 1 down to 0.
                iTween.ValueTo(Box.gameObject, iTween.Hash(
                    "from", 0f,
                    "to", 1f,
                    "time", (float)duration.TotalSeconds,
                    "onupdate", new Action<float>((t) => { GuiHelper.SetOpacity(Box, 1f - (float)ease(t)); }),
                    "oncomplete", new Action(OnDoneTweenOut)
                ));
                break;
            }

            case Transition.Zoom:
            {
                PublishHideDialogEvent("ZoomOut");

                iTween.ValueTo(Box.gameObject, iTween.Hash(
                    "from", 0f,
                    "to", 0.999f,   // need to defer calling OnDoneTweenOut
                    "time", (float)duration.TotalSeconds,
                    "onupdate", new Action<float>((t) => 
                    {
                        t = (1f - (float)ease(t));
                        Box.gameObject.transform.localScale = new Vector3(t, t, 1);
                    }),
                    "oncomplete", new Action(OnDoneTweenOut)
                ));

                break;
            }

            case Transition.Pop:
            {
                PublishHideDialogEvent("PopOut");

                // OnDoneTweenOut runs synchronously here, before HideOpacity, which then clears
                // the dim at once because duration is zero.
                duration = TimeSpan.Zero;

                OnDoneTweenOut();
                break;
            }

            default:
            {
                PublishHideDialogEvent("SlideOut");

                // Mirror of the slide-in: end_pos puts the box 10 units past the chosen screen
                // edge, and completion calls OnDoneTweenOut.
                Vector3 box_pos = Box.GetAbsolutePosition();
                Vector2 screen = Box.GetManager().GetScreenSize();
                Vector3 start_pos = Box.RelativePosition;
                Vector3 end_pos = Box.RelativePosition;
                
                switch (transition)
                {
                    case Transition.Left:
                        end_pos += new Vector3(-box_pos.x - Box.Width - 10f, 0f, 0f);
                        break;
                    case Transition.Top:
                        end_pos += new Vector3(0f, -box_pos.y - Box.Height - 10f, 0f);
                        break;
                    case Transition.Right:
                        end_pos += new Vector3(-box_pos.x + screen.x + 10f, 0f, 0f);
                        break;
                    case Transition.Bottom:
                        end_pos += new Vector3(0f, -box_pos.y + screen.y + 10f, 0f);
                        break;
                }

                iTween.ValueTo(Box.gameObject, iTween.Hash(
                    "from", 0f,
                    "to", 1f,
                    "time", (float)duration.TotalSeconds,
                    "onupdate", new Action<float>((t) => { Box.RelativePosition = start_pos + (float)ease(t) * (end_pos - start_pos); }),
                    "oncomplete", new Action(OnDoneTweenOut)
                ));
                break;
            }
        }

        HideOpacity((float)duration.TotalSeconds);
    }
}
