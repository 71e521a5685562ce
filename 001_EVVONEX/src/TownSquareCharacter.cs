/*
 * Moves one decorative character along a list of waypoints in a town square scene, switching
 * between walking and idling on random timers. Setup builds the character's UX object once and
 * stores the path and finish callback. Update must then run each frame to advance the timer and,
 * while walking, place and turn the character along the current segment. At the last waypoint the
 * character goes back to its home transform, is hidden and is reported through the callback, and
 * ResetPath starts it again on a new path.
 */
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TownSquareCharacter 
{
    public enum State
    {
        Idling,
        Walking
    }

    /// <summary>
    /// Read by StartAnimation to choose idle or walk animations; it is changed only through
    /// SetState, so the timer and the animation stay in step.
    /// </summary>
    public State MotionState;

    public String CharacterName { get { return mCharacterName; } }

    public void Setup(RPGCharacter rpgChar, GameObject parent, String[] idleAnimNames, String[] walkAnimNames, List<WaypointPathPoint> path, Action<TownSquareCharacter> onPathFinished, TownSquareView townSquare)
    {
        // Only the first Setup builds the UX object; later calls just swap the path and finish
        // callback and keep the name, scale and animation lists.
        if (mUXObject == null)
        {
            GeneratedCharacter generated = rpgChar.GetGeneratedCharacter();
            var ux = new ScriptableUXObject(EVVONEX.Hammer.Hammer.UX.Manager, EVVONEX.PELMEVEL.RPG.RPGData.LoadedData.MakeUIChar(generated.Proto.UX), new Dictionary<String, System.Object>{ { "rpg_char_id", rpgChar.Proto.ProtoID } }, GuiHelper.ScriptableUXObjectCacheProvider);
            ux.Context.Set("ux_char", ux);

            ux.Position.Set(FVector3.Zero);
            ux.HomeTransform.Set(ux.Transform);
            ux.Visible.Set(false);
            // Scale is either one fixed-point number or a vector whose z component is used; if it
            // is neither, mCharacterScale stays at 1. Update multiplies walk speed by it.
            if (generated.Proto.UX?.Model?.Scale is FixedPointNumber scaleF)
            {
                mCharacterScale = scaleF.ToFloat();
            }
            else if (generated.Proto.UX?.Model?.Scale is FVector3 scaleV)
            {
                mCharacterScale = (float)scaleV.z;
            }

            mCharacterName = rpgChar.ProtoRPGCharacter.Name;
            this.mTownSquare = townSquare;
            this.mIdleAnimNames = idleAnimNames;
            this.mWalkAnimNames = walkAnimNames;

            // mUXObject is still null here, so this only sets the motion state and timer; the walk
            // animation starts later in OnStart.
            SetState(State.Walking);

            // Runs once the UX object starts: it moves the GameObject under parent and plays the
            // animation for the current state.
            ux.OnStart = () =>
            {
                mUXObject.GameObject.transform.parent = parent.transform;
                StartAnimation();
            };

            mUXObject = ux;
        }

        this.mCurrentPath = path;
        this.OnPathFinished = onPathFinished;
    }

    /// <summary>
    /// Needs an earlier Setup, because it shows mUXObject; it clears all segment progress so Update
    /// measures the first segment again from waypoint 0.
    /// </summary>
    public void ResetPath(List<WaypointPathPoint> path)
    {
        this.mCurrentPath = path;
        this.mCurrentWaypoint = 0;
        this.mDistAlongSegment = 0.0f;
        this.mSegmentLength = 0.0f;
        this.mSegmentDirection = Vector3.zero;
        this.mStateTimeLeft = 0;
        mUXObject.Visible.Set(true);
        SetState(State.Walking);
    }

    public void StartAnimation()
    {
        if(mUXObject == null)
        {
            return;
        }

        if (MotionState == State.Walking)
        {
            this.StartAnimation(mWalkAnimNames);
        }
        else
        {
            this.StartAnimation(mIdleAnimNames);
        }
    }

    private void StartAnimation(String[] animNames)
    {
        if (mUXObject == null || animNames == null)
        {
            return;
        }

        // Plays only the first listed name the object actually has, so later names act as
        // fallbacks in order; if none match, nothing plays.
        for (var i = 0; i < animNames.Length; ++i)
        {
            String animName = animNames[i];
            if (mUXObject.HasAnimation(animName))
            {
                var fadeInDuration = (FixedPointNumber)0.1;
                mUXObject.PlayAnimation(animName, fadeInDuration, FixedPointNumber.NegativeOne, false);
                break;
            }
        }
    }

    public void Cleanup()
    {
        if (mUXObject != null)
        {
            mUXObject.Destroy();
            // With mUXObject set to null, Update and StartAnimation return early, and a later
            // Setup builds a new object.
            mUXObject = null;
        }
    }

    public void Update(float deltaTime)
    {
        if(mUXObject == null || mCurrentPath == null)
        {
            return;
        }

        // The timer is checked before moving, so a frame that switches to Idling does not move the
        // character.
        mStateTimeLeft -= deltaTime;
        if (mStateTimeLeft <= 0.0f)
        {
            this.ToggleState();
        }

        if(MotionState == State.Walking)
        {
            // The path needs at least two points, because each segment reads the current waypoint
            // and the next one.
            WaypointPathPoint origin = this.mCurrentPath[this.mCurrentWaypoint];
            WaypointPathPoint dest = this.mCurrentPath[this.mCurrentWaypoint + 1];

            // A length of zero marks a segment that has not been measured yet, which is what
            // ResetPath sets.
            if (mSegmentLength == 0.0f)
            {
                mSegmentLength = Vector3.Distance(origin.transform.localPosition, dest.transform.localPosition);

                var direction = (dest.transform.localPosition - origin.transform.localPosition);
                Quaternion lookAt = Quaternion.FromToRotation(Vector3.forward, direction.normalized);
                mSegmentDirection = lookAt.eulerAngles;
            }

            // Example: walk speed 2 and scale 1.5 give 3 units per second, so a 0.1 second frame
            // adds 0.3.
            var distPerSecond = mTownSquare.CharacterWalkSpeed * mCharacterScale;
            var distLastFrame = distPerSecond * deltaTime;

            mDistAlongSegment += distLastFrame;
            if (mDistAlongSegment > mSegmentLength)
            {
                mCurrentWaypoint += 1;
                // Overshoot carries into the next segment: with length 5 and distance 5.2, 0.2 is
                // left for the next segment.
                mDistAlongSegment = mDistAlongSegment - mSegmentLength;
                // Four points make segments 0–1, 1–2 and 2–3, so reaching waypoint 3 ends the
                // path.
                if (mCurrentWaypoint >= mCurrentPath.Count - 1)
                {
                    mCurrentWaypoint = 0;
                    OnPathFinished(this);
                    // The return below skips this frame's position update; the character stays
                    // hidden until ResetPath shows it again.
                    mUXObject.Transform.Set(mUXObject.HomeTransform.Get());
                    mUXObject.Visible.Set(false);
                    return;
                }


                origin = this.mCurrentPath[this.mCurrentWaypoint];
                dest = this.mCurrentPath[this.mCurrentWaypoint + 1];

                mSegmentLength = Vector3.Distance(origin.transform.localPosition, dest.transform.localPosition);

                var direction = (dest.transform.localPosition - origin.transform.localPosition);
                Quaternion lookAt = Quaternion.FromToRotation(Vector3.forward, direction.normalized);
                mSegmentDirection = new Vector3(0.0f, lookAt.eulerAngles.y, 0.0f);
            }

            float t = mDistAlongSegment / mSegmentLength;

            var position = Vector3.Lerp(origin.transform.localPosition, dest.transform.localPosition, t);
            mUXObject.Position.Set(new FVector3((FixedPointNumber)position.x, (FixedPointNumber)position.y, (FixedPointNumber)position.z));
            mUXObject.Rotation.Set(new FVector3((FixedPointNumber)mSegmentDirection.x, (FixedPointNumber)mSegmentDirection.y, (FixedPointNumber)mSegmentDirection.z));
        }
    }

    void ToggleState()
    {
        if(MotionState == State.Walking)
        {
            SetState(State.Idling);
        }
        else
        {
            SetState(State.Walking);
        }
    }

    void SetState(State state)
    {
        MotionState = state;

        this.StartAnimation();

        switch (MotionState)
        {
            case State.Idling:
                // Range(0, 30) gives 0 to 29, so about one idle in 30 is a long 10–20 second
                // pause; all other idles last 1–2 seconds.
                if(UnityEngine.Random.Range(0, 30) == 0)
                {
                    mStateTimeLeft = UnityEngine.Random.Range(10.0f, 20.0f);
                }
                else
                {
                    mStateTimeLeft = UnityEngine.Random.Range(1.0f, 2.0f);
                }
                break;
            case State.Walking:
                // About one walk in 8 lasts 8–12 seconds; the rest last 3–5 seconds.
                if(UnityEngine.Random.Range(0, 8) == 0)
                {
                    mStateTimeLeft = UnityEngine.Random.Range(8.0f, 12.0f);
                }
                else
                {
                    mStateTimeLeft = UnityEngine.Random.Range(3.0f, 5.0f);
                }
                break;
        }
    }

    ScriptableUXObject mUXObject;
    List<WaypointPathPoint> mCurrentPath;
    int             mCurrentWaypoint;
    float mDistAlongSegment;
    float mSegmentLength;
    float mCharacterScale = 1.0f;
    Vector3 mSegmentDirection;
    float mStateTimeLeft;
    Action<TownSquareCharacter> OnPathFinished;
    TownSquareView mTownSquare;

    String mCharacterName;
    String[] mIdleAnimNames;
    String[] mWalkAnimNames;
}
