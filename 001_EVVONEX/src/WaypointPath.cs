using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path through the child objects of its GameObject, in their order.
/// </summary>
public class WaypointPath : MonoBehaviour
{
    public IEnumerable<Component> GetWaypoints()
    {
        for (int i = 0; i < transform.childCount; i++)
            yield return transform.GetChild(i);
    }
}
