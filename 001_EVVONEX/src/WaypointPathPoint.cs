using UnityEngine;

/// <summary>
/// A point of a waypoint path: the battle formation used there, at what scale, and the effect
/// that moves characters to it.
/// </summary>
public class WaypointPathPoint : MonoBehaviour
{
    public string FormationName;
    public float FormationScale = 1f;
    public string NavigationEffect;
}
