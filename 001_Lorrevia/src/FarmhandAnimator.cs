/*
 * Drives the farmhand's animator from FarmhandScript events and state. Start subscribes to the
 * work-start, state-change and teleport events. OnStartWork picks the interaction animation,
 * passes it to the props and writes the interaction and state integers. Each frame, Update maps
 * the farmhand state to an animator state, smooths the speed and eases a displaced body back to
 * its origin. Without a stage instance, Update instead cycles a gesture's start, middle and end
 * states by elapsed time.
 */
using UnityEngine;

/// <summary>
///     Animator for farm hand
/// </summary>
public class FarmhandAnimator : CharacterAnimator {
    /// <summary>
    ///     Reference to farmhand
    /// </summary>
    private FarmhandScript farmhand;

    /// <summary>
    ///     Removes gesture for last frame of teleport transform
    /// </summary>
    private void Player_OnTeleport( Vector3 arg1, Vector3 arg2 ) {
        clearDynamics();
    }

    /// <summary>
    ///     Event trigger when player state changes
    /// </summary>
    /// <param name="state"> New player state </param>
    private void PlayerStateChanged( FarmhandScript.FarmhandState state ) {
        //Update ik
        checkIK();

        switch ( state ) {
            case FarmhandScript.FarmhandState.Idle:
                // Zeroes both the smoothed speed and its SmoothDamp velocity, so the speed
                // parameter does not ease down from the previous walking speed.
                speed = speedVel = 0;
                clearDynamics();
                break;
        }
    }
    
    /// <summary>
    ///     Gets animator state for player state
    /// </summary>
    /// <param name="state"> State of the player </param>
    private static int GetPlayerState( FarmhandScript.FarmhandState state ) {
       // Idle, walking to a tile and teleporting share animator state 0, Working is 1 and Jump is
       // 2; any other state also yields 0.
       switch (state)
        {
            case FarmhandScript.FarmhandState.Idle:
            case FarmhandScript.FarmhandState.GoingToTile:
            case FarmhandScript.FarmhandState.TeleportingToTile:
                return 0;
            case FarmhandScript.FarmhandState.Working:
                return 1;
            case FarmhandScript.FarmhandState.Jump:
                return 2;
        }
   
       return 0;
    }
    

    /// <summary>
    ///     Update state when working
    /// </summary>
    /// <param name="farmhand"> Reference to farmhand </param>
    private void OnStartWork( FarmhandScript farmhand ) {
        InteractionAnimation anim = GetInteractionAnimation( farmhand );

        if ( props != null ) {
            props.StartWorkAnim( anim );
        }

        if ( animator != null && animator.gameObject.activeInHierarchy ) {
            animator.SetInteger( INTERACTION_HASH, (int)anim );

            int currentInt = animator.GetInteger( INTERACTION_HASH );
            int currentState = animator.GetInteger( STATE_HASH );

            int desiredState = GetPlayerState( farmhand.State );

            // Trigger animation decision if already working
            if ( currentInt == (int)anim || currentState == desiredState) {
                // Zeroing both integers and forcing an animator update with zero delta lets the
                // animator see a change before the real values are set again, so a repeated work
                // start retriggers the interaction.
                animator.SetInteger( INTERACTION_HASH, 0 );
                animator.SetInteger( STATE_HASH, 0 );
                animator.Update( 0 );

                animator.SetInteger( INTERACTION_HASH, (int)anim );
                animator.SetInteger( STATE_HASH, desiredState );
            }
        }
    }

    /// <summary>
    ///     Subscribe to farmhand events
    /// </summary>
    protected override void Start() {
        base.Start();

        farmhand = GetComponent<FarmhandScript>();
        if ( farmhand != null ) {
            farmhand.OnStartWork += OnStartWork;
            farmhand.OnStateChanged += PlayerStateChanged;
            farmhand.OnTeleport += Player_OnTeleport;
        }
    }

    /// <summary>
    ///     Update IK properties
    /// </summary>
    private void checkIK() {
        // useIk is fixed to true, so each state change sets both the IK solver weight and the
        // grounder weight to 1.
        bool useIk = true;

        ikScript.solver.IKPositionWeight = useIk ? 1 : 0;
        grounderScript.weight = useIk ? 1 : 0;
    }

    protected override void Update() {
        if ( body != null ) {
            body.transform.localPosition = Vector3.Lerp( body.transform.localPosition, Vector3.zero, Time.deltaTime * 6 );
            // body eases toward its local origin at a rate of 6 per second and is dropped once
            // within about 0.07 units (squared distance under 0.005).
            if ( body.transform.localPosition.sqrMagnitude < 0.005f ) {
                body.transform.localPosition = Vector3.zero;
                body = null;
            }
        }

        if ( animator != null && animator.gameObject.activeInHierarchy ) {
            // Does stuff based on stage cycle
            if ( BaseStageScript.HasInstance ) {
                if ( farmhand == null ) {
                    return;
                }

                // Update animator
                if ( StageScript.Instance.IsPlaying ) {
                    // Speed is smoothed with a 0.15 second damping time only while the stage is
                    // playing; otherwise the last value stays in the animator.
                    speed = Mathf.SmoothDamp( speed, controller.Speed, ref speedVel, 0.15f );
                    animator.SetFloat( SPEED_HASH, speed );
                }

                animator.SetInteger( STATE_HASH, GetPlayerState( farmhand.State ) );

                switch ( farmhand.State ) {
                    case FarmhandScript.FarmhandState.Working:
                        animEvents.Volume = 1;
                        break;
                }
            }
            else // Does stuff based on single animation (character selection screen)
            {
                if ( currentGesture == null ) {
                    return;
                }

                // Play gestures based on total time
                float startTime = currentGesture.StartAnim.TimeLength;
                // A missing end animation counts as one second in the cycle length.
                float endTime = currentGesture.EndAnim.FrameCount <= 0 ? 1 : currentGesture.EndAnim.TimeLength;
                // The gesture stays in state 5 indefinitely when it has no middle frames but does
                // have a start clip.
                bool looping = currentGesture.MiddleAnim.FrameCount <= 0 &&
                               currentGesture.StartAnim.BodyClip != null;
                float diff = Time.time - lastGestureChangeTime;

                // Example: start 1s, middle 2s, end 1s gives state 4 (with a start clip) until 1s,
                // state 5 until 3s, then state 6; after 4s lastGestureChangeTime resets and the
                // cycle restarts.
                if ( diff < startTime ) {
                    if ( currentGesture.StartAnim.BodyClip != null ) {
                        animator.SetInteger( STATE_HASH, 4 );
                    }
                    else {
                        animator.SetInteger( STATE_HASH, 0 );
                    }
                }
                else if ( looping || diff < startTime + currentGesture.MiddleAnim.TimeLength ) {
                    animator.SetInteger( STATE_HASH, 5 );
                }
                else if ( currentGesture.EndAnim.BodyClip != null ) {
                    animator.SetInteger( STATE_HASH, 6 );
                }
                else {
                    animator.SetInteger( STATE_HASH, 0 );
                }

                if ( !looping && diff > startTime + endTime + currentGesture.MiddleAnim.TimeLength ) {
                    lastGestureChangeTime = Time.time;
                }
            }
        }
    }
}
