/*
 * Finds the dfGUIManager on this object once, then caches it.
 */
using UnityEngine;

public class UIManagerNode : MonoBehaviour
{
    dfGUIManager _manager;
    public dfGUIManager Manager
    {
        get { return _manager ?? (_manager = GetComponent<dfGUIManager>()); }
    }
}
