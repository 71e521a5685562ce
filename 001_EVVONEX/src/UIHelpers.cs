/*
 * Keeps the button text colours set on the component and exposes them through a static instance
 * set in Awake. EnableButton does nothing until that instance exists. SetLayers sets the layer on
 * an object and all its children, inactive ones included.
 */
using UnityEngine;
using EVVONEX.PELMEVEL.RPG;

public class UIHelpers : MonoBehaviour
{
    public Color EnabledButtonTextColor;
    public Color DisabledButtonTextColor;

    void Awake()
    {
        sInstance = this;
    }

    public static void SetLayers(GameObject gameObject, int layer)
    {
        Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);

        foreach (var child in transforms)
        {
            child.gameObject.layer = layer;
        }
    }

    public static void EnableButton(dfButton button, bool enabled)
    {
        if (sInstance == null) return;

        button.TextColor = enabled ? sInstance.EnabledButtonTextColor : sInstance.DisabledButtonTextColor;
        button.PressedTextColor = enabled ? sInstance.EnabledButtonTextColor : sInstance.DisabledButtonTextColor;
    }

    private static UIHelpers sInstance = null;
}
