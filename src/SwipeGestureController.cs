/*
 * Follows one touch inside a rectangle and turns its movement along one axis into FingerMoved
 * deltas. It raises GestureFinished or GestureCanceled when the touch lifts, leaves the rectangle
 * or is canceled. Update must be polled, and it does its work at most once per CoroutineRunner
 * frame number. A touch becomes the tracked finger on first contact. It only reports deltas once
 * it is captured, which happens after one move of at least 1 pixel that stays mostly along the
 * configured axis. Changing Type or AreaRectToTrack drops the tracked finger.
 */
using UnityEngine;

using System;

public enum SwipeGestureControllerType
{
    Vertical,
    Horizontal
}

public class SwipeGestureController
{
    public delegate void FingerMovedDelegate (SwipeGestureController sender, float delta);
    public event FingerMovedDelegate FingerMoved;

    public delegate void GestureFinishedDelegate (SwipeGestureController sender);
    public event GestureFinishedDelegate GestureFinished;

    public delegate void GestureCanceledDelegate (SwipeGestureController sender);
    public event GestureCanceledDelegate GestureCanceled;

    /// <summary>
    /// Once set, IsCaptured is carried forward, so this stays true even if later moves go off-axis.
    /// </summary>
    public bool IsFingerCaptured
    {
        get { return finger != null && finger.Value.IsCaptured; }
    }
    public SwipeGestureControllerType Type
    {
        get { return type; }
        set
        {
            // Resets only on a real change, whereas AreaRectToTrack resets on every assignment.
            if (type != value)
            {
                type = value;
                finger = null;
            }
        }
    }
    public Rect? AreaRectToTrack
    {
        get { return areaRectToTrack; }
        set 
        { 
            areaRectToTrack = value;
            finger = null;
        }
    }


    

    public void Update()
    {
        // Repeated calls in the same frame return here, so events cannot fire twice for one frame.
        if (currentFrameNumber != null && CoroutineRunner.Instance.CurrentFrameNumber == currentFrameNumber.Value)
        {
            return;
        }

        currentFrameNumber = CoroutineRunner.Instance.CurrentFrameNumber;

        if (areaRectToTrack == null)
        {
            return;
        }

        if (!Input.touchSupported)
        {
            return;
        }

        // A finger whose last recorded phase was Ended is dropped, so it is not matched again on
        // this frame.
        if (finger != null && finger.Value.Touch.phase == TouchPhase.Ended)
        {
            finger = null;
        }

        Finger? capturedFinger = null;
        Finger? currentFinger = null;

        for (int i = 0; i < Input.touchCount; ++i)
        {
            var touch = Input.GetTouch (i);

            // If the tracked finger leaves the rectangle, its gesture ends: Finished unless its
            // phase is Canceled, in which case Canceled fires.
            if (!areaRectToTrack.Value.Contains (touch.position))
            {
                if (finger != null && finger.Value.Touch.fingerId == touch.fingerId)
                {
                    if (touch.phase != TouchPhase.Canceled && GestureFinished != null)
                    {
                        GestureFinished (this);
                    }
                    else if (touch.phase == TouchPhase.Canceled && GestureCanceled != null)
                    {
                        GestureCanceled (this);
                    }
                }

                continue;
            }

            // The first active touch inside the rectangle, in GetTouch order, becomes the fallback
            // candidate. It is used only if the tracked finger is not continued.
            if (capturedFinger == null && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
            {
                capturedFinger = new Finger
                {
                    Touch = touch, 
                    PreviousPosition = touch.position, 
                    IsCaptured = false,
                    IsMovingInTheRightDirection = false
                };
            }

            if (finger != null && finger.Value.Touch.fingerId == touch.fingerId)
            {
                if (touch.phase != TouchPhase.Canceled)
                {
					// Only a Moved phase whose step passes VerifyDirection counts. A Stationary
					// phase keeps the earlier capture state.
					var isMovingInTheRightDirection = touch.phase == TouchPhase.Moved && VerifyDirection(touch.position, finger.Value.Touch.position);

                    currentFinger = new Finger
                    {
                        Touch = touch, 
                        PreviousPosition = finger.Value.Touch.position, 
                        IsCaptured = isMovingInTheRightDirection ? true : finger.Value.IsCaptured,
                        IsMovingInTheRightDirection = isMovingInTheRightDirection,
                    };
                }
                else if (GestureCanceled != null)
                {
                    GestureCanceled (this);
                }

                finger = null;
            }
        }

        // A continued tracked finger wins; otherwise the new candidate is used, or null if there
        // is none.
        finger = currentFinger;

        if (finger == null)
        {
            finger = capturedFinger;
        }

        if (finger != null)
        { 
            if(finger.Value.IsCaptured)
            {
                if (FingerMoved != null)
                {
                    if(finger.Value.IsMovingInTheRightDirection)
                    {
                        float delta;

                        // Example: previous x 100 and current x 130 give +30; a move the other way
                        // gives a negative delta.
                        if (type == SwipeGestureControllerType.Horizontal)
                        {
                            delta = finger.Value.Touch.position.x - finger.Value.PreviousPosition.x;
                        }
                        else
                        {
                            delta = finger.Value.Touch.position.y - finger.Value.PreviousPosition.y;
                        }

                        FingerMoved(this, delta);
                    }
                }

                // An Ended phase on a captured finger fires Finished here; the next Update then
                // clears the finger.
                if (GestureFinished != null)
                {
                    if(finger.Value.Touch.phase == TouchPhase.Ended)
                    {
                        GestureFinished(this);
    
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first argument is the current position and the second the previous one. The step's angle
    /// to +x lies between 0 and 180. Horizontal accepts steps within 45° of either x direction and
    /// vertical accepts 45..135, so exactly 45 or 135 passes both. Example: step (3,1) has an angle
    /// of about 18.4° and dx 3, so it passes for horizontal.
    /// </summary>
    private bool VerifyDirection(Vector2 firstTouchPos, Vector2 secondTouchPos)
    {
        var v = firstTouchPos - secondTouchPos;

        var angle = Vector2.Angle(v, Vector2.right);

        if(type == SwipeGestureControllerType.Horizontal)
        {
            return (angle <= 45 || angle >= 135) && Mathf.Abs(firstTouchPos.x - secondTouchPos.x) >= 1;
        }
        else
        {
            return angle >= 45 && angle <= 135 && Mathf.Abs(firstTouchPos.y - secondTouchPos.y) >= 1;
        }
    }

    /// <summary>
    /// One frame's touch plus the position that touch had the last time Update processed it.
    /// </summary>
    private struct Finger
    {
        public Touch Touch { get; set; }
        public Vector2 PreviousPosition { get; set; }
        public bool IsCaptured { get; set; }
        public bool IsMovingInTheRightDirection { get; set; }
    }

    private SwipeGestureControllerType type = SwipeGestureControllerType.Horizontal;
    private Rect? areaRectToTrack;
    private Finger? finger;
    /// <summary>
    /// Frame number of the last processed Update; null before the first call.
    /// </summary>
    private ulong? currentFrameNumber;
}
