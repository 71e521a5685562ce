/*
 * Keeps preset camera placements for a character card scene and moves ActiveCamera between them,
 * either instantly with SetToCamera or animated through a CameraTransition component.
 * CameraPositions and CameraFOVs are parallel arrays read with the same index.
 */
using System;
using EVVONEX;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Hammer;
using UnityEngine;

public class CharacterCardEnvironment : MonoBehaviour
{
    public Camera ActiveCamera;
    public GameObject CharacterAnchor;
    /// <summary>
    /// Indexed together with CameraFOVs; both need an entry for every index passed in.
    /// </summary>
    public GameObject[] CameraPositions;
    public float[] CameraFOVs;
    private CameraTransition mCameraTransitionComponent;

    /// <summary>
    /// Copies the preset's local transform and field of view at once, and resets the clip planes to
    /// 0.3 and 30.
    /// </summary>
    public void SetToCamera(int index)
    {
        ActiveCamera.transform.localPosition = CameraPositions[index].transform.localPosition;
        ActiveCamera.transform.localRotation = CameraPositions[index].transform.localRotation;
        ActiveCamera.transform.localScale = CameraPositions[index].transform.localScale;
        ActiveCamera.fieldOfView = CameraFOVs[index];
        ActiveCamera.farClipPlane = 30;
        ActiveCamera.nearClipPlane = .3F;
    }

    /// <summary>
    /// Adds the CameraTransition on first use and reuses it afterwards. Each call replaces its
    /// target, FOV and completion callback, then plays a 0.5 second move from the camera's current
    /// pose.
    /// </summary>
    public void TransitionToCamera(int index, Action onComplete = null)
    {
        if(mCameraTransitionComponent == null)
        {
            mCameraTransitionComponent = gameObject.AddComponent<CameraTransition>();
        }
        mCameraTransitionComponent.ActiveCamera = ActiveCamera;
        mCameraTransitionComponent.Duration = .5f;
        mCameraTransitionComponent.FromTransform = ActiveCamera.gameObject;
        mCameraTransitionComponent.ToTransform = CameraPositions[index];
        mCameraTransitionComponent.FromFOV = ActiveCamera.fieldOfView;
        mCameraTransitionComponent.ToFOV = CameraFOVs[index];
        mCameraTransitionComponent.OnTransitionForwardComplete = onComplete;
        ActiveCamera.farClipPlane = 30;
        ActiveCamera.nearClipPlane = .3F;
        mCameraTransitionComponent.PlayForward();
    }

    protected void Start()
    {

    }
}
