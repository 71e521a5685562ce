/*
 * Plays a damped wobble on the object's local scale: x grows while y shrinks, then the object
 * settles back to its starting scale after Duration seconds.
 */
using UnityEngine;

/// <summary>
/// A short squash-and-stretch of the control's scale, played on demand.
/// </summary>
public class ButtonWobble : MonoBehaviour
{
    public float Duration = 0.4f;
    public float Amount = 0.15f;

    float _started = -1f;
    Vector3 _scale;

    public void PlayWobble()
    {
        // The resting scale is captured only when no wobble is running, so restarting mid-wobble
        // does not lock in a distorted scale.
        if (_started < 0f)
            _scale = transform.localScale;
        _started = Time.time;
    }

    void Update()
    {
        if (_started < 0f)
            return;
        var t = (Time.time - _started) / Duration;
        if (t >= 1f)
        {
            transform.localScale = _scale;
            _started = -1f;
            return;
        }
        // The scale starts at 1, swings through one and a half sine cycles and fades linearly to
        // 1. E.g. with Amount 0.15 at t = 1/6, s = 1 + 0.15 * 1 * 5/6 = 1.125.
        var s = 1f + Amount * (float)System.Math.Sin(t * 3f * Mathf.PI) * (1f - t);
        // Dividing y by the same factor that multiplies x squashes the control as it stretches.
        transform.localScale = new Vector3(_scale.x * s, _scale.y / s, _scale.z);
    }
}
