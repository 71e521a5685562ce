/*
 * Moves ActiveCamera's local position, rotation and field of view from one pose to another.
 * PlayForward snapshots the start pose and applies it at once. Update then advances the elapsed
 * time, and Step blends toward ToTransform until the blend reaches 1. At that point playback stops
 * and OnTransitionForwardComplete fires.
 */
using System;
using UnityEngine;

/// <summary>
/// Moves a camera from one pose and field of view to another over Duration seconds.
/// </summary>
public class CameraTransition : MonoBehaviour
{
    public Camera ActiveCamera;
    public float Duration = 0.5f;
    public GameObject FromTransform;
    public GameObject ToTransform;
    public float FromFOV;
    public float ToFOV;
    public Action OnTransitionForwardComplete;

    /// <summary>
    /// Negative means idle; IsPlaying and Update both rely on this.
    /// </summary>
    float _elapsed = -1f;
    Vector3 _fromPosition;
    Quaternion _fromRotation;

    public bool IsPlaying { get { return _elapsed >= 0f; } }

    public void PlayForward()
    {
        // Only the start pose is snapshotted; the target pose and both FOV values are read again
        // every step, so a moving ToTransform is followed.
        _fromPosition = FromTransform.transform.localPosition;
        _fromRotation = FromTransform.transform.localRotation;
        _elapsed = 0f;
        Step(0f);
    }

    void Update()
    {
        if (_elapsed < 0f)
            return;
        _elapsed += Time.deltaTime;
        // A Duration of zero or less jumps straight to the end pose on the first Update.
        Step(Duration > 0f ? _elapsed / Duration : 1f);
    }

    void Step(float t_)
    {
        t_ = Mathf.Clamp01(t_);
        var cam = ActiveCamera.transform;
        cam.localPosition = Vector3.Lerp(_fromPosition, ToTransform.transform.localPosition, t_);
        cam.localRotation = Quaternion.Slerp(_fromRotation, ToTransform.transform.localRotation, t_);
        ActiveCamera.fieldOfView = Mathf.Lerp(FromFOV, ToFOV, t_);
        if (t_ < 1f)
            return;
        // Playback is stopped before the callback runs, so the callback can start a new transition
        // without it being cancelled.
        _elapsed = -1f;
        if (OnTransitionForwardComplete != null)
            OnTransitionForwardComplete();
    }
}
