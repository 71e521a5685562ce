/*
 * A tutorial pop-up that sets the dim opacity at once, does nothing when hiding opacity, and
 * releases itself through the UI manager.
 */
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using UnityEngine;
public class TutorialMiniPopUp : TutorialPopUp
{

    protected override void ShowOpacity(float duration_)
    {
        if(_state.Opacity != null)
        {
            GuiHelper.SetOpacity(Dim, _state.Opacity.Value);
        }
    }
    protected override void HideOpacity(float duration_)
    {
    }

    protected override void Release()
    {
        UIManager.Instance.ReleaseDialog(this);
    }

}
