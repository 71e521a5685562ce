using UnityEngine;

/// <summary>
/// Tags set on a scene object for the code that reads the scene.
/// </summary>
public class TagList : MonoBehaviour
{
    public string[] Tags;
}
