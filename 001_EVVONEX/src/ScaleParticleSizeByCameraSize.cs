using UnityEngine;

/// <summary>
/// Keeps an effect the same size on screen whatever the GUI camera's size: its scale follows the
/// camera's orthographic size against the size it was made for.
/// </summary>
public class ScaleParticleSizeByCameraSize : MonoBehaviour
{
    public float ReferenceSize = 5f;

    Vector3 _baseScale;

    void Start()
    {
        _baseScale = transform.localScale;
    }

    void LateUpdate()
    {
        var cam = Camera.main;
        if (cam == null || ReferenceSize <= 0f)
            return;
        transform.localScale = _baseScale * (cam.orthographicSize / ReferenceSize);
    }
}
