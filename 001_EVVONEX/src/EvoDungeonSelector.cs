/*
 * Presents a sliding dialog that hosts either an evolution-dungeon list or a material-dungeon
 * list, chosen by which sub-state the setup state carries. Setup stores the state and configures
 * that list. Show refreshes the list on later showings or slides the panel in on the first.
 * Clicking the backdrop or close button slides it out, and the dialog is popped once that
 * finishes.
 */
using System;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

public class EvoDungeonSelector : DialogBase
{
    public dfButton CloseButton;
    public SlideIn SlideIn;
    public dfSlicedSprite DarkBG;
    public EvoDungeonList EvoDungeonList;
    public MaterialDungeonList MaterialDungeonList;

    private SetupState mSetupState;

    public class SetupState
    {
        public EvoDungeonList.SetupState EvoListState;
        public MaterialDungeonList.SetupState MaterialListState;
    }

    public override void Setup(object state, Action callback)
    {
        Setup(state as SetupState, callback);
    }

    void Setup(SetupState state, Action callback)
    {
        mSetupState = state;

        // If both sub-states are set, only the evolution list is set up, and Show also refreshes
        // only that one.
        if (state.EvoListState != null)
        {
            EvoDungeonList.Setup(state.EvoListState, null);
        }
        else if (state.MaterialListState != null)
        {
            MaterialDungeonList.Setup(state.MaterialListState, null);
        }

        // Popping waits for the slide-out to finish, so OnClick only needs to start PlayOut to
        // close the dialog.
        SlideIn.OnSlideOutComplete = delegate
        {
            UIManager.Instance.PopDialog(this);
        };

        base.Setup(null, callback);
    }

    public override void Show()
    {
        bool wasShown = ShownBefore;
        base.Show();

        SlideIn.Init();

        if (wasShown)
        {
            if (mSetupState.EvoListState != null)
            {
                EvoDungeonList.Refresh();
            }
            else if (mSetupState.MaterialListState != null)
            {
                MaterialDungeonList.Refresh();
            }
        }
        else
        {
            if (!SlideIn.IsCurrentlyInOrSlidingIn)
            {
                SlideIn.PlayIn();
            }
        }
    }

    void OnClick(dfControl control, dfMouseEventArgs args)
    {
        if (args.Source == DarkBG || args.Source == CloseButton)
        {
            Fader.FadeOut(DarkBG, 0.0f);
            SlideIn.PlayOut();
        }
    }
}
