using UnityEngine;

/// <summary>
/// One tab page of the player profile dialog: filled once by SetupTab, shown by ShowTab.
/// </summary>
public class PlayerProfileTabContentContainer : MonoBehaviour
{
    protected PlayerProfileDialog ProfileDialog { get { return GetComponentInParent<PlayerProfileDialog>(); } }

    public virtual void SetupTab()
    {
    }

    public virtual void ShowTab()
    {
        gameObject.SetActive(true);
    }
}
